/*
 * Wraps an ECU session's secure channel and exposes its blocking execute and read calls as
 * awaitable tasks run on the thread pool. The constructor accepts a secure channel either directly
 * or inside a logging wrapper, and throws ArgumentException for anything else.
 */
global using EcuAdapterBase = BaseService;
global using SessionWrapper = LoggingEcuSession;

using OxyPlot;
using System;
using System.Threading.Tasks;

class StoreAdapter : EcuAdapterBase
{
    private readonly SecureChannel channel;
    private SecureChannel Channel { get { return channel; } }

    public StoreAdapter(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        // Only one wrapper level is removed, and the base class still receives the original,
        // possibly wrapped, session.
        if (session is SessionWrapper wrapper)
            session = wrapper.Inner;
        if (session is SecureChannel secureChannel)
        {
            channel = secureChannel;
        }
        else
        {
            throw new ArgumentException("Incompatible ChatType of provided Stream object", "this.stream");
        }
    }

    public async Task ExecuteAsync()
    {

        // Task.Run moves the synchronous channel call off the caller's thread.
        await Task.Run(this.Execute);
    }

    public async Task<string> FetchValueAsync()
    {
        string result = await Task.Run(this.FetchValue);
        return result;
    }

    private void Execute()
    {
        Channel.Execute();
    }

    private string FetchValue()
    {
        return Channel.ReadValue();
    }
}
