using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using WCFService;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in and the built host program as their own processes, as the README does, and
	/// stops them at the end.
	/// </summary>
	public class RunningService : IDisposable
	{
		readonly List<Process> processes = new List<Process>();
		public readonly IWCFService Client;

		public RunningService()
		{
			// Four levels up from the test output directory is taken as the root that holds both
			// the stubs and 003_WCFService folders.
			string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
			Start("dotnet", string.Format("\"{0}/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll\" 14330 \"{0}/003_WCFService/db/SalesLT.Customer.sql\"", root));

			// Binding to port 0 lets the system pick a free port; the listener is stopped at once
			// so the host can bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string address = string.Format("http://localhost:{0}/WCFService.svc", ((IPEndPoint)listener.LocalEndpoint).Port);
			listener.Stop();
			Start("mono", string.Format("\"{0}\" {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WCFHost.exe"), address));

			Client = new ChannelFactory<IWCFService>(new BasicHttpBinding(), address).CreateChannel();
		}

		// Waits for the first line the program prints, which it prints once it serves.
		void Start(string program, string arguments)
		{
			Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
			processes.Add(process);
			// A null line means standard output closed before anything was printed, so the process
			// ended without ever serving.
			if (process.StandardOutput.ReadLine() == null)
				throw new InvalidOperationException(program + " " + arguments + " ended");
		}

		public void Dispose()
		{
			// Both programs run until they are stopped, one sleeping forever and the other looping
			// on accept, so they are killed rather than waited for.
			foreach (Process process in processes)
				process.Kill();
		}
	}

	public class ServiceTests : IClassFixture<RunningService>
	{
		readonly IWCFService client;

		public ServiceTests(RunningService service)
		{
			client = service.Client;
		}

		[Fact]
		public void TheHostFactoryAddedTheWarmupCustomer()
		{
			CustomerDC warmup = Assert.Single(client.getWarmupObjects());
			Assert.Equal("warmup", warmup.CustomerID);
		}

		[Fact]
		public void GetCustomer2AnswersTheSameInputAgainFromTheCache()
		{
			// A fresh Guid makes sure the first call cannot be answered from an entry that an
			// earlier call in this host cached.
			string customer = Guid.NewGuid().ToString();
			CustomerDC first = client.GetCustomer2(customer);
			CustomerDC second = client.GetCustomer2(customer);

			Assert.Equal("TRST", first.CustomerID);
			Assert.Equal(new[] { first.CustomerID, first.FirstName, first.LastName, first.CompanyName }, new[] { second.CustomerID, second.FirstName, second.LastName, second.CompanyName });
			List<string> events = client.GetEvents().ToList();
			// Exactly one "Inside GetCustomer2" event shows that the second call was answered
			// without running the method body.
			Assert.Single(events, e => e.EndsWith(": Inside GetCustomer2"));
			Assert.Contains(events, e => e.EndsWith(": Inside servicehostfactory"));
		}

		[Fact]
		public void GetAllCustomersReturnsTheRowsOfTheDatabase()
		{
			// The third expected row ends in a space because its company name joins as an empty
			// string.
			Assert.Equal(new[] { "1 Anna Berg Nordic Cycles", "2 Tom Hale Hale Bike Repair", "3 Maria Lopez " },
				client.GetAllCustomers("").Select(c => string.Join(" ", c.CustomerID, c.FirstName, c.LastName, c.CompanyName)));
		}
	}
}
