/*
 * Static holder for warmup customers: Load appends one placeholder customer and hands an array
 * copy of the whole list to WarmupCache.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.SqlClient;
using CachingExtension;
using TracingLibrary;

namespace WCFService
{
	public static class WarmupObjects
	{
		// property
		private static List<CustomerDC> customersWarmup = new List<CustomerDC>();
		public static List<CustomerDC> CustomersWarmup
		{
			get
			{
				return customersWarmup;
			}

			set
			{
				customersWarmup = value;
			}
		}

		public static void Load()
		{
			// Not deduplicated, so repeated Load calls leave several identical "warmup" entries.
			customersWarmup.Add(new CustomerDC()
			{
				CustomerID = "warmup",
				FirstName = "warmup",
				LastName = "warmup",
				CompanyName = "warmup"
			});

			WarmupCache.Load(customersWarmup.ToArray());
		}

	}
}
