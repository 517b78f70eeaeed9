/*
 * Central string and number constants: database file names, CRM discovery and sign-in endpoints,
 * and regular expressions that sort service URLs into organization, discovery and SharePoint
 * groups. It also holds external survey API settings, menu icon file names and XAML resource keys.
 * Every member is a static expression-bodied property rather than a const, so each read returns
 * its literal, but none of them can be used in attribute arguments, case labels or default
 * parameter values. Entries containing {0} are composite format strings and need string.Format
 * before use.
 */
namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class Constants
    {
        //Menu naming.
        public static string MenuItemChangeEventNaming => "MenuItemChangeEvent";

        //Database.
        public static string DatabaseName => "TradeCensus.db3";

        //Document database.
        public static string DocumentDatabaseName => "TradeCensusDocuments.db3";

        //CRM.
        public static string CrmDiscoveryUrl => "https://disco.crm.dynamics.com/api/discovery/v8.0/";
        /// <summary>
        /// The {0} slot takes the URI carried in the post_logout_redirect_uri query parameter.
        /// Nothing here URL-encodes that value.
        /// </summary>
        public static string LogoutUrl => "https://login.microsoftonline.com/tenant.example/common/oauth2/logout?post_logout_redirect_uri={0}";

        //Backward compatibility.
        public static string LogoutOldAdalUrl => "https://login.windows.net/tenant.example/common/oauth2/logout?post_logout_redirect_uri={0}";

        /// <summary>
        /// The pattern is unanchored, so it matches anywhere inside a full URL: a run of word
        /// characters (possibly empty), then .api.crm, at most one digit, then .dynamics.com. For
        /// example, crm4 matches but crm12 does not, because the optional group takes a single
        /// digit and a dot must follow it.
        /// </summary>
        public static string OrganizationRegex => @"[\w]*\.api\.crm[0-9]?\.dynamics\.com";

        /// <summary>
        /// Matches discovery hosts the same way, with one optional digit after crm, and is also
        /// unanchored.
        /// </summary>
        public static string LoginRegex => @"disco\.crm[0-9]?\.dynamics\.com";

        public static string LoginAuthority => "https://login.microsoftonline.com/common";

        //Backward compatibility.
        public static string LoginOldAdalAuthority => "https://login.windows.net/common";

        public static string LoginResource => "Microsoft.CRM";

        //External userlogin.
        public static string ExternalClientId => "<external-client-id>";
        public static string ExternalResourceid => "<external-resource-id>";
        public static string ExternalReturnUri => "https://survey-api.example/.auth/login/done";
        public static string ExternalServiceBaseUrl => "https://survey-api-test.example/api/TradeCensus/";
        public static string ExternalEnumeratorApiKey => "<external-enumerator-api-key>";

        public static string AuthenticationHeaderApiKey => "apiKey";

        /// <summary>
        /// Bearer is the standard OAuth 2.0 scheme name for token authorization headers.
        /// </summary>
        public static string AuthenticationHeaderBearer => "Bearer";

        //Identifiers.
        public static string UwpAppId => "<hockeyapp-android-app-id>";
        public static string AssetPath => "ms-appx:///Assets/";
        public static string ResourceId => "Talnerex.TradeCensus.Mobile.Resources.Resources";
        /// <summary>
        /// These are bare file names. MenuItems passes them through ImagePathHelper.GetImagePath,
        /// which adds the Assets/ prefix on UWP.
        /// </summary>
        public static string SyncMenuIconName => "sync_menu.png";
        public static string LogoutMenuIconName => "logout_menu.png";
        public static string CreateSurveyMenu => "createsurvey_menu.png";
        public static string HomeMenu => "home_menu.png";
        public static string ReworkSurveyMenu => "reworksurvey_menu.png";
        public static string DraftSurveyMenu => "draftsurvey_menu.png";
        public static string BackCheckSurveyMenu => "backchecksurvey_menu.png";
        public static string AccomplishmentsMenu => "accomplishments_menu.png";
        public static string PrefilledSurveyMenu => "overviewmap_menu.png";
        public static string MenuMainNavy => "menu_mainnavy.png";
        public static string MenuMainWhite => "menu_mainwhite.png";

        //Identifiers XAML.
        public static string MainOrange => "MainOrange";
        /// <summary>
        /// These are keys into the application resource dictionary. MenuItems casts the MainAqua
        /// entry to Color, so that key must hold a Color.
        /// </summary>
        public static string MainWhite => "MainWhite";
        public static string MainAqua => "MainAqua";
        public static string EnumeratorTypeKey => "EnumeratorType";
        public static string InitalSyncCompleted => "InitalSyncCompleted";
        public static string True => "true";
        public static string MessageDictionaryKey => "Message";
        public static string MasterDetailViewTitle => "Trade census";

        //Plugins
        public static string ExpectedCultureIdentifierMessage => "Expected culture identifier";
        public static string SizeLargerThanZero => "Size should be larger than 0";
        public static string PositionPropertyName => "CurrentPosition";

        //Picker
        public static string IconName => "mapspin.png";

        //To determine which URI values should use ADAL authorization.
        public static string SharePointRegex => @"\.sharepoint\.com";
        /// <summary>
        /// Has the same value as LoginOldAdalAuthority.
        /// </summary>
        public static string LoginWindowsWithIdentifier => "https://login.windows.net/common";

        //CRM
        public static string CRMBusinessUnitId => "CRMBusinessUnitId";

        //Txt
        public static int QuestionTextMaxLength => 300;

        //Document logTitle.
        public static string DocumentLogTitle => "Document Synchronization for {0}";
    }
}
