/*
 * Wraps the Acr.UserDialogs singleton so that a failing dialog never reaches the caller. The
 * confirm overloads report false when the dialog throws. The alert methods fall back to a local
 * notification through Plugin.LocalNotifications instead.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Plugin.LocalNotifications;

namespace Talnerex.TradeCensus.Mobile.Services
{
	public class DialogService : IDialogService
	{
		/// <summary>
		/// Returns the user's choice, but any exception from the dialog is swallowed and reported
		/// as false, so a caller sees the same result for a failure as for Cancel.
		/// </summary>
		public async Task<bool> ConfirmAsync(ConfirmConfig config)
		{
			try
			{
				return await UserDialogs.Instance.ConfirmAsync(config);
			}
			catch (Exception)
			{
			}
			return false;
		}

		public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
		{
			try
			{
				return await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText);
			}
			catch (Exception)
			{
			}
			return false;
		}

		public async Task AlertAsync(string message, string title = null, string okText = null)
		{
			try
			{
                await UserDialogs.Instance.AlertAsync(message, title, okText);
			}
			catch (Exception)
			{
                // The notification is shown with a title, so a null or empty title is replaced
                // with a default text before the message is shown.
                if (string.IsNullOrEmpty(title))
                {
                    title = "TradeCensus message";
				}
				CrossLocalNotifications.Current.Show(title, message);
			}
		}

        /// <summary>
        /// Synchronous counterpart of AlertAsync with the same notification fallback; it returns
        /// without awaiting the user's response.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null)
        {
            try
            {
                UserDialogs.Instance.Alert(message, title, okText);
            }
            catch (Exception)
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "TradeCensus message";
                }
                Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(title, message);
            }
        }
    }
}
