/*
 * Custom host factory that records a trace event and runs the warmup load before it builds the
 * host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using CachingExtension;
using TracingLibrary;

namespace WCFService
{
	public class TestServiceHostFactory : ServiceHostFactoryBase
	{
	    public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
	    {
	        TraceEvents.AddEvent("Inside servicehostfactory");

			// Each host creation appends one more warmup customer to the shared static list before
			// the host starts.
			WarmupObjects.Load();

	        return new ServiceHost(typeof(WCFService), baseAddresses); 
	    }
	}

}
