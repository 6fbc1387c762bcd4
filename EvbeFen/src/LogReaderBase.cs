/*
 * Keeps a connection and two parallel lists: log parameters and the Measurement objects that
 * receive their decoded results. AddLogParam appends to both together, so index i in one matches
 * index i in the other. Subclasses build and parse frames from these lists and call DecodeValues
 * to store results. The request, response, command, timeout and reset members throw
 * NotSupportedException unless a subclass overrides them. Create hands construction by name to
 * AlgorithmFactory.
 */
using System;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

internal abstract class LogReaderBase
{
    private Message connection;

    private List<LogParam> logParams;

    /// <summary>
    /// Kept the same length and order as logParams; entry i receives the results for parameter i.
    /// </summary>
    private List<Measurement> paramInfos;

    public abstract string[] AllowedReadMethods { get; }

    protected Message Connection
    {
        get
        {
            return connection;
        }
        private set
        {
            connection = value;
        }
    }

    protected List<LogParam> LogParams
    {
        get
        {
            return logParams;
        }
        private set
        {
            logParams = value;
        }
    }

    protected List<Measurement> ParamInfos
    {
        get
        {
            return paramInfos;
        }
        private set
        {
            paramInfos = value;
        }
    }

    /// <summary>
    /// False in this class; a subclass may override it.
    /// </summary>
    public virtual bool IsBatched
    {
        get { return false; }
    }

    protected LogReaderBase(Message connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(StringTable.GetString(63764));
        }
        Connection = connection;
        LogParams = new List<LogParam>();
        ParamInfos = new List<Measurement>();
    }

    public void AddLogParam(LogParam param, Measurement data)
    {
        if (param == null)
        {
            throw new ArgumentNullException(StringTable.GetString(63786));
        }
        // Each parameter must use one of the subclass's AllowedReadMethods. A rejected parameter
        // throws before anything is added.
        if (!IsReadMethodAllowed(param.ReadMethod))
        {
            throw new ArgumentException(StringTable.GetString(63815), StringTable.GetString(63786));
        }
        if (data == null)
        {
            throw new ArgumentNullException(StringTable.GetString(63901));
        }
        // Both lists grow together only after every check has passed, so a throw leaves them still
        // aligned.
        LogParams.Add(param);
        ParamInfos.Add(data);
    }

    public virtual void AttachToConnection()
    {
        // Validation runs only when the connection's context supplies a validator; otherwise
        // nothing happens.
        FrameValidator validator = Connection.Header.Context.Validator;
        if (validator != null)
        {
            validator.Validate(Connection);
        }
    }

    public virtual Request[] BuildRequests()
    {
        throw new NotSupportedException();
    }

    public virtual void ParseResponses(Response[] responses, int start, int count)
    {
        throw new NotSupportedException();
    }

    public virtual void HandleCommand(IEcuSession session)
    {
        throw new NotSupportedException();
    }

    public virtual void GetTimeout(IEcuSession session, out TimeSpan timeout)
    {
        throw new NotSupportedException();
    }

    public virtual void Reset(IEcuSession session)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Scales the raw bytes at offset into one float, then derives the CSV and display text from
    /// that same float. All three are stored on the Measurement at the same index.
    /// </summary>
    protected void DecodeValues(int index, byte[] response, int offset, Endian endian = Endian.Big)
    {
        float value;
        string csvString;
        string displayString;
        LogParam logParam = LogParams[index];
        value = logParam.ScaleFromRawValue(response, offset, endian);
        ParamInfos[index].Value = value;
        csvString = logParam.GetCsvString(value);
        ParamInfos[index].CsvText = csvString;
        displayString = logParam.GetDisplayString(value);
        ParamInfos[index].Label = displayString;
    }

    /// <summary>
    /// Uses exact string equality, so an empty allowed list rejects every read method.
    /// </summary>
    private bool IsReadMethodAllowed(string readMethod)
    {
        string[] allowed = AllowedReadMethods;
        for (int i = 0; i < allowed.Length; i++)
        {
            if (allowed[i] == readMethod)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only a null name is checked here; the factory decides how any other name is handled.
    /// </summary>
    public static LogReaderBase Create(string name, Message connection)
    {
        if (name == null)
        {
            throw new ArgumentNullException(StringTable.GetString(63956));
        }
        return AlgorithmFactory.CreateAlgorithm(name, connection);
    }
}
