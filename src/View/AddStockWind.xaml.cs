/*
 * Code-behind for a window that manages named plates through an AddStockViewModel held as its
 * DataContext. The new and rename buttons open modal dialogs owned by this window, pass them the
 * current plate names, and forward the confirmed name to the view model. Selecting the entry that
 * matches the StrOptional app setting disables the rename and delete buttons. Confirming applies
 * the view model's changes and then closes the window.
 */
using CBGEX.Controls.Dialog.View;
using HSUCF.WPF.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// AddStockWind.xaml 的交互逻辑
    /// </summary>
    public partial class AddStockWind : HsWindow
    {
        /// <summary>
        /// Returns null whenever DataContext holds any other type, because the getter uses a
        /// type-testing cast.
        /// </summary>
        public H5SDK.QuotaModule.ViewModel.AddStockViewModel ViewModel
        {
            get { return DataContext as H5SDK.QuotaModule.ViewModel.AddStockViewModel; }
            set { DataContext = value; }
        }
        public AddStockWind()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the view model reaches the XAML bindings through
            // the DataContext change.
            ViewModel = new H5SDK.QuotaModule.ViewModel.AddStockViewModel();
        }

        private void lb_options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as HsListBox;
            // With no selection, both buttons keep their previous enabled state.
            if (lb.SelectedItem == null)
            {
                return;
            }
            else
            {
                // The item's text is compared to the setting; if the setting is absent, no item
                // matches and both buttons stay enabled.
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

        private void bt_newPlate_Click(object sender, RoutedEventArgs e)
        {
            CustomTempAdd wnd = new CustomTempAdd();
            wnd.Owner = this;
            // Passes a copy of the names as a list.
            wnd.ExistsNameList = ViewModel.PlateNames.ToList();
            if (wnd.ShowDialog() == true)
            {
                ViewModel.NewPlate(wnd.NewName);
            }
        }

        private void bt_setPlateName_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedPlate == null)
            {
                return;
            }
            SetPlateNameWnd wnd = new SetPlateNameWnd();
            wnd.Owner = this;
            wnd.TemplateName = ViewModel.SelectedPlate;
            wnd.ExistsNameList = ViewModel.PlateNames.ToList();
            if (wnd.ShowDialog() == true)
            {
                // TemplateName now holds the edited name from the dialog.
                ViewModel.RenamePlate(wnd.TemplateName);
            }
        }

        private void bt_deletePlate_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DeletePlate();
        }

        private void bt_Determine_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Apply();
            // This closes the window, since it was shown as a dialog, after Apply has finished.
            DialogResult = true;
        }
    }
}
