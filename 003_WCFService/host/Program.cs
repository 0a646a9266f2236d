using System;
using System.Threading;

namespace WCFService
{
	/// <summary>
	/// Does the part of IIS: creates the host through TestServiceHostFactory, opens it and serves until stopped.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			Uri address = new Uri(args.Length > 0 ? args[0] : "http://localhost:8080/WCFService.svc");
			new TestServiceHostFactory().CreateServiceHost(typeof(WCFService).FullName, new[] { address }).Open();
			Console.WriteLine("Serving at " + address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
