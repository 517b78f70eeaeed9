using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms.Xaml;

namespace Talnerex.TradeCensus.Mobile.Views
{
    /// <summary>
    /// Runs a synchronization when it appears and shows its progress, then opens the application.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationPage : BaseView<SyncStatusViewModel>
    {
        public SynchronizationPage()
        {
            InitializeComponent();
        }
    }
}
