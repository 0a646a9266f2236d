/*
 * Data contract for one customer record, serialized by WCF as four string members that are filled
 * either from database rows or from fixed values.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Data.SqlClient;
using CachingExtension;
using TracingLibrary;

namespace WCFService
{
	/// <summary>
	/// Only properties marked DataMember are serialized; the private backing fields are reached
	/// only through them.
	/// </summary>
	[DataContract]
	public class CustomerDC
	{
		string customerID;
		string firstName;
		string lastName;
		string companyName;

		[DataMember]
		public string CustomerID
		{
			get { return customerID; }
			set { customerID = value; }
		}

		[DataMember]
		public string FirstName
		{
			get { return firstName; }
			set { firstName = value; }
		}

		[DataMember]
		public string LastName
		{
			get { return lastName; }
			set { lastName = value; }
		}

		[DataMember]
		public string CompanyName
		{
			get { return companyName; }
			set { companyName = value; }
		}
	}
}
