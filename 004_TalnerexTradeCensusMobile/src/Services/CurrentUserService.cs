namespace Talnerex.TradeCensus.Mobile.Services
{
    using System.Threading.Tasks;
    using Common;
    using ExceptionTypes;
    using Extensions;
    using Talnerex.TradeCensus.Mobile.Models.Enums;
    using Interfaces;
    using Models;
    using Models.Interfaces;
    using SEM.Platform;
    using SEM.Synchronization;
    using SEM.Synchronization.Users;
    using System;
    using Resources;

    /// <summary>
    /// The current user service.
    /// </summary>
    public sealed class CurrentUserService : ICurrentUserService
    {
        #region Attributes

        /// <summary>
        /// The synchronization context.
        /// </summary>
        private readonly ISynchronizationContext _synchronizationContext;

        /// <summary>
        /// The user service.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// The _configuration service.
        /// </summary>
        private readonly IConfigurationService _configurationService;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentUserService"/> class.
        /// </summary>
        /// <param name="synchronizationContext">The synchronization context.</param>
        /// <param name="userService">The user service.</param>
        /// <param name="configurationService">The configuration service.</param>
        public CurrentUserService(ISynchronizationContext synchronizationContext, IUserService userService, IConfigurationService configurationService)
        {
            this._synchronizationContext = synchronizationContext;
            this._userService = userService;
            this._configurationService = configurationService;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the current loggedin user instance.
        /// </summary>
        /// <returns>A IUser instance.</returns>
        public async Task<IUser> GetCurrentLoggedInUser()
        {
            // Only External is checked here, so an unset configuration value falls through to the
            // synchronized internal user.
            var type = this._configurationService.GetEnumFromConfiguration<EnumeratorType>(Constants.EnumeratorTypeKey);
            if (type == EnumeratorType.External)
            {
                return await this._userService.GetExternalUserAsync();
            }

            var user = this._synchronizationContext.GetCurrentUser();
            // A new User is built on each call, with CreatedOn and ModifiedOn set to the time of
            // the call rather than taken from stored values.
            return user == null ? null : new Models.User
                                                {
                                                    Id = user.Id,
                                                    CreatedOn = DateTime.Now,
                                                    FullName = user.FullName,
                                                    TerritoryId = user.TerritoryId,
                                                    ModifiedOn = DateTime.Now,
                                                    EnumeratorId = user.DomainName,
                                                    TradeCensusTerritoryId = user.TradeCensusTerritoryId,
                                                    TradeCensusRole = user.TradeCensusRole,
                                                };
        }

        /// <summary>
        /// Gets the current loggedin user name asynchronous.
        /// </summary>
        /// <returns>A <see cref="Task" /> object.</returns>
        public async Task<string> GetCurrentLoggedInUserName()
        {
            var type = this._configurationService.GetEnumFromConfiguration<EnumeratorType>(Constants.EnumeratorTypeKey);
            // Unlike GetCurrentLoggedInUser, only Internal takes the synchronized user here; an
            // unset type is treated as External.
            if (type == EnumeratorType.Internal)
            {
                var user = this._synchronizationContext.GetCurrentUser();
                // A user without a Profile yields an empty name even when FullName is set.
                return user?.Profile == null ? String.Empty : user.FullName;
            }
            else
            {
                var currentUser = await this._userService.GetExternalUserAsync();
                return currentUser == null ? String.Empty : currentUser.FullName;
            }
        }

        /// <summary>
        /// Gets the current loggedin user's business unit.
        /// </summary>
        /// <returns>A <see cref="Task" /> object.</returns>
        public async Task<BusinessUnit> GetCurrentUserBusinessUnitAsync()
        {
            // Only the synchronized user is consulted, so for an external user this depends on
            // what the synchronization context holds.
            var user = this._synchronizationContext.GetCurrentUser();
            return user == null ? null : await this._userService.GetBusinessUnitByIdAsync(user.BusinessUnitId);
        }

        /// <summary>
        /// Gets the current user trade census territory asynchronous.
        /// </summary>
        /// <returns>The <see cref="TradeCensusTerritory" />.</returns>
        /// <exception cref="TradeCensusFunctionalException">If the loggedin user does not have a TradeCensus territory. </exception>
        public async Task<TradeCensusTerritory> GetCurrentUserTradeCensusTerritoryAsync()
        {
            var user = await this.GetCurrentLoggedInUser();

            // A null user and a user without a territory raise the same functional exception.
            if (user?.TradeCensusTerritoryId == null)
            {
                throw new TradeCensusFunctionalException(Resources.UserTCTerritoryNotAssigned);
            }

            return await this._userService.GetTradeCensusTerritoryByIdAsync(user.TradeCensusTerritoryId.Value);
        }

        /// <summary>
        /// Verifies if TradeCensus Territory has been defined for the current loggedin user.
        /// </summary>
        /// <returns>None</returns>
        /// <exception cref="TradeCensusFunctionalException">If the loggedin user does not have a TradeCensus territory. </exception>
        public async Task HasCurrentUserTCTerritoryAssignedAsync()
        {
            var user = await this.GetCurrentLoggedInUser();

            // This check throws instead of returning a value; completing normally means a
            // territory is assigned.
            if (user?.TradeCensusTerritoryId == null)
            {
                throw new TradeCensusFunctionalException(Resources.UserTCTerritoryNotAssigned);
            }
        }

        #endregion
    }
}
