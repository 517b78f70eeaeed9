/*
 * Declares confirm and alert dialogs. ConfirmAsync takes either an Acr.UserDialogs ConfirmConfig
 * or plain strings and returns the choice as a bool.
 */
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IDialogService
	{
		Task<bool> ConfirmAsync(ConfirmConfig config);

		Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

		Task AlertAsync(string message, string title = null, string okText = null);

		/// <summary>
		/// Title and button texts default to null. This method returns void, so unlike AlertAsync
		/// it cannot be awaited.
		/// </summary>
		void Alert(string message, string title = null, string okText = null);
	}
}
