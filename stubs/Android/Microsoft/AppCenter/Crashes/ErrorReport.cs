// Stand-in of Microsoft.AppCenter.Crashes.ErrorReport: a crash report of the previous run (none is ever made).
namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
    }
}
