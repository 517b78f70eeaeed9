/*
 * Builds the entries of the main menu. Each entry pairs a localized title with the page type to
 * open, an icon path and, for most entries, a navigation bar color. Every property is
 * expression-bodied, so each read creates a fresh MainMenuItem and looks up the color again. Two
 * reads never return the same object, and changes made to one item do not carry over to the next
 * read.
 */
using Talnerex.TradeCensus.Mobile.Models;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public class MenuItems
    {
        #region MenuItemConstructor
        /// <summary>
        /// Colors come from this application's resource dictionary. The MainAqua key must exist and
        /// hold a Color; otherwise the lookup throws KeyNotFoundException or the cast throws
        /// InvalidCastException when the item is read.
        /// </summary>
        private readonly Application _application;

        public MenuItems(Application app)
        {
            _application = app;
        }
        #endregion

        #region MenuItemProperties
        /// <summary>
        /// Home and Synchronize are the only entries with ClearNavigationStack set to true; every
        /// other entry sets it to false.
        /// </summary>
        public MainMenuItem Home => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuHome,
            PageType = typeof(Views.MainPage),
            Icon = ImagePathHelper.GetImagePath(Constants.HomeMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = true
        };

        /// <summary>
        /// Sets no NavigationBarColor, so this item keeps MainMenuItem's default for that property.
        /// </summary>
        public MainMenuItem Synchronize => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuSynchronize,
            PageType = typeof(Views.SynchronizationPage),
            Icon = ImagePathHelper.GetImagePath(Constants.SyncMenuIconName),
            ClearNavigationStack = true
        };

        /// <summary>
        /// The icon path comes from ImagePathHelper.GetImagePath, for example
        /// Assets/createsurvey_menu.png on UWP and createsurvey_menu.png elsewhere.
        /// </summary>
        public MainMenuItem CreateSurvey => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuCreateSurvey,
            PageType = typeof(Views.SurveyInitPage),
            Icon = ImagePathHelper.GetImagePath(Constants.CreateSurveyMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };

        public MainMenuItem ReworkSurveyOverview => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuReworkSurvey,
            PageType = typeof(Views.ReworkSurveyPage),
            Icon = ImagePathHelper.GetImagePath(Constants.ReworkSurveyMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };

        public MainMenuItem DraftSurveyOverview => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuDraftSurvey,
            PageType = typeof(Views.DraftSurveyPage),
            Icon = ImagePathHelper.GetImagePath(Constants.DraftSurveyMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };

        public MainMenuItem Accomplishments => new MainMenuItem
        {
            Text = Resources.Resources.MainMenuAccomplishments,
            PageType = typeof(Views.AccomplishmentsPage),
            Icon = ImagePathHelper.GetImagePath(Constants.AccomplishmentsMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };

        /// <summary>
        /// Although named for prefilled surveys, this entry shows the overview map icon, because
        /// Constants.PrefilledSurveyMenu holds that file name.
        /// </summary>
        public MainMenuItem PrefilledSurveyOverview => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuPrefilledSurvey,
            PageType = typeof(Views.PrefilledSurveyPage),
            Icon = ImagePathHelper.GetImagePath(Constants.PrefilledSurveyMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };

        public MainMenuItem BackCheckSurveyOverview => new MainMenuItem
        {
            Text = Resources.Resources.SliderMenuBackCheckSurvey,
            PageType = typeof(Views.BackCheckSurveyPage),
            Icon = ImagePathHelper.GetImagePath(Constants.BackCheckSurveyMenu),
            NavigationBarColor = (Color)_application.Resources[Constants.MainAqua],
            ClearNavigationStack = false
        };
        #endregion
    }
}
