using System;
using System.Threading.Tasks;

/// <summary>
/// Finds the vehicle interfaces that can be reached and opens the link to one (DeviceConnector: USB,
/// Bluetooth); the generation-A twin of ChannelBase.
/// </summary>
internal abstract class StoreProvider
{
    /// <summary>
    /// True while a link is open.
    /// </summary>
    public abstract bool IsReady { get; }

    /// <summary>
    /// Raised when the open link closes on its own.
    /// </summary>
    public abstract event EventHandler Changed;

    public abstract string[] ListNames();

    /// <summary>
    /// Opens the link to the named interface; one at a time.
    /// </summary>
    public abstract Task<Transport2> FetchAsync(string name);

    public abstract void Open();

    public abstract void Close();

    /// <summary>
    /// Lets go of the open link.
    /// </summary>
    public abstract void Flush();

    public abstract void OnOpened();

    public abstract void OnClosed();
}
