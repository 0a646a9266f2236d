/*
 * Per-call service implementation: reads customers from a SQL table into data contracts, returns a
 * fixed customer after a delay, and exposes the shared trace events and warmup list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using CachingExtension;
using TracingLibrary;

namespace WCFService
{
	/// <summary>
	/// PerCall gives every request a new instance, so the field initializers (an empty list and a
	/// configuration lookup) run again for each call.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	public class WCFService : IWCFService
	{
		List<CustomerDC> customers = new List<CustomerDC>();
		/// <summary>
		/// Read when each instance is created, so a missing "strConnection" entry makes that
		/// construction fail.
		/// </summary>
		string strConnection = ConfigurationManager.ConnectionStrings["strConnection"].ToString();

		#region IWCFService Members
		public List<CustomerDC> GetAllCustomers(string cust)
		{
			try
			{
				return GetCustomerFromDB();
			}
			catch (FaultException e)
			{
				throw new FaultException(e.Message);
			}
		}

		public CustomerDC GetCustomer2(string customer)
		{
			TraceEvents.AddEvent("Inside GetCustomer2");
			// Five two-second sleeps block the calling thread for about ten seconds before any
			// result is built.
			for (int i = 0; i < 5; i++)
			{
				Console.WriteLine("Sleep for 2 seconds.");
				System.Threading.Thread.Sleep(2000);
			}

			CustomerDC c = new CustomerDC();
			c.CustomerID = "TRST";
			c.FirstName = "Steve";
			c.LastName = "Jobs";
			c.CompanyName = "Apple";

			return c;
		}
		#endregion

		public List<CustomerDC> GetCustomerFromDB()
		{
			TraceEvents.AddEvent("Inside GetCustomerFromDB method");
			using (SqlConnection conn = new SqlConnection(strConnection))
			{
				string strSQL = "SELECT CustomerID, FirstName, LastName, CompanyName  FROM SalesLT.Customer";
				SqlCommand cmdSQL = new SqlCommand(strSQL, conn);
				cmdSQL.CommandTimeout = 30;

				SqlDataAdapter da = new SqlDataAdapter();
				da.SelectCommand = cmdSQL;

				conn.Open();
				DataSet ds = new DataSet();
				// The table name passed to Fill must match the name used to look up the table in
				// the loop below.
				da.Fill(ds, "SalesLT.Customer");

				foreach (DataRow row in ds.Tables["SalesLT.Customer"].Rows)
				{
					CustomerDC c = new CustomerDC();
					c.CustomerID = row["CustomerID"].ToString();
					c.FirstName = row["FirstName"].ToString();
					c.LastName = row["LastName"].ToString();
					c.CompanyName = row["CompanyName"].ToString();
					// Rows are appended to the instance list, which starts empty because each call
					// gets a new instance.
					customers.Add(c);
				}
			}
			return customers;
		}


		public IEnumerable<string> GetEvents()
		{
			// Copies the events under the same lock object, so the caller gets a snapshot that
			// later additions do not change.
			lock (TraceEvents.Events) return new List<string>(TraceEvents.Events);
		}


		public List<CustomerDC> getWarmupObjects()
		{
			// Returns the shared static list itself, not a copy.
			return WarmupObjects.CustomersWarmup;
		}
	}
}
