/*
 * Tests two library pieces in-process: the trace log kept by TraceEvents, and the invoker that
 * CacheOperationBehavior puts in place of a dispatch operation's own invoker. Apply does what WCF
 * does when it applies the behavior and hands back the replacing invoker. CountingInvoker sits
 * behind that invoker and counts the calls that reach it, so a cache hit shows as a count that did
 * not change.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using CachingExtension;
using TracingLibrary;
using Xunit;

namespace Tests
{
	public class LibraryTests
	{
		[Fact]
		public void AddEventAddsOneTimeStampedLineAndRemoveEventsEmptiesTheLog()
		{
			// The log is static and shared, so it is emptied first; without this, events from
			// earlier tests would make Assert.Single fail.
			TraceEvents.RemoveEvents();
			TraceEvents.AddEvent("hello");

			string line = Assert.Single(TraceEvents.Events);
			Assert.EndsWith(": hello", line);
			DateTime stamp;
			// The text before the 7-character ": hello" suffix must parse as a date, which shows
			// that AddEvent puts a time stamp in front of each message.
			Assert.True(DateTime.TryParse(line.Substring(0, line.Length - ": hello".Length), out stamp));

			TraceEvents.RemoveEvents();
			Assert.Empty(TraceEvents.Events);
		}

		[Fact]
		public void SameInputsToTheSameOperationAreAnsweredFromTheCache()
		{
			CacheOperationBehavior behavior = new CacheOperationBehavior { CacheName = "appFabricCache" };
			// Each operation gets its own inner invoker, so the test can see whether cache entries
			// are kept apart by operation as well as by input.
			CountingInvoker inner = new CountingInvoker(), otherInner = new CountingInvoker();
			IOperationInvoker invoker = Apply(behavior, "GetCustomer", inner);
			IOperationInvoker otherOperation = Apply(behavior, "GetOrder", otherInner);
			// A fresh Guid keeps this key apart from any entries that other tests have left in the
			// cache named appFabricCache within this process.
			string input = Guid.NewGuid().ToString();
			object[] outputs;

			object first = invoker.Invoke(null, new object[] { input }, out outputs);
			Assert.Equal(first, invoker.Invoke(null, new object[] { input }, out outputs));
			Assert.Equal(1, inner.Calls);

			// A different input misses the cache, so the count goes from 1 to 2, and the answer
			// "answer 2" differs from "answer 1".
			Assert.NotEqual(first, invoker.Invoke(null, new object[] { input + "x" }, out outputs));
			Assert.Equal(2, inner.Calls);

			// A null input is cached as well: two calls with null raise the count only to 3.
			object forNull = invoker.Invoke(null, new object[] { null }, out outputs);
			Assert.Equal(forNull, invoker.Invoke(null, new object[] { null }, out outputs));
			Assert.Equal(3, inner.Calls);

			// GetOrder reaches its own inner invoker even with an input that GetCustomer already
			// cached.
			otherOperation.Invoke(null, new object[] { input }, out outputs);
			Assert.Equal(1, otherInner.Calls);
		}

		[Fact]
		public void AnInvokerWithNoCacheNameFailsItsFirstRequest()
		{
			IOperationInvoker invoker = Apply(new CacheOperationBehavior(), "GetCustomer", new CountingInvoker());
			object[] outputs;

			// Apply succeeds without a cache name; the failure only comes on the first Invoke.
			ApplicationException e = Assert.Throws<ApplicationException>(() => invoker.Invoke(null, new object[] { "a" }, out outputs));
			Assert.StartsWith("Cache not found", e.Message);
		}

		// As WCF does: the behavior replaces the invoker of the dispatch operation it is given.
		static IOperationInvoker Apply(CacheOperationBehavior behavior, string operation, IOperationInvoker inner)
		{
			EndpointDispatcher endpoint = new EndpointDispatcher(new EndpointAddress("http://localhost/"), "ICustomers", "urn:test");
			DispatchOperation dispatch = new DispatchOperation(endpoint.DispatchRuntime, operation, operation);
			dispatch.Invoker = inner;
			behavior.ApplyDispatchBehavior(new OperationDescription(operation, new ContractDescription("ICustomers", "urn:test")), dispatch);
			return dispatch.Invoker;
		}

		/// <summary>
		/// Returns "answer N", where N is its call count, so each call that really reaches it gives
		/// a result that differs from all earlier ones.
		/// </summary>
		class CountingInvoker : IOperationInvoker
		{
			public int Calls;

			public object[] AllocateInputs() { return new object[1]; }

			public object Invoke(object instance, object[] inputs, out object[] outputs)
			{
				Calls++;
				outputs = new object[0];
				return "answer " + Calls;
			}

			public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) { throw new NotSupportedException(); }

			public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { throw new NotSupportedException(); }

			public bool IsSynchronous { get { return true; } }
		}
	}
}
