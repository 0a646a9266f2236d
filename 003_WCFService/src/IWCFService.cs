/*
 * Service contract with four operations: reading customers from the database, returning one fixed
 * customer, reading the recorded trace events, and reading the warmup customer list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CachingExtension;
using TracingLibrary;

namespace WCFService
{
	[ServiceContract]
	public interface IWCFService
	{
		[OperationContract]
		List<CustomerDC> GetAllCustomers(string cust);

		/// <summary>
		/// The cache attribute applies to this operation only; the other three carry no caching
		/// attribute.
		/// </summary>
		[OperationContract]
		[CacheOperationBehavior(CacheName = "appFabricCache")]
		CustomerDC GetCustomer2(string customer);

		[OperationContract]
		IEnumerable<String> GetEvents();

		[OperationContract]
		List<CustomerDC> getWarmupObjects();
	}
}
