namespace TracingLibrary
{
	using System;
	using System.Collections.Generic;

	public class TraceEvents
	{
		/// <summary>
		/// Shared by all callers; AddEvent and RemoveEvents lock it, and so must a reader.
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		public static void AddEvent(string message)
		{
			// Uses local time in the current culture's format.
			lock (Events) Events.Add(string.Format("{0}: {1}", DateTime.Now, message));
		}

		public static void RemoveEvents()
		{
			lock (Events) Events.Clear();
		}
	}
}
