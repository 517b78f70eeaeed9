// Stand-in for the Acr.UserDialogs package: the dialogs are shown through the page dialogs of
// Application.Current.MainPage (DisplayAlert), which Xamarin.Forms hands on as MessagingCenter messages
// that the Device program shows and answers.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>The dialogs the app shows.</summary>
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
    }

    /// <summary>The texts of a confirmation.</summary>
    public class ConfirmConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = DefaultOkText;

        public string CancelText { get; set; } = DefaultCancelText;
    }

    /// <summary>The entry point of the package.</summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();

        /// <summary>
        /// On Android the real package takes the activity to show its dialogs on; here they go through the
        /// Forms main page, so the activity (object, as this assembly knows no Android types) is not kept.
        /// </summary>
        public static void Init(object activity)
        {
            Instance = new FormsUserDialogs();
        }
    }

    internal class FormsUserDialogs : IUserDialogs
    {
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
            return new Shown();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var page = MainPage;
            return Device.InvokeOnMainThreadAsync(() => page.DisplayAlert(title, message, okText ?? ConfirmConfig.DefaultOkText));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? ConfirmConfig.DefaultOkText, CancelText = cancelText ?? ConfirmConfig.DefaultCancelText }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var page = MainPage;
            return Device.InvokeOnMainThreadAsync(() => page.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText));
        }

        /// <summary>Forms offers no way to take a shown alert back, so disposing it leaves it shown.</summary>
        private class Shown : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private static Page MainPage => Application.Current?.MainPage ?? throw new InvalidOperationException("No page is shown to put the dialog on.");
    }
}
