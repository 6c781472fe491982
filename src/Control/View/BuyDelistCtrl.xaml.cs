/*
 * Shows a table of stocks next to a list box of per-row buttons, and opens a modal listing dialog
 * from those buttons. Columns are built from the view model's column config. Their visibility and
 * order are restored from that config plus per-flag hidden lists, and widths are written back to
 * it. Selecting or double-clicking a row changes the current quote through the base class, and a
 * global quote change moves the selection to the matching row. The grid and list box scroll
 * together. Rows can be dragged onto each other to swap places, and the new order is stored in the
 * optional-stock list. The expected call order is SetAllColumns, InitialDatagrid,
 * GetDisplayColumns, with RegeditDataGridEvent and UnRegeditDatagridEvent used as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using H5SDK.QuotaModule.Control.ViewModel;
using COM.Model;
using HSUCF.WPF.Controls;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using System.Windows.Threading;
using System.Timers;
using CBGEX.Controls.UIHelp;
using System.Windows.Media.Animation;
using H5SDK.QuotaModule.Base;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// BuyDelistCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class BuyDelistCtrl : MarketDatagridBase
    {
        /// <summary>
        /// 自选股拖拽timer
        /// </summary>
        Timer SortTimer;

        /// <summary>
        /// 交易时间
        /// </summary>
        public List<Hundsun.Framework.H5Common.TradeSection> TradeSectList;

        /// <summary>
        /// Every scroll restarts this timer, and it stops itself on the first Elapsed. As a result,
        /// ViewModel.isScrollChanged only returns to false after 2 s with no scrolling.
        /// </summary>
        System.Timers.Timer loadTimer;

        /// <summary>
        /// 当前行数
        /// </summary>
        int curRowCount = 0;

        /// <summary>
        /// 当前排序列
        /// </summary>
        DataGridColumn sortColumn;

        /*移动行所需*/
        /// <summary>
        /// 拖拽对象
        /// </summary>
        public CCERStock DraggedItem;          
        /// <summary>
        /// 自选股列名
        /// </summary>
        public string optionalName { get; set; }   

        #region 属性
        /// <summary>
        /// ViewModel
        /// </summary>
        public BuyDelistCtrlViewModel ViewModel
        {
            get
            {
                return this.DataContext as BuyDelistCtrlViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }
        /// <summary>
        /// 表格的ScrollView
        /// </summary>
        public ScrollViewer DataGridScrollView { get; set; }
        /// <summary>
        /// 挂牌列表的 ScrollView
        /// </summary>
        private ScrollViewer listboxScrollView { get; set; }
        /// <summary>
        /// 表格所有列
        /// </summary>
        private Dictionary<string, DataGridColumn> DataGridAllColumns { get; set; }
        /// <summary>
        /// 挂牌/摘牌标志位
        /// </summary>
        public string BuySellFlag { get; set; }

        #endregion

        #region 构造函数

        public BuyDelistCtrl()
        {
            InitializeComponent();

            // Every other member reaches the view model through DataContext, so replacing
            // DataContext with another type makes ViewModel null.
            this.ViewModel = new BuyDelistCtrlViewModel();
        }
        #endregion

        #region 表格方法

        /// <summary>
        /// 表格初始化
        /// </summary>
        public void InitialDatagrid()
        {
            // Needs ViewModel.AllColumns to be set first through SetAllColumns. Existing columns
            // are cleared first so that repeated calls do not add duplicates.
            DataGridAllColumns = InitDisplayColumns(ViewModel.AllColumns);
            if (ssDataGrid.Columns.Count > 0)
            {
                ssDataGrid.Columns.Clear();
            }
            foreach (var col in DataGridAllColumns.Values)
            {
                ssDataGrid.Columns.Add(col);
            }
        }

        /// <summary>
        /// 设置所有列
        /// </summary>
        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            ViewModel.AllColumns = allColumns;
        }

        ///<summary>
        ///获得表格中选中项的内容
        /// </summary>
        /// <returns></returns>
        public Stock GetDatagridSelectItem()
        {
            return ssDataGrid.SelectedItem as Stock;
        }

        /// <summary>
        /// 设置表格的选中项
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(Stock stock)
        {
            // A row matches only when both ProdCode and HqTypeCode are equal. With no match, the
            // current selection stays as it is.
            var datagridStock = this.ViewModel.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode && q.HqTypeCode == stock.HqTypeCode);
            if (datagridStock != null)
            {
                ViewModel.DataGridSelectItem = datagridStock;
            }
        }

        /// <summary>
        /// 恢复配置表中的table列样式
        /// </summary>
        public void GetDisplayColumns(string selectItemFlag)
        {
            // Relies on InitialDatagrid having filled DataGridAllColumns. It runs three passes: a
            // column is shown only if its key is among the quotation columns, then the flag's
            // hidden list is applied, then the configured order is restored.
            var quotationCols = this.ViewModel.GetQuotationCols(ViewModel.AllColumns);
            foreach (var item in DataGridAllColumns)
            {
                // 初始化列是否显示
                if (quotationCols.ContainsKey(item.Key))
                {
                    item.Value.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Value.Visibility = Visibility.Collapsed;
                }
            }
            // This runs after the config pass, so the flag's hidden columns stay hidden even when
            // the config lists them.
            SetColumnsVisibleBySelectItemFlag(selectItemFlag);

            foreach (ConfigCol dlConfigItem in ViewModel.AllColumns)
            {
                // 恢复列顺序
                if (dlConfigItem.Order >= 0 && dlConfigItem.Order < ssDataGrid.Columns.Count)
                {
                    var col = ssDataGrid.Columns.FirstOrDefault(q => q.Header.ToString() == dlConfigItem.Header);

                    col.DisplayIndex = dlConfigItem.Order;
                }
            }
        }

        /// <summary>
        /// 保存当前表格列的排列、显示状态
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            // Only visible columns are copied, matched to config entries by header text, so
            // collapsed columns keep their earlier width. Nothing is written to storage here.
            foreach (var col in ssDataGrid.Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    ViewModel.AllColumns.FirstOrDefault(q => q.Header == col.Header.ToString()).Width = col.Width.Value;
                }
            }
        }

        /// <summary>
        /// 根据摘牌和挂牌标志位 数据源头，设置对应隐藏列
        /// </summary>
        /// <param name="flag"></param>
        public void SetColumnsVisibleBySelectItemFlag(string flag)
        {
            // Any flag other than these two values leaves visibility unchanged.
            if (flag == "BuyDelist")
            {
                SetCollapsedByList(SdkConnection.Instance.DlistBuyNoVty);
            }

            else if (flag == "SellDelist")
            {
                SetCollapsedByList(SdkConnection.Instance.DlistSellNoVty);
            }
        }

        /// <summary>
        /// 设置列单元格显示状态
        /// </summary>
        /// <param name="columnKeys"></param>
        private void SetCollapsedByList(List<string> columnKeys)
        {
            // Keys that are not column keys are skipped. This method only hides columns and never
            // shows one.
            foreach (string key in columnKeys)
            {
                if (DataGridAllColumns.ContainsKey(key) && DataGridAllColumns[key].Visibility == Visibility.Visible)
                {
                    DataGridAllColumns[key].Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
        #region 事件方法
        /// <summary>
        /// 行情切换全局事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuoteStockChangeEvent(object sender, EventArgs e)
        {
            // Keeps the grid's selection on whatever quote was chosen anywhere else.
            SetDatagridSelectItem(Database.QuoteStock);
        }



        #region 表格事件

        /// <summary>
        /// 表格列表中事件的注册
        /// </summary>
        public void RegeditDataGridEvent()
        {
            // Each handler is removed before it is added, so calling this repeatedly leaves
            // exactly one subscription. If the sort timer exists, it is re-enabled.
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            ssDataGrid.MouseDoubleClick += ssDataGrid_MouseDoubleClick;
            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
            ssDataGrid.SelectionChanged += ssDataGrid_SelectionChanged;
            if (SortTimer != null)
            {
                SortTimer.Enabled = true;
            }
            //选择浏览数据事件
            Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
            Database.OnQuoteStockChangeEvent += QuoteStockChangeEvent;
        }

        /// <summary>
        /// 表格列表中事件的取消
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            // The global Database event is dropped as well, so the control stops following outside
            // quote changes until it registers again.
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
            if (SortTimer != null)
            {
                SortTimer.Enabled = false;
            }
            Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
        }

        /// <summary>
        /// 取消所有已排序的列
        /// </summary>
        public void Cancel_Sorting()
        {
            // Only acts when a sorted column has been recorded. It clears that column's arrow and
            // asks the view model to drop the sort.
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
                this.ViewModel.CancelSort();
            }
        }

        /// <summary>
        /// 设置datagrid索引
        /// </summary>
        /// <param name="index"></param>
        public void SetDataGridIndex(int index)
        {
            // An index at or past the item count is ignored. With 5 items, index 5 does nothing.
            if (ssDataGrid.Items.Count > index)
            {
                ssDataGrid.SelectedIndex = index;
            }
        }

        public void ChangeQuoteStock()
        {
            // Passes the unsorted source list rather than the displayed sorted one.
            base.ChangeQuoteStock(this.ssDataGrid, ViewModel.StockSourceBefSort);
        }

        /// <summary>
        /// 获取可视区域内最小数据 0为未获取
        /// </summary>
        /// <returns></returns>
        private void GetRowData(ref int count, ref int firstrow)
        {
            base.GetRowData(ref count, ref firstrow, ssDataGrid, DataGridScrollView);
        }

        /// <summary>
        /// 移除显示数据并取消订阅
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            this.ViewModel.UnSubScribeDisplayStocks(null);
        }
        #endregion

        /// <summary>
        /// 表格双击切换行情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The quote changes for any selected row before the button or the click target is
            // checked. After that, a left double-click walks up the visual tree: reaching a column
            // header stops the walk, and reaching the rows presenter records the current layout
            // panel and plugin ids.
            if (ssDataGrid.SelectedIndex>=0)
            {
                ChangeQuoteStock();
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject dpObj = e.OriginalSource as DependencyObject;
                while (dpObj != null)
                {
                    if (dpObj is DataGridColumnHeader)
                    {
                        //"鼠标双击到列头";
                        return;
                    }
                    dpObj = VisualTreeHelper.GetParent(dpObj);
                    if (dpObj is DataGridRowsPresenter)
                    {
                        // "鼠标双击到列表";
                        COM.Layout.LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(COM.Layout.LayoutOperation.PANELTYPE.勾选);
                        COM.Layout.LayoutOperation.CurLayout.CurPluginId = 1003;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 表格加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {

            // Only the exact setting "1" gives the button column 60 px. A missing key or any other
            // value collapses it to 0.
            if (System.Configuration.ConfigurationManager.AppSettings["DelistBtVisible"] == "1")
            {
                Delist_def.Width = new GridLength(60);
            }
            else
            {
                Delist_def.Width = new GridLength(0);
            }

            // Both scroll viewers are looked up only after load. Their handlers are removed before
            // being added so that a reload does not double them.
            DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(ssDataGrid, "DG_ScrollViewer");
            listboxScrollView = UICommerHelp.GetChildObjects<ScrollViewer>(this.lb_dekist, typeof(ScrollViewer)).FirstOrDefault();
            if (DataGridScrollView != null)
            {
                DataGridScrollView.ScrollChanged -= Datagrid_ScrollChanged;
                DataGridScrollView.ScrollChanged += Datagrid_ScrollChanged;
            }
            if (listboxScrollView != null)
            {
                listboxScrollView.ScrollChanged -= listboxScrollView_ScrollChanged;
                listboxScrollView.ScrollChanged += listboxScrollView_ScrollChanged;
            }

            // Loaded can run again; the timers of an earlier run are disposed so they stop firing.
            if (SortTimer != null)
            {
                SortTimer.Dispose();
            }
            // SortSpan is in seconds, so a SortSpan of 3 gives a 3000 ms interval.
            SortTimer = new Timer();
            SortTimer.Enabled = true;
            SortTimer.Interval = CBGEXConfig.SortSpan * 1000;


            if (loadTimer != null)
            {
                loadTimer.Dispose();
            }
            // Created disabled; it only starts from dataGridScrollViewScrollChanged.
            loadTimer = new System.Timers.Timer();
            loadTimer.Enabled = false;
            loadTimer.Interval = 2000;
            loadTimer.Elapsed -= loadTimer_Elapsed;
            loadTimer.Elapsed += loadTimer_Elapsed;

            if (DataGridScrollView != null)
            {
                // This second handler on the same viewer runs together with Datagrid_ScrollChanged
                // on each scroll.
                DataGridScrollView.ScrollChanged -= dataGridScrollViewScrollChanged;
                DataGridScrollView.ScrollChanged += dataGridScrollViewScrollChanged;
            }
        }

        //滚动条滚动处理
        private void dataGridScrollViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The busy flag is set and the timer is restarted on every scroll event. For example,
            // scroll events at 0 s and 1.5 s clear the flag at about 3.5 s.
            ViewModel.isScrollChanged = true;
            loadTimer.Stop();

            int vOffset = Convert.ToInt32(Math.Floor(DataGridScrollView.VerticalOffset));

            if (vOffset >= 0)
            {
                List<Stock> updateStocks = new List<Stock>();
                // Numbers the visible rows, starting from the floored offset. With an offset of 10
                // and curRowCount of 20, rows 10 to 29 get Order 11 to 30, and numbering stops at
                // the end of the source.
                for (int i = vOffset; i < vOffset + curRowCount; i++)
                {
                    if (i >= ViewModel.StockDataSource.Count)
                    {
                        break;
                    }
                    var stock = ViewModel.StockDataSource[i];
                    stock.Order = i + 1;
                    updateStocks.Add(stock);
                }
            }

            loadTimer.Start();
        }

        /// <summary>
        /// 滚动条处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Datagrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (listboxScrollView != null)
            {
                // Keeps the list box of buttons level with the grid rows.
                listboxScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }
        /// <summary>
        /// 滚动条滚动处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listboxScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataGridScrollView != null)
            {
                // The reverse link, so scrolling either viewer moves the other.
                DataGridScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }
        /// <summary>
        /// 表格选中改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marked handled so the selection change does not bubble to parent selectors.
            e.Handled = true;
            if (ssDataGrid.SelectedIndex >= 0)
            {
                ChangeQuoteStock();
            }

        }

        private void loadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a timer thread, so the view model flag is cleared through the UI
            // dispatcher.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                ViewModel.isScrollChanged = false;
            }));
            loadTimer.Stop();
        }


        /// <summary>
        /// 挂牌/摘牌事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listboxitem_Click(object sender, RoutedEventArgs e)
        {
            var stock = (sender as HsButton).Tag as Stock;

            if (stock != null)
            {
                // Sets the flag passed to the dialog. When the lock is free and the stock's
                // BuyOnePic is 0, a message is shown instead of the dialog. When the lock is held,
                // nothing happens.
                BuySellFlag = "2";
                if (stock.BuyOnePic == 0 && !LoadingHelper.IsLock)
                {
                    HsMessageBox.Show(Application.Current.MainWindow, "该商品暂无价格，无法获取挂牌信息!");
                    return;
                }
                //添加锁定判断使用，防止两个委托表被打开
                if (!LoadingHelper.IsLock)
                {
                    Window win = new CBGEX.Controls.Dialog.View.WinHangTrade(stock, BuySellFlag, true, 0, true, decimal.Zero, null);
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                }
            }
        }
        #region 拖拽

        /// <summary>
        /// 鼠标按下获取要移动的项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks during a cell edit never start a drag. Otherwise, the row under the pointer
            // becomes the drag source, and DraggedItem is null when the row item is not a
            // CCERStock.
            if (IsEditing)
            {
                return;
            }

            #region 拖拽屏闪

            var row = UICommerHelp.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(ssDataGrid));
            if (row == null || row.IsEditing)
            {
                return;
            }
            this.IsDragging = true;
            this.DraggedItem = row.Item as CCERStock;

            #endregion
        }

        private DataGridRow GetDataGridRowItem(int index)
        {
            // Returns null until the grid has generated its row containers.
            if (this.ssDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return ssDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// 是否正在编辑
        /// </summary>
        public bool IsEditing { get; set; }

        /// <summary>
        /// 是否正在拖拽
        /// </summary>
        public bool IsDragging { get; set; }

        /// <summary>
        /// 单元格开始编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting an edit cancels any drag that is in progress.
            IsEditing = true;

            if (IsDragging)
            {
                ResetDragDrop();
            }
        }

        /// <summary>
        /// 单元格编辑完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }

        /// <summary>
        /// 鼠标弹起
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gd_datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drop target is the selected item, which gd_datagrid_MouseMove keeps on the row
            // under the pointer.
            if (!IsDragging || IsEditing)
            {
                return;
            }

            if (ssDataGrid.Items.Count == 0)
            {
                return;
            }

            #region 拖拽屏闪

            //获取移动后数据行
            var destinationItem = ssDataGrid.SelectedItem as CCERStock;
            if (destinationItem != null && DraggedItem != destinationItem)
            {
                var removedIdx = ViewModel.StockDataSource.IndexOf(DraggedItem);
                var targetIdx = ViewModel.StockDataSource.IndexOf(destinationItem);

                // Together these three steps swap the two rows. Dragging B onto D in [A,B,C,D]
                // gives [A,C,D,B] after Move, [A,C,B] after Remove, and [A,D,C,B] after Insert.
                ViewModel.StockDataSource.Move(removedIdx, targetIdx);
                ViewModel.StockDataSource.Remove(destinationItem);
                ViewModel.StockDataSource.Insert(removedIdx, destinationItem);

                ViewModel.SortDataGridSource();

                // The unsorted list is rebuilt from the new order. If optionalName names an
                // optional-stock group, that group is rebuilt too and written out through
                // XMLOperate.
                ViewModel.ResetStockSourceBefSort(ViewModel.StockSourceBefSort, ViewModel.StockDataSource);
                if (Database.OptionStockList.ContainsKey(optionalName))
                {
                    ViewModel.ResetStockSourceBefSort(Database.OptionStockList[optionalName], ViewModel.StockDataSource);
                    XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);

                }
            }
            // After a drop with no selection, the first row is selected.
            if (ssDataGrid.SelectedIndex < 0)
            {
                ssDataGrid.SelectedIndex = 0;
            }

            ResetDragDrop();

            #endregion
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gd_datagrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            #region 拖拽屏闪

            // The popup text is set only when the popup opens, so it keeps the dragged product's
            // name for the whole drag.
            if (!popup1.IsOpen)
            {
                if (DraggedItem != null)
                {
                    this.ViewModel.PopupText = DraggedItem.ProdName;
                }
                popup1.IsOpen = true;
            }

            var desiredSize = new Size(popup1.ActualWidth, popup1.ActualHeight);
            popup1.PlacementRectangle = new Rect(e.GetPosition(this), desiredSize);

            var pos = e.GetPosition(ssDataGrid);
            var row = UICommerHelp.TryFindFromPoint<DataGridRow>(ssDataGrid, pos);
            if (row is DataGridRow)
            {
                // Each row passed over becomes selected. While the grid events are registered,
                // that selection also changes the quote through ssDataGrid_SelectionChanged.
                this.ssDataGrid.SelectedItem = row.Item;
            }

            #endregion
        }

        /// <summary>
        /// 重置拖拽
        /// </summary>
        private void ResetDragDrop()
        {
            // DraggedItem is left as it is; the next mouse-down replaces it.
            IsDragging = false;
            popup1.IsOpen = false;
        }

        /// <summary>
        /// 大小变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketDatagridBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fits whole rows of at least 22 px below the header and stretches their height to
            // fill the space. For example, 260 px with a 30 px header gives 230 / 22 → 10 rows of
            // 23 px. The row count feeds the scroll numbering, and less than 22 px of space
            // changes nothing.
            double contentHeight = ssDataGrid.ActualHeight;
            double contentWidth = ssDataGrid.ActualWidth;
            double y = contentHeight - ssDataGrid.ColumnHeaderHeight;
            int rowCount = Convert.ToInt32(Math.Floor(y / 22));
            if (rowCount > 0)
            {
                ssDataGrid.RowHeight = y / rowCount;
                curRowCount = rowCount;
            }
        }

        #endregion

        /// <summary>
        /// 移动行
        /// </summary>
        /// <param name="rate">移动行数</param>
        /// <param name="key">上下键</param>
        /// <returns></returns>
        public double? MoveColumn(double rate, System.Windows.Input.Key key)
        {
            // Hands the grid and its scroll viewer to the base class implementation.
            return base.MoveColumn(rate, key, ssDataGrid, DataGridScrollView);
        }

        #endregion


    }
}
