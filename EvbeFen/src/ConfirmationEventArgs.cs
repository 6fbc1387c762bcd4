using System;
using System.Threading.Tasks;

/// <summary>
/// A question the flash runner puts to the user; the runner waits on Result until the screen
/// answers it with Complete.
/// </summary>
internal class ConfirmationEventArgs : EventArgs
{
    private readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();

    public ConfirmationEventArgs(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public string Title { get; }

    public string Message { get; }

    public Task<bool> Result => answer.Task;

    public void Complete(bool confirmed)
    {
        answer.TrySetResult(confirmed);
    }
}
