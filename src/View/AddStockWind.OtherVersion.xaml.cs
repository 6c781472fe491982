/*
 * Backs an HsWindow whose data context is a fresh AddStockViewModel created in the constructor;
 * when the options list's selection changes, it disables the rename and delete buttons if the
 * selected item's text equals the QUOTA_SELFB app setting, and enables them otherwise.
 */
using H5SDK.QuotaModule.ViewModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// AddStockWind.xaml 的交互逻辑
    /// </summary>
    public partial class AddStockWind : HSUCF.WPF.Controls.HsWindow
    {
        public AddStockViewModel ViewModel
        {
            // Yields null if DataContext holds some other type.
            get { return DataContext as AddStockViewModel; }
            set { DataContext = value; }
        }

        public AddStockWind()
        {
            InitializeComponent();

            ViewModel = new AddStockViewModel();
        }
/// <summary>
        /// 列表改变事件
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void lb_options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HSUCF.WPF.Controls.HsListBox Lb = sender as HSUCF.WPF.Controls.HsListBox;
            // Clearing the selection leaves both buttons in their last state.
            if (Lb.SelectedItem == null)
            {
                return;
            }
            // A missing QUOTA_SELFB key reads as null, so no item matches and both buttons stay
            // enabled.
            if (Lb.SelectedItem.ToString() == ConfigurationManager.AppSettings["QUOTA_SELFB"])
            {
                this.bt_setPlateName.IsEnabled = false;
                this.bt_deletePlate.IsEnabled = false;
            }
            else
            {
                this.bt_setPlateName.IsEnabled = true;
                this.bt_deletePlate.IsEnabled = true;
            }
        }
    }
}
