namespace TracingLibrary
{
	using System;
	using System.Collections.Generic;

	public class TraceEvents
	{
		/// <summary>
		/// Shared by all callers; List&lt;T&gt; has no locking, so concurrent AddEvent/RemoveEvents
		/// calls can corrupt it.
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		public static void AddEvent(string p)
		{
			// Uses local time in the current culture's format.
			Events.Add(string.Format("{0}: {1}", DateTime.Now, p));
		}

		public static void RemoveEvents()
		{
			Events.Clear();
		}
	}
}
