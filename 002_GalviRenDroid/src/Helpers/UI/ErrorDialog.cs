using Android.App;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace GalviRen.Droid.Helpers.UI
{
    /// <summary>
    /// Shows the message at once in an alert over the current screen.
    /// </summary>
    public class ErrorDialog
    {
        public ErrorDialog(string message)
        {
            new AlertDialog.Builder(Application.Context)
                .SetTitle("Erreur")
                .SetMessage(message)
                .SetPositiveButton("OK", null)
                .Show();
        }
    }
}
