/*
 * Code-behind for a WPF market quote grid. It builds the grid's columns from the view model's
 * column configuration and subscribes quotes only for the rows in view, updating those
 * subscriptions as the grid scrolls. While a column sort is active and the market is in a trading
 * session, a timer asks the view model to re-sort. It also handles hot keys, a context menu for
 * adding and removing optional stocks, and drag-to-reorder of rows in an optional list. The usual
 * order is: SetAllColumns, then InitialDatagrid and GetDisplayColumns, then RegeditDataGridEvent.
 * DataGridLoaded must run before scrolling or sort ticks, because it finds the scroll viewer and
 * creates both timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Hundsun.Framework.H5Common;
using COM.Model;
using H5SDK.Connection;
using System.ComponentModel;
using CBGEX.Controls.UIHelp;
using System.Reflection;
using H5SDK.QuotaModule.Cfg;
using System.Windows.Media;
using HSUCF.WPF.Core;
using COM.XmlOperate;
using COM.Layout;
using DB.Database;
using System.Configuration;
using System.Windows.Threading;
using HSUCF.WPF.Controls;
using H5SDK.QuotaModule.Control.ViewModel;
using H5SDK.QuotaModule.Base;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// MarketDatagrid.xaml 的交互逻辑
    /// </summary>
    public partial class MarketDatagrid : MarketDatagridBase
    {
        /// <summary>
        /// The view model is the control's DataContext, so the getter returns null if the
        /// DataContext is set to any other type.
        /// </summary>
        public MarketDGViewModel ViewModel
        {
            get { return this.DataContext as MarketDGViewModel; }
            set { this.DataContext = value; }
        }
        /// <summary>
        /// Key of the optional-stock group in Database.OptionStockList. DeleteOptionalStock and the
        /// drag-drop save both act on this group.
        /// </summary>
        public string optionalName{get;set;}
        #region 字段

        /// <summary>
        /// Fires every CBGEXConfig.SortSpan seconds and re-requests the current sort.
        /// RegeditDataGridEvent enables it and UnRegeditDatagridEvent disables it.
        /// </summary>
        System.Timers.Timer SortTimer;
        /// <summary>
        /// Trading sessions of the selected stock's market. SortTimer_Elapsed looks them up once
        /// and then reuses them for later ticks.
        /// </summary>
        public List<TradeSection> TradeSectList;
        System.Windows.Controls.MenuItem addOptionalMenu;
        System.Windows.Controls.MenuItem deleteOptionalMenu;
        /// <summary>
        /// Two-second one-shot timer that clears ViewModel.isScrollChanged once scrolling has
        /// stopped.
        /// </summary>
        System.Timers.Timer loadTimer;
        /// <summary>
        /// Number of whole rows that fit in the visible area. marketDatagrid_SizeChanged sets it,
        /// and the scroll handler uses it to choose which rows to subscribe.
        /// </summary>
        int curRowCount;

        /// <summary>
        /// 判断是否为请求行情的表头
        /// </summary>
        public string QuotaTypeName;

        /// <summary>
        /// 保存当前排序的列信息
        /// </summary>
        DataGridColumn sortColumn;
        /// <summary>
        /// Columns built from the configuration, keyed the same way as the dictionary returned by
        /// ViewModel.GetQuotationCols, which lets GetDisplayColumns match them.
        /// </summary>
        public Dictionary<string, DataGridColumn> DataGridAllColumns { get; set; }

        /// <summary>
        /// Found by name inside the grid template in DataGridLoaded. It stays null until then, and
        /// the paging keys do nothing while it is null.
        /// </summary>
        public ScrollViewer DataGridScrollView { get; set; }

        /// <summary>
        /// Row item captured on mouse-down for a drag; gd_datagrid_MouseLeftButtonUp moves it on
        /// release.
        /// </summary>
        public CCERStock DraggedItem;
        #endregion

        #region 初始化
        public MarketDatagrid()
        {
            InitializeComponent();
            ViewModel = new MarketDGViewModel();
        }

        public void InitialDatagrid()
        {
            // ViewModel.AllColumns must already be set through SetAllColumns. The columns are
            // rebuilt from scratch each time, so calling this again replaces every column instead
            // of appending.
            DataGridAllColumns = InitDisplayColumns(ViewModel.AllColumns);
            //1、清空已存在的列
            if (ssDataGrid.Columns.Count > 0)
            {
                ssDataGrid.Columns.Clear();
            }

            //1、初始化表头（列）
            foreach (var item in DataGridAllColumns.Values)
            {
                ssDataGrid.Columns.Add(item);
            }
        }
        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            ViewModel.AllColumns = allColumns;
        }

        /// <summary>
        /// 取得选中的Item
        /// </summary>
        /// <returns></returns>
        public CCERStock GetDatagridSelectItem()
        {
            return this.ssDataGrid.SelectedItem as CCERStock;
        }

        /// <summary>
        /// 设置DataGrid为指定的股票列
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(CCERStock stock)
        {
            // Matches on both ProdCode and HqTypeCode, so the argument can be any instance with
            // the same codes. Nothing changes if the grid does not hold the stock.
            CCERStock reStock = ViewModel.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode && q.HqTypeCode == stock.HqTypeCode);
            if (reStock != null)
            {
                ViewModel.DataGridSelectItem = reStock;
            }
        }

        /// <summary>
        /// 隐藏列
        /// </summary>
        public void GetDisplayColumns()
        {
            // Maps each column key to the header text to show. A column is visible only when its
            // key appears in this map, and its header is replaced with the mapped text.
            Dictionary<string, string> HeaderList = ViewModel.GetQuotationCols(ViewModel.AllColumns);

            //遍历表格下所有的列
            foreach (KeyValuePair<string, DataGridColumn> keyValue in DataGridAllColumns)
            {
                //如果显示区域内存在，表格中对应的列可见
                if (HeaderList.ContainsKey(keyValue.Key))
                {
                    keyValue.Value.Visibility = System.Windows.Visibility.Visible;
                    //修改表头
                    keyValue.Value.Header = HeaderList[keyValue.Key];
                }
                else
                {
                    keyValue.Value.Visibility = Visibility.Collapsed;
                }
            }

            //调整表头的顺序
            foreach (ConfigCol item in ViewModel.AllColumns)
            {
                //调整列的顺序，和配置文件保持一致
                if (item.Order >= 0 && item.Order < ssDataGrid.Columns.Count)
                {
                    //根据header去匹配，因为序号可能出错
                    DataGridColumn curgridColumn = ssDataGrid.Columns.FirstOrDefault(q => q.Header.ToString() == item.Header);
                    curgridColumn.DisplayIndex = item.Order;
                }
            }
        }

        /// <summary>
        /// 注册DataGrid相关事件
        /// </summary>
        public void RegeditDataGridEvent()
        {
            // Each handler is removed before it is added, so calling this method several times
            // leaves exactly one subscription per event.
            ssDataGrid.MouseDoubleClick -= new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            ssDataGrid.MouseDoubleClick += new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            ssDataGrid.SelectionChanged -= new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            ssDataGrid.SelectionChanged += new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            this.ssDataGrid.Sorting -= new DataGridSortingEventHandler(ssDataGrid_Sorting);
            this.ssDataGrid.Sorting += new DataGridSortingEventHandler(ssDataGrid_Sorting);
            ssDataGrid.ColumnReordered -= ssDataGrid_ColumnReordered;
            ssDataGrid.ColumnReordered += ssDataGrid_ColumnReordered;
            if (SortTimer != null)
            {
                SortTimer.Enabled = true;
            }
            // Publishes this grid's quote type as the current one and applies the style for that
            // type under the current theme.
            SetStrCurQuoteName(QuotaTypeName);
            GlobalAction.ChangeDataGridSryle(QuotaTypeName, GlobalData.CurrentThemeStr);
        }

        public void SetStrCurQuoteName(string quotename)
        {
            GlobalData.StrCurQuoteName = quotename;
        }

        /// <summary>
        /// 反注册GataGrid相关事件
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            ssDataGrid.MouseDoubleClick -= new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            ssDataGrid.SelectionChanged -= new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            ssDataGrid.Sorting -= new DataGridSortingEventHandler(ssDataGrid_Sorting);
            ssDataGrid.ColumnReordered -= ssDataGrid_ColumnReordered;
            if (SortTimer != null)
            {
                SortTimer.Enabled = false;
            }
        }

        /// <summary>
        /// 初始化上下文菜单
        /// </summary>
        /// <param name="menuList"></param>
        /// <param name="clickEvent"></param>
        public void InitialContextMenu(Dictionary<string, string> menuList, System.Windows.RoutedEventHandler clickEvent)
        {
            // Each menu entry becomes an item whose Tag is the dictionary key and whose header is
            // the value. Every item shares the one click handler, which can use the Tag to tell
            // the items apart.
            foreach (KeyValuePair<string, string> keyvalue in menuList)
            {
                System.Windows.Controls.MenuItem m_menuItem = new System.Windows.Controls.MenuItem();
                m_menuItem.Header = keyvalue.Value;
                m_menuItem.Tag = keyvalue.Key;
                m_menuItem.Click += clickEvent;
                datagridMenu.Items.Add(m_menuItem);
                //为加入自选和删除自选赋值
                if (m_menuItem.Tag.ToString() == "MyOption")
                {
                    addOptionalMenu = m_menuItem;
                }
                else if (m_menuItem.Tag.ToString() == "DeleteOption")
                {
                    deleteOptionalMenu = m_menuItem;
                }
            }
        }
        #endregion

        #region 股票列表重新排序相关方法

        /// <summary>
        /// 撤销排序
        /// </summary>
        public void Cancel_Sorting()
        {
            // sortColumn is set only when a header click went through ssDataGrid_Sorting. Without
            // it there is nothing to undo.
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
                // The visible rows are unsubscribed before the view model restores the unsorted
                // order, then the rows now in view are subscribed. This keeps the subscriptions
                // matched to what is shown.
                ClearDisplayStockAndUnsub();
                ViewModel.CancelSort();
                SetDisplayStocksAndSub();
            }
        }

        /// <summary>
        /// 设置DataGrid控件选中的行
        /// </summary>
        /// <param name="index"></param>
        public void SetDataGridIndex(int index)
        {
            // Indexes past the end are ignored; the selection stays as it was.
            if (this.ssDataGrid.Items.Count > index)
            {
                this.ssDataGrid.SelectedIndex = index;
            }
        }

        

        #endregion

        #region 行情传送
        
     
        /// <summary>
        /// 切换证券
        /// </summary>
        public void ChangeQuoteStock()
        {
            // Hands the current selection to the base class together with the list in its pre-sort
            // order.
            ChangeQuoteStock(ssDataGrid, ViewModel.StockSourceBefSort);
        }

        private void GetRowData(ref int count, ref int firstrow)
        {
            // Fills count with the number of visible rows and firstrow with the index of the top
            // visible row, both measured from this grid and its scroll viewer.
            GetRowData(ref count, ref firstrow, ssDataGrid, DataGridScrollView);
        }
        #endregion

        #region 单个的订阅和取消订阅
        /// <summary>
        /// 取消显示区域的股票并且取消订阅
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            if (ViewModel.DisplayStocks != null)
            {
                // Unsubscribes the current display set and then empties it, so the next
                // SetDisplayStocksAndSub starts from an empty list.
                ViewModel.UnSubScribeDisplayStocks(null);

                ViewModel.DisplayStocks.Clear();
            }
        }

        /// <summary>
        /// 获取显示区域的projiCode，并进行订阅
        /// </summary>
        public void SetDisplayStocksAndSub()
        {
            int curCount = 0;
            int curfirstrow = 0;
            int totalCount = ViewModel.StockDataSource.Count;
            GetRowData(ref curCount, ref curfirstrow);
            // Takes the rows currently in view and stops at the end of the data. For example, with
            // firstrow 95, count 10 and 100 stocks, indexes 95 to 99 are added.
            for (int i = curfirstrow; i < curfirstrow + curCount; i++)
            {
                if (i < totalCount)
                {
                    ViewModel.DisplayStocks.Add(ViewModel.StockDataSource[i]);
                }
            }
            //显示区域的股票已进行订阅
            ViewModel.SubScribeDisplayStocks();
        }

        #endregion

        #region 保存DataGrid列宽

        /// <summary>
        /// 保存可视区域的列宽
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            // Only visible columns are written back. Each one is matched to its config entry by
            // header text, and Width.Value is the numeric part of the column's DataGridLength.
            foreach (DataGridColumn item in ssDataGrid.Columns)
            {
                if (item.Visibility == System.Windows.Visibility.Visible)
                {
                    ConfigCol curConfigCol = ViewModel.AllColumns.FirstOrDefault(q => q.Header == item.Header.ToString());
                    curConfigCol.Width = item.Width.Value;
                }
            }
        }
        #endregion

        #region 上下文菜单操作
        /// <summary>
        /// 删除自选股
        /// </summary>
        public void DeleteOptionalStock()
        {
            CCERStock selectStock=ssDataGrid.SelectedItem as CCERStock;
            if (selectStock != null)
            {
                // The stock is looked up in the group by ProdCode only. The group list, the grid
                // source and the saved XML are all updated.
                if (Database.OptionStockList.ContainsKey(optionalName))
                {
                    CCERStock deleteStock = Database.OptionStockList[optionalName].FirstOrDefault(q => q.ProdCode == selectStock.ProdCode);
                    Database.OptionStockList[optionalName].Remove(deleteStock);
                    ViewModel.RemoveOptionalStock(deleteStock);
                    // After a removal the first row is selected, which also sends that stock
                    // through the selection handler. If the list is now empty, the shared current
                    // quote stock is cleared.
                    if (ViewModel.StockDataSource.Count > 0)
                    {
                        ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        Database.QuoteStock = null;
                    }
                    XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                }
            }
        }
        #endregion

        #region 快捷键操作
        /// <summary>
        /// 快捷键操作
        /// </summary>
        /// <param name="value"></param>
        public void DataGridHotKeyOperate(MarketKey value, string srcHandleID)
        {
            // With no selection, SelectedIndex is -1. Both the Up and Down branches reject -1, and
            // neither branch wraps around at the ends.
            int selectIndex = ssDataGrid.SelectedIndex;
            if (value.curKey == Key.Up)
            {
                if (selectIndex > 0 && selectIndex <= ssDataGrid.Items.Count - 1)
                {
                    ssDataGrid.SelectedIndex = selectIndex - 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.Down)
            {
                if (selectIndex >= 0 && selectIndex < ssDataGrid.Items.Count - 1)
                {
                    ssDataGrid.SelectedIndex = selectIndex + 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.PageUp)
            {
                // Number of rows that fit in one page. For example, an ActualHeight of 250, a
                // header of 30 and a RowHeight of 22 give 220 / 22 = 10 rows.
                int rowSum = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);
                //向前翻页
                if (DataGridScrollView != null)
                {
                    // The code treats VerticalOffset as a row count. For example, offset 25 with
                    // 10 rows per page goes to 15 and selects row 15, while offset 3 goes below
                    // zero and clamps to the top row.
                    var curverticalOffset = DataGridScrollView.VerticalOffset - rowSum;
                    if (curverticalOffset < 0)
                    {
                        DataGridScrollView.ScrollToVerticalOffset(0);
                        ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        DataGridScrollView.ScrollToVerticalOffset(curverticalOffset);
                        ssDataGrid.SelectedIndex = Convert.ToInt32(Math.Ceiling(curverticalOffset));
                    }
                }
            }
            else if (value.curKey == Key.PageDown)
            {
                //向后翻区域
                int rowSum = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);
                if (DataGridScrollView != null)
                {
                    // For example, offset 90 with 10 rows per page and 100 items scrolls to 100
                    // and selects Math.Min(100, 99) = 99.
                    double curverticalOffset = DataGridScrollView.VerticalOffset + rowSum;
                    DataGridScrollView.ScrollToVerticalOffset(curverticalOffset);
                    // Paging down moves by one page of rows and selects the row at the new offset,
                    // rounded up, or the last row near the end.
                    ssDataGrid.SelectedIndex = Math.Min(Convert.ToInt32(Math.Ceiling(curverticalOffset)), ssDataGrid.Items.Count - 1);
                }
            }
        }
        #endregion

        #region 事件

        /// <summary>
        /// Writes each visible column's DisplayIndex into the matching config entry's Order, and
        /// writes -1 for collapsed columns. Matching is by header text. The saved Order is what
        /// GetDisplayColumns uses later to restore the layout.
        /// </summary>
        private void ssDataGrid_ColumnReordered<TEventArgs>(object sender, TEventArgs e)
        {
            foreach (DataGridColumn dataGridColumn in ssDataGrid.Columns)
            {
                ViewModel.AllColumns.ForEach(new Action<ConfigCol>(q =>
                    {
                        if (q.Header == dataGridColumn.Header.ToString() && dataGridColumn.Visibility == System.Windows.Visibility.Visible)
                        {
                            q.Order = dataGridColumn.DisplayIndex;
                        }
                        else if (q.Header == dataGridColumn.Header.ToString() && dataGridColumn.Visibility == System.Windows.Visibility.Collapsed)
                        {
                            q.Order = -1;
                        }

                    }));
            }
        }

        /// <summary>
        /// 打开菜单前，设置是否有自选股和是否允许交易
        /// 因为股票会滚动（选中行索引会变），所以不予保存
        /// </summary>
        private void Open_datagridMenu(object sender, RoutedEventArgs e)
        {
            // Placeholder items, so the visibility settings below still run when the menu has no
            // QuickBuy or QuickSell entry.
            System.Windows.Controls.MenuItem QuickBuy = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem QuickSell = new System.Windows.Controls.MenuItem();

            foreach (System.Windows.Controls.MenuItem item in datagridMenu.Items)
            {
                if (item.Tag.ToString() == "QuickBuy")
                {
                    QuickBuy = item;
                }
                if (item.Tag.ToString() == "QuickSell")
                {
                    QuickSell = item;
                }
            }
            // The quick buy and quick sell entries are shown only when GlobalData.IsListingTrade
            // is on.
            if (GlobalData.IsListingTrade)
            {
                QuickBuy.Visibility = Visibility.Visible;
                QuickSell.Visibility = Visibility.Visible;
            }
            else
            {
                QuickBuy.Visibility = Visibility.Collapsed;
                QuickSell.Visibility = Visibility.Collapsed;
            }
            //添加自选股、删除自选股菜单项显示
            if (!IsSelectedStockInOptional())
            {
                addOptionalMenu.Visibility = Visibility.Visible;
                deleteOptionalMenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                addOptionalMenu.Visibility = Visibility.Collapsed;
                deleteOptionalMenu.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 判断自选股里是否已经存在该股票
        /// </summary>
        /// <returns></returns>
        public bool IsSelectedStockInOptional()
        {
            var curstock = GetDatagridSelectItem();
            // Checks the default optional group named by the StrOptional app setting, not the
            // optionalName group. Matching is by ProdCode only, and the method returns false when
            // nothing is selected or the group is missing.
            var strOptionalDefaultGroupNam = System.Configuration.ConfigurationManager.AppSettings["StrOptional"];
            if (Database.OptionStockList.ContainsKey(strOptionalDefaultGroupNam))
            {
                foreach (var item in Database.OptionStockList[strOptionalDefaultGroupNam])
                {
                    if (curstock != null && item.ProdCode == curstock.ProdCode)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// DataGrid双击发送事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Walks up the visual tree from the clicked element. Reaching a column header ends
                // the walk without action, so double-clicking a header does nothing. Reaching the
                // rows presenter means a data row was clicked, which switches the layout to the
                // small panel and the stock-related plugin.
                DependencyObject rowClickDepedencyObj = e.OriginalSource as DependencyObject;
                while (rowClickDepedencyObj != null && !(rowClickDepedencyObj is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    rowClickDepedencyObj = VisualTreeHelper.GetParent(rowClickDepedencyObj);
                    if (rowClickDepedencyObj is DataGridRowsPresenter)
                    {
                        //设置小窗口切换到小图
                        LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.SMALL_PANEL);
                        //切换到个股相关
                        LayoutOperation.CurLayout.CurPluginId = 1003;
                        return;
                    }
                }
            }
        }

        private void DataGridLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can run more than once. The scroll viewer is looked up again each time, and
            // every handler is detached before it is attached, so handlers are not stacked.
            DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(this.ssDataGrid, "DG_ScrollViewer");
            // Loaded can run again; the timers of an earlier run are disposed so they stop firing.
            if (SortTimer != null)
            {
                SortTimer.Dispose();
            }
            SortTimer = new System.Timers.Timer();
            SortTimer.Enabled = true;
            // CBGEXConfig.SortSpan is in seconds; for example, 5 gives a 5000 ms interval.
            SortTimer.Interval = CBGEXConfig.SortSpan * 1000;
            SortTimer.Elapsed -= new System.Timers.ElapsedEventHandler(SortTimer_Elapsed);
            SortTimer.Elapsed += new System.Timers.ElapsedEventHandler(SortTimer_Elapsed);
            if (loadTimer != null)
            {
                loadTimer.Dispose();
            }
            loadTimer = new System.Timers.Timer();
            // Created stopped. The scroll handler starts it, which makes it a debounce for the end
            // of scrolling.
            loadTimer.Enabled = false;
            loadTimer.Interval = 2000;
            loadTimer.Elapsed -= new System.Timers.ElapsedEventHandler(loadTimer_Elapsed);
            loadTimer.Elapsed += new System.Timers.ElapsedEventHandler(loadTimer_Elapsed);

            // The menu's item visibility is recalculated each time the menu loads, through
            // Open_datagridMenu.
            datagridMenu.Loaded -= new System.Windows.RoutedEventHandler(this.Open_datagridMenu);
            datagridMenu.Loaded += new System.Windows.RoutedEventHandler(this.Open_datagridMenu);

            DataGridScrollView.ScrollChanged -= new ScrollChangedEventHandler(dataGridScrollViewScrollChanged);
            DataGridScrollView.ScrollChanged += new ScrollChangedEventHandler(dataGridScrollViewScrollChanged);
        }

        /// <summary>
        /// 滚动滚动条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridScrollViewScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            // While this flag is set, SortTimer_Elapsed skips its re-sort. Each scroll stops and
            // restarts loadTimer, so the flag clears two seconds after the last scroll event.
            ViewModel.isScrollChanged = true;
            loadTimer.Stop();
            //最上方股票索引
            int firstrow = Convert.ToInt32(Math.Floor(DataGridScrollView.VerticalOffset));
            if (firstrow >= 0)
            {
                List<CCERStock> curStockList = new List<CCERStock>();
                //获得显示区域应该显示的List<CCERStock>
                for (int i = firstrow; i < firstrow + curRowCount; i++)
                {
                    if (i >= ViewModel.StockDataSource.Count)
                    {
                        break;
                    }
                    CCERStock stock = ViewModel.StockDataSource[i];
                    // Order is the row's 1-based position in the current list.
                    stock.Order = i + 1;
                    curStockList.Add(stock);
                    // Only rows newly in view are subscribed. Rows already in DisplayStocks keep
                    // their existing subscription.
                    if (!ViewModel.DisplayStocks.Contains(stock))
                    {
                        ViewModel.SubScribeStock(stock);
                        ViewModel.DisplayStocks.Add(stock);
                    }

                }
                //遍历隐藏行，在显示区域内进行订阅，不在显示区域取消订阅
                foreach (CCERStock stock in new List<CCERStock>(ViewModel.DisplayStocks))
                {
                    if (!curStockList.Contains(stock))
                    {
                        ViewModel.UnSubScribeStock(stock);
                        ViewModel.DisplayStocks.Remove(stock);
                    }
                }

            }
            loadTimer.Start();
        }

        private void SortTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a worker thread, so the body is marshalled
            // onto the control's dispatcher before it reads the grid or the view model.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A re-sort is requested only while a sort direction is set, the grid is not
                // scrolling and no sort is already running.
                if (ViewModel.CurSortDirection != null && !ViewModel.isScrollChanged && !ViewModel.isSortingNow)
                {
                    if (TradeSectList == null)
                    {
                        if (ViewModel.DataGridSelectItem == null)
                        {
                            return;
                        }
                        // The market identifier is the part of HqTypeCode before the first dot.
                        // The first HQTypeGroup of the matching market supplies the trading
                        // sessions.
                        string mic = ViewModel.DataGridSelectItem.HqTypeCode.Split('.').First();
                        int marketNo = H5CommonData.MicMarketNoDic[mic];
                        foreach (var item in SnapShotCaches.Instance.AllmarketList)
                        {
                            if (item.FinanceMic == mic)
                            {
                                TradeSectList = item.HQTypeGroup[0].TradeSectionGroup;
                                break;
                            }
                        }
                    }
                    if (TradeSectList == null)
                    {
                        return;
                    }

                    // Current time in minutes since midnight. For example, 09:30 gives 570, which
                    // falls inside a session that has OpenMin 570 and CloseMin 690.
                    int nowCode = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
                    bool isTradeTime = false;
                    foreach (TradeSection Sect in TradeSectList)
                    {
                        if (Sect.OpenMin <= nowCode && nowCode <= Sect.CloseMin)
                        {
                            isTradeTime = true;
                            break;
                        }
                    }

                    if (isTradeTime)
                    {
                        int firstrow = 0;
                        int count = 0;

                        GetRowData(ref count, ref firstrow);


                        string sortName = SdkConnection.Instance.fieldNameDic[ViewModel.SortFieldName];

                        // The direction code matches ssDataGrid_Sorting: 0 for ascending and 1 for
                        // descending. The visible window is passed along with it.
                        if (ViewModel.CurSortDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            ViewModel.SetDataGridSort(sortName, 0, count, firstrow);
                        }
                        else if (ViewModel.CurSortDirection == System.ComponentModel.ListSortDirection.Descending)
                        {
                            ViewModel.SetDataGridSort(sortName, 1, count, firstrow);
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// DataGrid排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            // Setting Handled stops the grid's built-in sort. Columns whose SortMemberPath has no
            // entry in fieldNameDic therefore do not sort at all.
            e.Handled = true;//手动排序
            string bindingPath = e.Column.SortMemberPath;
            string name = string.Empty;
            int sortDir = 0;
            if (SdkConnection.Instance.fieldNameDic.ContainsKey(bindingPath))
            {
                name = SdkConnection.Instance.fieldNameDic[bindingPath];
                // Clicking toggles the direction. A column that is currently ascending becomes
                // descending; one that is unsorted or descending becomes ascending, so the first
                // click sorts ascending.
                if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                {
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                    sortColumn = e.Column;
                    sortDir = 1;
                }
                else
                {
                    e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    sortColumn = e.Column;
                    sortDir = 0;
                }
                //根据可视区域当前的行数排序
                int firstRow = 0;
                int count = 0;
                GetRowData(ref count, ref firstRow);
                ViewModel.SetDataGridSort(name, sortDir, count, firstRow);
                // The field name and direction are saved so that SortTimer_Elapsed can repeat this
                // sort later.
                ViewModel.SortFieldName = e.Column.SortMemberPath;
                if (ViewModel.StockDataSource.Count > 0)
                {
                    // The sort property is read from the runtime type of the first item, so it is
                    // set only when the list has at least one item.
                    Type t = ViewModel.StockDataSource[0].GetType();
                    ViewModel.PropertyInfo = t.GetProperty(e.Column.SortMemberPath);
                }
                ViewModel.CurSortDirection = e.Column.SortDirection;
            }
        }

        /// <summary>
        /// 鼠标在DataGrid上选中一个行情快捷键发送一个行情信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // Selecting any row sends that stock out as the current quote. A cleared selection,
            // where SelectedIndex is -1, sends nothing.
            if (ssDataGrid.SelectedIndex >= 0)
            {
                ChangeQuoteStock();
            }
        }

        private void loadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the timer's worker thread, so the flag is reset on the UI dispatcher.
            // Stopping the timer makes it fire once per scroll pause.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ViewModel.isScrollChanged = false;
            }));
            loadTimer.Stop();
        }
        #endregion

        #region 拖拽操作

        /// <summary>
        /// 注册拖拽事件
        /// </summary>
        public void RegeditOptional()
        {
            // Enables drag-to-reorder. As with event registration, each handler is removed before
            // it is added, so repeated calls do not stack handlers.
            ssDataGrid.AllowDrop = true;
            ssDataGrid.PreviewMouseLeftButtonDown -= ssDataGrid_PreviewMouseLeftButtonDown;
            ssDataGrid.PreviewMouseLeftButtonDown += ssDataGrid_PreviewMouseLeftButtonDown;
            ssDataGrid.BeginningEdit -= ssDataGrid_BeginningEdit;
            ssDataGrid.BeginningEdit += ssDataGrid_BeginningEdit;
            ssDataGrid.CellEditEnding -= ssDataGrid_CellEditEnding;
            ssDataGrid.CellEditEnding += ssDataGrid_CellEditEnding;
            gd_datagrid.PreviewMouseLeftButtonUp -= gd_datagrid_MouseLeftButtonUp;
            gd_datagrid.PreviewMouseLeftButtonUp += gd_datagrid_MouseLeftButtonUp;
            gd_datagrid.MouseMove -= gd_datagrid_MouseMove;
            gd_datagrid.MouseMove += gd_datagrid_MouseMove;
        }

        /// <summary>
        /// 反注册拖拽事件
        /// </summary>
        public void UnRegeditOptional()
        {
            ssDataGrid.AllowDrop = false;
            ssDataGrid.PreviewMouseLeftButtonDown -= ssDataGrid_PreviewMouseLeftButtonDown;
            ssDataGrid.BeginningEdit -= ssDataGrid_BeginningEdit;
            ssDataGrid.CellEditEnding -= ssDataGrid_CellEditEnding;
            gd_datagrid.PreviewMouseLeftButtonUp -= gd_datagrid_MouseLeftButtonUp;
            gd_datagrid.MouseMove -= gd_datagrid_MouseMove;
        }

        private void ssDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press during cell editing never starts a drag.
            if (IsEditing)
            {
                return;
            }
            // The drag source is the row under the pointer. A press outside any row, or on a row
            // being edited, does not start a drag.
            System.Windows.Controls.DataGridRow hitRow = UICommerHelp.TryFindFromPoint<System.Windows.Controls.DataGridRow>(sender as UIElement, e.GetPosition(ssDataGrid));
            if (hitRow == null || hitRow.IsEditing)
            {
                return;
            }
            IsDragging = true;
            DraggedItem = hitRow.Item as CCERStock;
        }

        /// <summary>
        /// 获取单行（datagrid row）
        /// </summary>
        /// <param name="index">datagrid的索引</param>
        /// <returns></returns>
        private System.Windows.Controls.DataGridRow GetDataGridRowItem(int index)
        {
            // Returns null until the item containers have been generated, and returns null for an
            // index that has no container.
            if (ssDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return ssDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.DataGridRow;
        }


        /// <summary>
        /// 是否为编辑状态
        /// </summary>
        public bool IsEditing
        {
            get;
            set;
        }

        /// <summary>
        /// 是否为拖拽操作
        /// </summary>
        public bool IsDragging
        {
            get;
            set;
        }

        private void ssDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting an edit cancels any drag that is in progress and closes the drag popup.
            IsEditing = true;
            if (IsDragging)
            {
                ResetDragDrop();
            }
        }

        private void ssDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }

        private void gd_datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a drag that is still active and not interrupted by editing reorders rows.
                // The reset at the end runs on every release that passes these checks.
                if (!IsDragging || IsEditing)
                {
                    return;
                }
                if (ssDataGrid.Items.Count == 0)
                {
                    return;
                }

                // The drop target is the row gd_datagrid_MouseMove selected under the pointer.
                // Releasing on the dragged row itself changes nothing.
                CCERStock selectStock = ssDataGrid.SelectedItem as CCERStock;
                if (selectStock != null && DraggedItem != selectStock)
                {
                    int oldIndex = ViewModel.StockDataSource.IndexOf(DraggedItem);
                    int newIndex = ViewModel.StockDataSource.IndexOf(selectStock);
                    // For example, with [A,B,C,D], dragging B onto C gives [A,C,B,D], while
                    // dragging A onto C gives [C,B,A,D].
                    ViewModel.StockDataSource.Move(oldIndex, newIndex);
                    ViewModel.StockDataSource.Remove(selectStock);
                    ViewModel.StockDataSource.Insert(oldIndex, selectStock);
                    ViewModel.SortDataGridSource();
                    // The new order is written into the pre-sort list and into the named optional
                    // group, and the group is saved to XML.
                    ViewModel.ResetStockSourceBefSort(ViewModel.StockSourceBefSort, ViewModel.StockDataSource);
                    if (Database.OptionStockList.ContainsKey(optionalName))
                    {
                        ViewModel.ResetStockSourceBefSort(Database.OptionStockList[optionalName], ViewModel.StockDataSource);
                        XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                    }
                }

                if (ssDataGrid.SelectedIndex < 0)
                {
                    ssDataGrid.SelectedIndex = 0;
                }
                ResetDragDrop();
            }
            catch (Exception exp)
            {
                UcfContext.LogError(exp.ToString(), null);
            }
        }

        private void gd_datagrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // The popup opens once per drag, showing the dragged stock's name, and then follows
            // the pointer.
            if (!popup1.IsOpen)
            {
                if (DraggedItem != null)
                {
                    ViewModel.PopupText = DraggedItem.ProdName;
                }
                popup1.IsOpen = true;
            }
            Size size = new Size(popup1.ActualWidth, popup1.ActualHeight);
            popup1.PlacementRectangle = new Rect(e.GetPosition(this), size);
            System.Windows.Point curPoint = e.GetPosition(ssDataGrid);
            //根据鼠标位置选中对应的item
            System.Windows.Controls.DataGridRow selectItem = UICommerHelp.TryFindFromPoint<System.Windows.Controls.DataGridRow>(ssDataGrid, curPoint);
            // Selects the row under the pointer, and this selection becomes the drop target on
            // release.
            if (selectItem != null)
            {
                ssDataGrid.SelectedItem = selectItem.Item;
            }
        }

        /// <summary>
        /// Ends the drag and hides the popup. It is called after a drop and when editing begins.
        /// </summary>
        private void ResetDragDrop()
        {
            IsDragging = false;
            popup1.IsOpen = false;
        }
        #endregion

        #region 调整datagrid大小
        /// <summary>
        /// datagrid大小改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void marketDatagrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //表头外加可以显示的object高度
            double actualHeight = ssDataGrid.ActualHeight;
            //容器的宽度
            double actualWith = ssDataGrid.ActualWidth;
            //显示股票的的可视区域的高度
            double displayHeight = actualHeight - ssDataGrid.ColumnHeaderHeight;
            //可视区域可以显示的行数
            int curRowCount = Convert.ToInt32(Math.Floor(displayHeight / 22));
            // When fewer than one row fits, both the row height and curRowCount keep their
            // previous values.
            if (curRowCount > 0)
            {
                ssDataGrid.RowHeight = displayHeight / curRowCount;
                this.curRowCount = curRowCount;
            }

        }
        #endregion 

        #region 键盘快捷键向左右滚动查看右边滚动条
        public double? MoveColumn(double rate, Key key)
        {
           // Passes this grid and its scroll viewer to the base class for the horizontal scroll
           // triggered by the key.
           return MoveColumn(rate,key,ssDataGrid,DataGridScrollView);
        }
        #endregion

    }
}
