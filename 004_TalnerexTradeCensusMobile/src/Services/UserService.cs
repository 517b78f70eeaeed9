using System;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;

namespace Talnerex.TradeCensus.Mobile.Services
{
    /// <summary>
    /// Define service to encapsulate buisiness logic regarding mobile user - CRUD
    /// </summary>
    public sealed class UserService : IUserService
    {
        // User data store handling time consuming operations for performance
        private readonly IUserDataStore _userDataStore;
        // Synchronization context for accessing the local DB
        private readonly ISynchronizationContext _context;

        /// <summary>
        /// A class constructor injecting appropriate interface handling local sqlite database interaction
        /// </summary>
        /// <param name="userDataStore">Interface handling local database interactions for the use case</param>
        /// <param name="context">Synchronization context for accessing the local DB</param>
        /// <exception cref="ArgumentNullException">An exception is thrown when the interface is not implemented</exception>
        public UserService(IUserDataStore userDataStore, ISynchronizationContext context)
        {
            // Both dependencies are checked here, so a missing binding fails when the service is
            // built rather than on its first call.
            if (userDataStore == null)
                throw new ArgumentNullException(nameof(userDataStore));

            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // Reads go through the user data store, while the write in SaveExternalUserAsync goes
            // through the synchronization context.
            _userDataStore = userDataStore;
            _context = context;
        }

        /// <summary>
        /// Get user by id
        /// </summary>
        /// <param name="id">User id</param>
        /// <returns>User</returns>
        public async Task<User> GetUserByIdAsync(Guid id)
        {
            // The data store's result is returned unchanged, with no null check or mapping added
            // here.
            return await _userDataStore.GetUserByIdAsync(id);
        }

        /// <summary>
        /// Get external user async
        /// </summary>
        /// <returns>External user if one exists or null</returns>
        public async Task<ExternalUser> GetExternalUserAsync()
        {
            return await _userDataStore.GetExternalUserAsync();
        }

        /// <summary>
        /// Save external user
        /// </summary>
        /// <param name="user">The user to save</param>
        public async Task SaveExternalUserAsync(ExternalUser user)
        {
            // The context takes a batch of entities, so the single user is wrapped in a
            // one-element array.
            await _context.CreateOrUpdateLocalAsync(new IEntity[] { user });
        }

        /// <summary>
        /// Get business unit by id async
        /// </summary>
        /// <param name="id">Id to filter by</param>
        /// <returns>Instance of business unit that matches selected id</returns>
        public async Task<BusinessUnit> GetBusinessUnitByIdAsync(Guid id)
        {
            return await _userDataStore.GetBusinessUnitByIdAsync(id);
        }

        /// <summary>
        ///  Get trade census territory by id async 
        /// </summary>
        /// <param name="id">Id to filter by</param>
        /// <returns>TradeCensusTerritory which id matches the one selected</returns>
        public async Task<TradeCensusTerritory> GetTradeCensusTerritoryByIdAsync(Guid id)
        {
            return await _userDataStore.GetTradeCensusTerritoryByIdAsync(id);
        }
    }
}
