// Stands in for the Facebook SDK's ShareDialogMode (Facebook.Unity): how a share dialog is shown
// on mobile.
namespace Facebook.Unity
{
    public enum ShareDialogMode
    {
        WEB
    }
}
