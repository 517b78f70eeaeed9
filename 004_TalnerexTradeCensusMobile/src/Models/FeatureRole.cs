using Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class representing the access role of a given entiy (backoffice user, field user, role)
    /// to the different features in the application
    /// </summary>
    public sealed class FeatureRole
    {
        /// <summary>
        /// What kind of access does the given entity have to the surveys feature in the application
        /// </summary>
        public AccessRole SurveyAccess { get; set; }

        /// <summary>
        /// What kind of access does the entity have to the outlet execution feature
        /// </summary>
        public AccessRole OutletExecutionAccess { get; set; }

        /// <summary>
        /// What kind of access does the entity have to the master data feature
        /// </summary>
        public AccessRole MasterDataAccess { get; set; }

        /// <summary>
        /// On which tab does the entity have the right to synchronize within the app
        /// </summary>
        public SynchronizationType SynchronizationType { get; set; }

        /// <summary>
        /// Is the sales folder field in Scan &amp; Go / Master Data visible to the entity
        /// </summary>
        public bool IsSalesFolderVisible { get; set; }

        /// <summary>
        /// Is the field TodayVisitsOnly in the application configuration visible and editable
        /// </summary>
        public bool IsTodaysVisitsOnlyVisible { get; set; }
    }
}
