/*
 * Code-behind for a page whose base class is typed to SelectOrganizationViewModel, with its XAML
 * compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectOrganizationView : BaseView<ViewModels.SelectOrganizationViewModel>
    {
        public SelectOrganizationView()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
