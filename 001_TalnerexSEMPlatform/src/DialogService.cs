/*
 * Declares the alert categories and the contract for showing alerts and dialogs. Alerts and the
 * signature, override and full dialogs return nothing and pass results back only through a
 * supplied callback, if they take one. The other dialogs return a Task that callers can await, and
 * three of them yield a bool.
 */
using System.Threading.Tasks;

namespace Talnerex.SEM.Platform
{
    /// <summary>
    /// Represents the different types of alerts that are supported.
    /// </summary>
    public enum AlertType
    {
        User,
        WiFi,
        Connection,
        Details
    }

    /// <summary>
    /// Allows common dialogs to be displayed.
    /// </summary>
    public interface IDialogService
    {
        void ShowAlert(string message, AlertType type);
        void ShowDetailAlert(string message, AlertType type, string actionTitle, System.Action action);

        Task ShowDialog(string title, string message);
        /// <summary>
        /// Callers supply both command labels; the Task's bool result is how the caller learns the
        /// outcome.
        /// </summary>
        Task<bool> ShowDialog(string title, string message, string defaultCommandLabel, string cancelCommandLabel);

        Task<bool> ShowYesNoDialog(string title, string message);

        Task<bool> ShowOkCancelDialog(string title, string message);
        void ShowSignatureDialog(string pageType);

        void ShowOverrideDialog(string title, string confirmCommandLabel, string declineCommandLabel, System.Action action);
        void ShowFullDialog(string title, string message, string confirmCommandLabel, string declineCommandLabel, System.Action<bool> action);
    }
}
