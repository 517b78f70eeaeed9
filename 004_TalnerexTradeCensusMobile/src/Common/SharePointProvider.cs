using System;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint.Providers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;

namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// SharePoint provider.
    /// </summary>
    public class SharePointProvider : ISharePointProvider
    {
        #region Members
        /// <summary>
        /// The current user service.
        /// </summary>
        private readonly ICurrentUserService _currentUserService;

        /// <summary>
        /// The business unit.
        /// </summary>
        private BusinessUnit _businessUnit;
        #endregion

        #region Constructor      
        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointProvider"/> class.
        /// </summary>
        /// <param name="currentUserService">The current user service.</param>
        public SharePointProvider(ICurrentUserService currentUserService)
        {
            if (currentUserService == null)
            {
                throw new ArgumentNullException(nameof(currentUserService));
            }

            _currentUserService = currentUserService;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets SharePoint web service url.
        /// </summary>
        public string WebserviceUrl => GetSharePointWebServiceUrl();
        #endregion

        #region Private methods

        /// <summary>
        /// Gets the share point web service URL.
        /// </summary>
        /// <returns>The share point web service URL.</returns>
        private string GetSharePointWebServiceUrl()
        {
            // Once a business unit is stored it is reused and never fetched again; while none is
            // stored, every call fetches.
            if (_businessUnit != null)
            {
                return _businessUnit.SharePointUrl;
            }

            // StartNew with an async lambda yields a task of a task; Unwrap makes the outer task
            // finish only when the fetch itself has completed, not at its first await.
            Task task = Task.Factory.StartNew(async () =>
            {
                _businessUnit = await _currentUserService.GetCurrentUserBusinessUnitAsync();
            }).Unwrap();
            // Blocks the caller until the business unit is fetched; a failure in the fetch is
            // rethrown here wrapped in an AggregateException.
            task.Wait();

            // Returns null when the service returned no business unit.
            return _businessUnit?.SharePointUrl;
        }
        #endregion
    }
}
