/*
 * Contract for showing titled messages, with one method per message style. Every method takes a
 * title and a message and returns nothing. Only ShowCustomMessage also takes an image path.
 */
namespace Talnerex.SEM.Platform
{
    public interface INotificationService
    {
        void ShowMessage(string title, string message);
        

        void ShowSuccessMessage(string title, string message);

        void ShowInformationMessage(string title, string message);


        void ShowErrorMessage(string title, string message);

        void ShowWarningMessage(string title, string message);

        void ShowBadgeMessage(string title, string message);
        

        void ShowFeedbackMessage(string title, string message);

        void ShowCustomMessage(string title, string message, string imagePath);

    }
}
