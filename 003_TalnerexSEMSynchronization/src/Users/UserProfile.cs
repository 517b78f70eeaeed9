/*
 * Holds a user's profile name, access role, sync type and feature switches. UserWebClient's
 * mapping for hsem_userprofiles pairs each property here with an attribute, and the profile
 * reaches a user as UserDetails.Profile.
 */
namespace Talnerex.SEM.Synchronization.Users
{
	/// <summary>
	/// Model representing the profile of a user.
	/// </summary>
    public sealed class UserProfile
	{
		public string Name { get; set; }

		/// <summary>
		/// Paired with hsem_tabletaccessrole in the mapping.
		/// </summary>
		public TabletAccessRole TabletAccessRole { get; set; }

        /// <summary>
        /// Paired with hsem_typeofsync in the mapping.
        /// </summary>
        public SynchronizationType SynchronizationType { get; set; }

        /// <summary>
        /// Each switch from here on is a nullable bool, so an unset value stays null, which is not
        /// the same as false.
        /// </summary>
        public bool? IsSalesFolderVisible { get; set; }

        public bool? IsTodaysVisitsOnlyVisible { get; set; }

        public bool? IsAssetManagementVisible { get; set; }

        public bool? IsAssetRequestsVisible { get; set; }

        public bool? IsCaseManagementVisible { get; set; }

        public bool? IsMessagingVisible { get; set; }

        public bool? IsOrderCaptureVisible { get; set; }

        public bool? IsVolumeDataVisible { get; set; }

        public bool? IsSalesRepActivationsVisible { get; set; }

        public bool? IsActivationManagementVisible { get; set; }

        public bool? IsVisitManagementVisible { get; set; }

        public bool? CanCreateAdhocVisit { get; set; }

        public bool? CanReadNotes { get; set; }

        public bool? IsTargetsVisible { get; set; }

        public bool? IsProspectManagementVisible { get; set; }

        public bool? CanSearchRelations { get; set; }

        /// <summary>
        /// The property spelling differs from its attribute, ava_questionnairemanagement; renaming
        /// the property means updating the mapping key too.
        /// </summary>
        public bool? IsQuestionaireManagementVisible { get; set; }

        public bool? CanTakeSignatures { get; set; }

        public bool? CanViewNewMeasurementsScreen { get; set; }

        public bool? CanTransferAssets { get; set; }
        
        public bool? IsGeoRestricted { get; set; }

        public bool? MeasurementsArePrefilled { get; set; }

        public bool? CanUseGamification { get; set; }
            
        public bool? CanMeasureWithSIR { get; set; }

        public bool? CanUseActivationFeedback { get; set; }

        public bool? CanOrderFreeProducts { get; set; }
        
        public bool? CanUseActivationValidation { get; set; }

        public bool? CanUseNewActivationScreen { get; set; }
    }
}
