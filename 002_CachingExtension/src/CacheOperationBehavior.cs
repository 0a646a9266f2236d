/*
 * An attribute placed on a WCF service operation that caches its results. When the operation's
 * dispatcher is built, it replaces the operation's invoker with a CachingOperationInvoker carrying
 * the configured cache name, expiry and an operation name taken from the contract. Its other
 * behaviour hooks do nothing.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ComponentModel;
using Microsoft.ApplicationServer.Caching;

namespace CachingExtension
{
  public class CacheOperationBehavior : Attribute, IOperationBehavior
  {
    /// <summary>
    /// Defaults to one minute (0 hours, 1 minute, 0 seconds), passed through as the cache entry
    /// expiry.
    /// </summary>
    TimeSpan _timeOut = new TimeSpan(0,1,0);
    /// <summary>
    /// Stays empty unless CacheName is set on the attribute.
    /// </summary>
    string _cacheName = string.Empty;

    [Description("The number of milliseconds the response object will stay in the Cache")]
    public TimeSpan TimeOut
    {
      get { return _timeOut; }
      set { _timeOut = value; }
    }

    [Description("The cache name to use to store items.")]
    public string CacheName
    {
      get { return _cacheName; }
      set { _cacheName = value; }
    }


    #region IOperationBehavior Members

    public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
    {
      // No-op
    }

    public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
    {
      // No-op
    }

    public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
    { 
      TracingLibrary.TraceEvents.AddEvent("Inside Apply Dispatch Behavior");

      // For example, namespace "ns", contract "IService" and operation "GetData" give
      // "ns/IService/GetData", which later makes identical arguments to different operations
      // produce different cache keys.
      string operationName = operationDescription.DeclaringContract.Namespace + "/" + operationDescription.DeclaringContract.Name + "/" + operationDescription.Name;

      // The existing invoker is wrapped rather than discarded, so cache misses still run the real
      // operation.
      dispatchOperation.Invoker = new CachingOperationInvoker(dispatchOperation.Invoker, _cacheName,_timeOut,operationName);
    }

    public void Validate(OperationDescription operationDescription)
    {
      // No-op
    }
    #endregion
  }
}
