using System.Threading.Tasks;

/// <summary>
/// A question the flashing session asks the user (title may be null); the session waits on Answer
/// until the screen calls Respond.
/// </summary>
internal class PromptDialog
{
    private readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();

    public PromptDialog(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public string Title { get; }

    public string Message { get; }

    public Task<bool> Answer => answer.Task;

    public void Respond(bool accepted)
    {
        answer.TrySetResult(accepted);
    }
}
