/*
 * Shows a paged list of entrust records. The list's data and refresh timer live in an
 * EntrustMatchCtrlViewModel, which the constructor creates and holds as the DataContext. The host
 * calls RefreshData to load, and calls RegeditDataGridEvent and UnRegeditDatagridEvent in pairs to
 * attach the grid handlers and start or stop auto refresh. The Tag supplies the view model's
 * Title, a page change asks the view model for the new page, and a button on each row passes that
 * row's entrust to DelistEntrust.
 */
using COM.Model;
using H5SDK.QuotaModule.Control.ViewModel;
using HSUCF.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace H5SDK.QuotaModule.Control.View
{
	public partial class EntrustMatchCtrl : UserControl
	{
		/// <summary>
		/// Reads DataContext with as, so it yields null once DataContext holds any other type; that
		/// is why most members check it first.
		/// </summary>
		public EntrustMatchCtrlViewModel ViewModel
		{
			get
			{
				return base.DataContext as EntrustMatchCtrlViewModel;
			}
			set
			{
				base.DataContext = value;
			}
		}

		public EntrustMatchCtrl()
		{
			this.InitializeComponent();
			this.ViewModel = new EntrustMatchCtrlViewModel();
		}

		private void DataGridLoaded(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null)
			{
				if (this.Tag != null)
				{
					this.ViewModel.Title = this.Tag.ToString();
					return;
				}
				// With no Tag set, the title becomes a prompt asking for the Tag property instead
				// of staying empty.
				this.ViewModel.Title = "请设置Tag属性";
			}
		}

		public void RefreshData()
		{
			if (this.ViewModel != null)
			{
				// The panel refreshes before this control's Loaded: take the title from the Tag first,
				// so the query goes out for this list's direction.
				DataGridLoaded(this, null);
				this.ViewModel.RefreshEntrustData();
			}
		}

		public void SetBrowseStatus(bool browseStatus)
		{
			ViewModel.IsBrowseMarket = browseStatus;
		}

		public void RegeditDataGridEvent()
		{
			// Removing before adding keeps exactly one subscription per event even when this is
			// called several times in a row.
			ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
			ssDataGrid.MouseDoubleClick += ssDataGrid_MouseDoubleClick;
			ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
			ssDataGrid.SelectionChanged += ssDataGrid_SelectionChanged;
			ViewModel.StartAutoRefresh();
		}

		public void UnRegeditDatagridEvent()
		{
			ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
			ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
			
			// 清理ViewModel资源
			if (this.ViewModel != null)
			{
				// The timer stops while the list is hidden; RegeditDataGridEvent starts it again.
				this.ViewModel.StopAutoRefresh();
			}
		}

		private void ssDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (ssDataGrid.SelectedIndex >= 0)
			{
				_ = ssDataGrid.SelectedItem as EntrustInfoModel;
			}
		}

		private void ssDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}

		private void EntrustPagination_PageIndexChanged(object sender, EventArgs e)
		{
			if (this.ViewModel != null)
			{
				this.ViewModel.UpdatePagedData();
			}
		}

		private void MarketDatagridBase_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double actualHeight = ssDataGrid.ActualHeight;
			if (actualHeight > 0.0 && ssDataGrid.ColumnHeaderHeight > 0.0)
			{
				double rowsHeight = actualHeight - ssDataGrid.ColumnHeaderHeight;
				// Rows are stretched to fill the grid, each at least 22 units high. A 200-high
				// grid with a 24 header leaves 176, which gives 8 rows of 22. A 180-high grid
				// leaves 156, which gives 7 rows of about 22.29. Below 22 units rowCount is 0 and
				// the row height is left unchanged.
				int rowCount = Convert.ToInt32(Math.Floor(rowsHeight / 22.0));
				if (rowCount > 0)
				{
					ssDataGrid.RowHeight = rowsHeight / rowCount;
				}
			}
		}

		private void listboxitem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HsButton hsButton = sender as HsButton;
				if (hsButton != null)
				{
					// The button's Tag carries the row's entrust. Any exception from DelistEntrust
					// is shown in a message box instead of leaving the click handler.
					EntrustInfoModel entrust = hsButton.Tag as EntrustInfoModel;
					if (entrust != null && ViewModel != null)
					{
						ViewModel.DelistEntrust(entrust);
					}
				}
			}
			catch (Exception ex)
			{
				HsMessageBox.Show($"摘牌操作失败：{ex.Message}");
			}
		}
	}
}
