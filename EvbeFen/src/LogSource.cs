/*
 * Base for log sources: it holds the parameters to log together with the readings they update,
 * checks that each parameter's read method is one this source lists, and converts raw bytes into a
 * reading's value and strings. Subclasses supply the request, parse and timing steps, whose base
 * versions throw NotSupportedException. Create hands construction of a source to a factory by
 * name.
 */
using System;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;
internal abstract class LogSource
{
    private Session session;

    /// <summary>
    /// Parallel to values: the reading at each index belongs to the parameter at the same index,
    /// and AddValue keeps both lists the same length.
    /// </summary>
    private List<LogParam> parameters;

    private List<Reading> values;

    public abstract string[] LookupNames { get; }

    protected Session Session
    {
        get
        {
            return session;
        }
        private set
        {
            session = value;
        }
    }

    protected List<LogParam> Params
    {
        get
        {
            return parameters;
        }
        private set
        {
            parameters = value;
        }
    }

    protected List<Reading> Values
    {
        get
        {
            return values;
        }
        private set
        {
            values = value;
        }
    }

    public virtual bool IsRealTime => false;

    protected LogSource(Session session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(39303));
        }
        Session = session;
        Params = new List<LogParam>();
        Values = new List<Reading>();
    }

    public void AddValue(LogParam param, Reading value)
    {
        if (param == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(39295));
        }
        // A parameter is rejected unless its read method exactly matches one of LookupNames.
        if (!SupportsReadMethod(param.ReadMethod))
        {
            throw new ArgumentException(ResourceText.GetString(39286), ResourceText.GetString(39295));
        }
        if (value == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(39232));
        }
        // Both lists are appended only after all checks pass, so a rejected call leaves them in
        // step.
        Params.Add(param);
        Values.Add(value);
    }

    public virtual void Unsubscribe()
    {
        // Only applies the session's key transform when one is set; otherwise unsubscribing does
        // nothing.
        ByteTransform transform = Session.Frame.KeyProvider.Transform;
        if (transform != null)
        {
            transform.Apply(Session);
        }
    }

    public virtual Request[] BuildRequests()
    {
        throw new NotSupportedException();
    }

    public virtual void ParseResponse(Reply[] replies, int start, int count)
    {
        throw new NotSupportedException();
    }

    public virtual void Start(IEcuConnection connection)
    {
        throw new NotSupportedException();
    }

    public virtual void GetDelay(IEcuConnection connection, out TimeSpan delay)
    {
        throw new NotSupportedException();
    }

    public virtual void Stop(IEcuConnection connection)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Scales the raw bytes at offset into a number, then stores that number, its CSV text in Label
    /// and its display text in Unit on the reading at the same index.
    /// </summary>
    protected void DecodeValue(int index, byte[] data, int offset, Endian endian = Endian.Big)
    {
        LogParam logParam = Params[index];
        float num = logParam.ScaleFromRawValue(data, offset, endian);
        string csvString = logParam.GetCsvString(num);
        string displayString = logParam.GetDisplayString(num);
        Values[index].Value = num;
        Values[index].Label = csvString;
        Values[index].Unit = displayString;
    }

    private bool SupportsReadMethod(string readMethod)
    {
        string[] array = LookupNames;
        for (int j = 0; j < array.Length; j++)
        {
            if (array[j] == readMethod)
            {
                return true;
            }
        }
        return false;
    }

    public static LogSource Create(string name, Session session)
    {
        if (name == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(39230));
        }
        return HandlerFactory.CreateHandler(name, session);
    }
}
