/*
 * Reads and updates user data over OData through an IODataClient, which is either built from an
 * organization URL or supplied by the caller. Both constructors check their inputs and then
 * register the mappings that pair each model's properties with attribute names, so the mappings
 * exist before any call. The retrieve and WhoAmI calls get back the executed operation, and each
 * method casts it back to read Response. The force-sync update sends a ForceSync model keyed by
 * the user id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.OData.Mappings;

using Talnerex.SEM.Synchronization.Platform;

namespace Talnerex.SEM.Synchronization.Users
{
	/// <summary>
	/// Respository that queries record through the organization service.
	/// </summary>
	internal sealed class UserWebClient
	{
		/// <summary>
		/// Set only by the URL constructor; the client constructor leaves it null.
		/// </summary>
		private readonly Uri organizationApiUrl;
		private readonly IODataClient odataClient;
		private readonly ISynchronizationPlatform platform;

		/// <summary>
		/// Initializes a new instance of the <see cref="UserWebClient"/> class.
		/// </summary>
		/// <param name="organizationApiUrl">The API URL of the organization.</param>
		/// <param name="platform">The synchronization platform.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="organizationApiUrl"/> is <c>null</c> or empty.</para>
		/// <para> -or- </para>
		/// <para><paramref name="platform"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="organizationApiUrl"/> is not a valid URL.</para>
		/// </exception>
		public UserWebClient(string organizationApiUrl, ISynchronizationPlatform platform)
		{
			// Null and empty strings both raise ArgumentNullException, before the format check
			// runs.
			if (string.IsNullOrEmpty(organizationApiUrl))
			{
				throw new ArgumentNullException("organizationApiUrl");
			}

			// Requires an absolute, well-formed URI, so a relative path such as api/data is
			// rejected with ArgumentException.
			if (!Uri.IsWellFormedUriString(organizationApiUrl, UriKind.Absolute))
			{
				throw new ArgumentException("organizationApiUri");
			}

			// Checked after the URL, so a bad URL is reported even when platform is also null.
			if (platform == null)
			{
				throw new ArgumentNullException("platform");
			}

			this.organizationApiUrl = new Uri(organizationApiUrl);
			this.platform = platform;

            // This constructor builds its own ODataClient from the parsed URI and the platform.
            this.odataClient = new ODataClient(this.organizationApiUrl, platform);

            // Runs last, after all checks, so a constructor that throws registers nothing.
            RegisterTypes();
		}

		/// <summary>
		/// Takes a ready client, so callers can supply their own IODataClient; no URL is stored.
		/// </summary>
		public UserWebClient (IODataClient odataClient, ISynchronizationPlatform platform)
		{
			if (odataClient == null) {
				throw new ArgumentNullException ("odataClient");
			}

			if (platform == null) {
				throw new ArgumentNullException ("platform");
			}

			this.odataClient = odataClient;
			this.platform = platform;

			RegisterTypes ();
		}

		/// <summary>
		/// Gets additional information of the user.
		/// </summary>
		/// <param name="userId">The user identifier.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <para><paramref name="userId"/> is empty.</para>
		/// </exception>
		public async Task<UserDetails> GetUserDetailsAsync (Guid userId)
		{
			// An empty id raises ArgumentNullException before any request is made.
			if (userId == Guid.Empty)
			{
				throw new ArgumentNullException("userId");
			}

            ODataRetrieve<UserDetails> operation = new ODataRetrieve<UserDetails>(userId);
            // The result of ExecuteAsync is cast back to the retrieve type; if it is some other
            // type, the as cast gives null and reading Response throws NullReferenceException.
            UserDetails user = ((await this.odataClient.ExecuteAsync(operation)) as ODataRetrieve<UserDetails>).Response;

            return user;
		}

        /// <summary>
        /// Sets a flag, so it informs the device for the user, that there are new information
        /// available on the server.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="forceSync">Set it to true to force the client to check for updates or false vice versa.</param>
        /// <returns>An asynchronous operation</returns>
        public async Task SetForceSyncAsync(Guid userId, bool forceSync)
        {
            // Same guard as in GetUserDetailsAsync.
            if (userId == Guid.Empty)
            {
                throw new ArgumentNullException("userId");
            }

            // The model carries only the id and the flag; its mapping names systemusers and pairs
            // RequireForceSync with hsem_forcesync, the same attribute that UserDetails.ForceSync
            // is mapped to.
            ForceSync model = new ForceSync { Id = userId, RequireForceSync = forceSync };

            ODataUpdateEntity operation = new ODataUpdateEntity(model);
            await this.odataClient.ExecuteAsync(operation);
        }

		/// <summary>
		/// Gets the user that is currently logged in.
		/// </summary>
        public async Task<User> GetUserAsync()
		{
			WhoAmI operation = new WhoAmI();
            // Same cast-back pattern as GetUserDetailsAsync, here with WhoAmI.
            User user = ((await this.odataClient.ExecuteAsync(operation)) as WhoAmI).Response;

            return user;
		}
        
        /// <summary>
        /// Registers the types that are used for mapping to and from CRM entities.
        /// </summary>
        private void RegisterTypes()
        {
            // The User mapping names no collection and maps each property to an attribute of the
            // same name.
            Mapper.RegisterType<User>(new Mapping
            {
                Attributes = new Dictionary<string, string> {
                    { "UserId", "UserId" },
                    { "BusinessUnitId", "BusinessUnitId" },
                    { "OrganizationId", "OrganizationId" }
                }
            });

            // Keys are property names and must match UserProfile exactly; values are the attribute
            // names in hsem_userprofiles.
            Mapper.RegisterType<UserProfile>(new Mapping
            {
                Collection = "hsem_userprofiles",
                Attributes = new Dictionary<string, string> {
                    { "Id", "hsem_userprofileid" },
                    { "Name", "hsem_name" },
                    { "TabletAccessRole", "hsem_tabletaccessrole" },
                    { "SynchronizationType", "hsem_typeofsync" },
                    { "IsSalesFolderVisible", "hsem_showsalesfolder" },
                    { "IsTodaysVisitsOnlyVisible", "hsem_onlyshowvisitsfortoday" },
                    { "IsAssetManagementVisible", "hast_assetmanagement" },
                    { "IsAssetRequestsVisible", "hast_assetrequest" },
                    { "IsCaseManagementVisible", "hcas_casemanagement" },
                    { "IsMessagingVisible", "hsem_messaging" },
                    { "IsOrderCaptureVisible", "hord_ordercapture" },
                    { "IsVolumeDataVisible", "hsem_volumedata" },
                    { "IsSalesRepActivationsVisible", "hamt_salesrepactivations" },
                    { "IsActivationManagementVisible", "hamt_activationmanagement" },
                    { "IsVisitManagementVisible", "hsem_visitmanagement" },
                    { "CanCreateAdhocVisit", "hsem_createadhocvisit" },
					{ "CanReadNotes", "hsem_readnotes" },
                    { "IsTargetsVisible", "hkpi_targets" },
                    { "IsProspectManagementVisible", "hsem_prospectmanagement" },
                    { "CanSearchRelations", "hsem_searchrelations" },
                    { "IsQuestionaireManagementVisible", "ava_questionnairemanagement" },
                    { "CanTakeSignatures", "hsem_signatures" },
                    { "CanViewNewMeasurementsScreen", "hkpi_newmeasurements" },
                    { "CanTransferAssets", "hast_transferassets" },
                    { "IsGeoRestricted", "hsem_isgeorestricted" },
                    { "MeasurementsArePrefilled", "hkpi_measurementsareprefilled" },
                    { "CanUseGamification", "hsem_gamification" },
                    { "CanMeasureWithSIR", "hkpi_sir" },
                    { "CanUseActivationFeedback", "hamt_activationfeedback" },
                    { "CanOrderFreeProducts", "hord_freeproducts" },
                    { "CanUseActivationValidation", "hamt_activationvalidation" },
                    { "CanUseNewActivationScreen", "hamt_newactivations" }
                }
            });

			// Gives the role items under UserDetails.Roles their id and name attributes.
			Mapper.RegisterType<UserRole>(new Mapping
            {
				Collection = "roles",
                Attributes = new Dictionary<string, string> {
                    { "Id", "roleid" },
                    { "Name", "name" }
                }
            });
			
            // ForceSync and UserDetails both name systemusers; this mapping lists only the flag,
            // while the UserDetails mapping below lists the readable user fields.
            Mapper.RegisterType<ForceSync>(new Mapping
            {
                Collection = "systemusers",
                Attributes = new Dictionary<string, string> {
                    { "RequireForceSync", "hsem_forcesync" }
                }
            });

            // Several Guid ids map to attribute names of the form _name_value. Roles and Profile,
            // which are marked Ignore on UserDetails, are listed as read-only collections under
            // systemuserroles_association and hsem_userprofileid.
            Mapper.RegisterType<UserDetails>(new Mapping
            {
				Collection = "systemusers",
                Attributes = new Dictionary<string, string> {
                    { "Id", "systemuserid" },
                    { "FullName", "fullname" },
                    { "PhotoUrl", "photourl" },
                    { "PlannedVisitsCount", "hsem_plannedvisitscount" },
                    { "ForceSync", "hsem_forcesync" },
                    { "TerritoryId", "_territoryid_value" },
                    { "BusinessUnitId", "_businessunitid_value" },
                    { "DomainName", "domainname" },
                    { "TradeCensusTerritoryId", "_hsem_tradecensusterritoryid_value" },
                    { "TradeCensusRole", "hsem_tradecensusrole" }
                },
                ReadOnlyCollections = new Dictionary<string, string> {
                    { "Roles", "systemuserroles_association" },
                    { "Profile", "hsem_userprofileid" }
                }
            });
        }
	}
}
