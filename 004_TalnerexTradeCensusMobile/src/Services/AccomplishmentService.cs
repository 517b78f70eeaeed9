namespace Talnerex.TradeCensus.Mobile.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DataStores.Interfaces;
    using Talnerex.TradeCensus.Mobile.Models.Enums;
    using Interfaces;
    using Models;
    using Models.Interfaces;
    using SEM.Synchronization;

    /// <summary>
    /// The accomplishment service.
    /// </summary>
    public class AccomplishmentService : IAccomplishmentService
    {
        #region Attributes

        /// <summary>
        /// The _accomplishment data store.
        /// </summary>
        private readonly IAccomplishmentDataStore _accomplishmentDataStore;

        /// <summary>
        /// The current user service.
        /// </summary>
        private readonly ICurrentUserService _currentUserService;

        /// <summary>
        /// The synchronization context.
        /// </summary>
        private readonly ISynchronizationContext _context;

        /// <summary>
        /// The prospect service.
        /// </summary>
        private readonly IProspectService _prospectService;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AccomplishmentService"/> class.
        /// </summary>
        /// <param name="accomplishmentDataStore">The accomplishment data store.</param>
        /// <param name="currentUserService">The current user service.</param>
        /// <param name="context">The synchronization context.</param>
        /// <param name="prospectService">The prospect service.</param>
        public AccomplishmentService(IAccomplishmentDataStore accomplishmentDataStore, ICurrentUserService currentUserService, ISynchronizationContext context, IProspectService prospectService)
        {
            this._accomplishmentDataStore = accomplishmentDataStore;
            this._currentUserService = currentUserService;
            this._context = context;
            this._prospectService = prospectService;
        }

        #endregion

        #region IAccomplishmentService Members

        /// <summary>
        /// Gets the accomplishments for the current loggedin user.
        /// </summary>
        /// <returns>An accomplishment instance.</returns>
        public async Task<Accomplishment> GetAccomplishmentsForCurrentUser()
        {
            // The current user's type decides which data store lookup is used.
            var currentUser = await this._currentUserService.GetCurrentLoggedInUser();

            if (currentUser == null)
            {
                // A missing user is reported as ArgumentNullException, even though no argument was
                // passed.
                throw new ArgumentNullException("currentUser");
            }

            IList<Accomplishment> accomplishments = null;

            // A user type other than External or Internal leaves the list null, and the method
            // then returns null.
            if (currentUser.Type == EnumeratorType.External)
            {
                accomplishments = await this._accomplishmentDataStore.GetAccomplishmentsByExternalUserIdAsync(currentUser.Id);
            }
            else if (currentUser.Type == EnumeratorType.Internal)
            {
                accomplishments = await this._accomplishmentDataStore.GetAccomplishmentsByInternalUserIdAsync(currentUser.Id);
            }

            // Only the first accomplishment is used; an empty or null list gives null.
            return accomplishments?.FirstOrDefault();
        }

        /// <summary>
        /// Updates the accomplishment asynchronous.
        /// </summary>
        /// <param name="accomplishment">The accomplishment.</param>
        /// <returns>A <see cref="Task"/> object.</returns>
        /// <exception cref="System.ArgumentNullException">The argument is null.</exception>
        public async Task UpdateAccomplishmentAsync(Accomplishment accomplishment)
        {
            if (accomplishment == null)
            {
                throw new ArgumentNullException("accomplishment");
            }

            await this._context.UpdateAsync(accomplishment);
        }

        /// <summary>
        /// Recalculate the accomplishments for the current user.
        /// </summary>
        /// <returns> A <see cref="Task"/> object.</returns>
        public async Task RecalculateAccomplishmentsForUserAsync()
        {
            // A user with no accomplishment record has nothing to recalculate.
            var accomplishment = await this.GetAccomplishmentsForCurrentUser();
            if (accomplishment == null)
            {
                return;
            }
            // The coverage ratio is the only field recalculated; it is written back through the
            // synchronization context.
            accomplishment.CoverageRatio = await this._prospectService.CalculateCoverageRatio();
            await this.UpdateAccomplishmentAsync(accomplishment);
        }

        #endregion
    }
}
