/*
 * Code-behind for a page typed with AccomplishmentsViewModel through BaseView, with its XAML
 * compiled at build time.
 */
using Talnerex.TradeCensus.Mobile.ViewModels;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccomplishmentsPage : BaseView<AccomplishmentsViewModel>
    {
        public AccomplishmentsPage()
        {
            // Builds the controls declared in the page's XAML, so named elements are only usable
            // after this call.
            InitializeComponent();
        }
    }
}
