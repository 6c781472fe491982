using HSUCF.WPF.Controls;
using System.Windows.Controls;
namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// AddStockWind.xaml 的交互逻辑
    /// </summary>
    public partial class AddStockWind : HsWindow
    {
        public H5SDK.QuotaModule.ViewModel.AddStockViewModel ViewModel
        {
            get { return DataContext as H5SDK.QuotaModule.ViewModel.AddStockViewModel; }
            set { DataContext = value; }
        }
        public AddStockWind()
        {
            InitializeComponent();
            ViewModel = new H5SDK.QuotaModule.ViewModel.AddStockViewModel();
        }

        private void lb_options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as HsListBox;
            // A cleared selection leaves both buttons in their last state.
            if (lb.SelectedItem == null)
            {
                return;
            }
            else
            {
                // The default watchlist, named by the StrOptional app setting, must not be renamed
                // or deleted. If that key is missing, the setting is null, nothing matches, and
                // both buttons stay enabled.
                if (lb.SelectedItem.ToString() == System.Configuration.ConfigurationManager.AppSettings["StrOptional"])
                {
                    bt_setPlateName.IsEnabled = false;
                    bt_deletePlate.IsEnabled = false;
                }
                else
                {
                    bt_setPlateName.IsEnabled = true;
                    bt_deletePlate.IsEnabled = true;
                }
            }
        }
    }
}
