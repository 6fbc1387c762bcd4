/*
 * Writes each trace event or data item as one line to the stream given to the constructor, each
 * line starting with the event time and event type. Every override builds that prefix through
 * FormatPrefix and then appends its own payload. The source and id arguments are never written.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

internal class FormattedTraceListener : TextWriterTraceListener
{
	public FormattedTraceListener(Stream stream)
		: base(stream)
	{
	}

	private static string FormatPrefix(TraceEventCache traceEventCache, string source, TraceEventType eventType)
	{
		DateTime dateTime = traceEventCache.DateTime;
		// The event time is converted to local time and formatted with the invariant culture, so
		// the prefix does not change with the thread's culture.
		dateTime = dateTime.ToLocalTime();
		string text = dateTime.ToString(StringTable.GetString(13250), CultureInfo.InvariantCulture);
		return string.Format(StringTable.GetString(13290), text, eventType);
	}

	public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
	{
		string text = FormatPrefix(eventCache, source, eventType);
		// An event without a message gets a fixed StringTable text after the prefix.
		this.WriteLine(text + StringTable.GetString(12824));
	}

	public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
	{
		string text = FormatPrefix(eventCache, source, eventType);
		this.WriteLine(text + message);
	}

	public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
	{
		string text = FormatPrefix(eventCache, source, eventType);
		this.WriteLine(text + string.Format(format, args));
	}

	public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
	{
		string text = FormatPrefix(eventCache, source, eventType);
		// data.ToString() is called directly, so a null data argument throws
		// NullReferenceException.
		this.WriteLine(text + data.ToString());
	}

	public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
	{
		string text = FormatPrefix(eventCache, source, eventType);
		// The items are joined with a StringTable separator, and null items become empty text.
		this.WriteLine(text + string.Join(StringTable.GetString(12806), data));
	}
}
