/*
 * Shows products in a DataGrid whose columns are built from a configurable column list, next to a
 * ListBox whose buttons open a modal trade window at the row's best bid or ask. The two scroll
 * viewers copy each other's offset so the rows stay aligned. Callers set up columns in this order:
 * SetAllColumns, then InitialDatagrid, then GetDisplayColumns, because each step reads what the
 * previous one stored. While the grid scrolls, only the rows in view keep a quote subscription. An
 * isScrollChanged flag, shared by the scroll handler, a 2-second load timer and a periodic sort
 * timer, holds back server-side re-sorting until scrolling settles. In a custom group, rows can be
 * deleted or reordered by drag and drop, and the group is saved to XML.
 */
using CBGEX.Controls.Dialog.View;
using CBGEX.Controls.UIHelp;
using COM.Layout;
using COM.Model;
using COM.T2;
using COM.XmlOperate;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.ViewModel;
using HSUCF.WPF.Controls;
using Hundsun.Framework.H5Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Database = DB.Database;
using Timer = System.Timers.Timer;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// DelistCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class DelistCtrl : MarketDatagridBase
    {

         /// <summary>
         /// Periodic timer created in DataGridLoaded; on each tick it asks the view model to
         /// re-sort the visible rows while a header sort is active and the market is in a trading
         /// section. RegeditDataGridEvent and UnRegeditDatagridEvent enable and disable it.
         /// </summary>
         Timer SortTimer = null;
    
        /// <summary>
        /// Set by InitialContextMenu from the items tagged "MyOption" and "DeleteOption";
        /// Open_datagridMenu toggles them, so the menu must be initialised before it opens.
        /// </summary>
        MenuItem addOptionalMenu;
        MenuItem deleteOptionalMenu;

        /// <summary>
        /// Trading sections of the selected product's market, looked up on the first sort-timer
        /// tick that has a selection and then kept for later ticks.
        /// </summary>
        public List<TradeSection> TradeSectList = null;

        /// <summary>
        /// One-shot 2-second timer restarted on each scroll; when it fires, isScrollChanged is
        /// cleared so the sort timer may run again.
        /// </summary>
        Timer loadTimer = null;
        /// <summary>
        /// Number of whole rows that fit in the grid, set by MarketDatagridBase_SizeChanged; it
        /// bounds the rows subscribed after a scroll and stays 0 until a size change fits at least
        /// one row.
        /// </summary>
        private int curRowCount;

        /// <summary>
        /// Last column sorted through its header, kept so Cancel_Sorting can clear its sort arrow.
        /// </summary>
        private DataGridColumn sortColumn = null;

        /// <summary>
        /// Row grabbed at mouse-down and moved on release in gd_datagrid_MouseLeftButtonUp; its
        /// name is shown in the drag popup.
        /// </summary>
        public CCERStock DraggedItem;

        /// <summary>
        /// 数据源UI中模型
        /// </summary>
        public DelistCtrlViewModel ViewModel { get { return DataContext as DelistCtrlViewModel; } set { DataContext = value; } }
        /// <summary>
        /// 自选组名称
        /// </summary>
        public string optionalName { get; set; }
        /// <summary>
        /// datagrid的滚动条
        /// </summary>
        public ScrollViewer DataGridScrollView { get; set; }
        /// <summary>
        /// listbox的滚动条
        /// </summary>
        private ScrollViewer listboxScrollView { get; set; }
        /// <summary>
        /// 所有可显示的列
        /// </summary>
        private Dictionary<string, DataGridColumn> DataGridAllColumns { get; set; }
        /// <summary>
        /// 买卖标识
        /// </summary>
        public string BuySellFlag { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DelistCtrl()
        {
            InitializeComponent();
            // Setting ViewModel assigns DataContext, so the XAML bindings resolve against this
            // view model from the start.
            ViewModel = new DelistCtrlViewModel();
        }
        /// <summary>
        /// 初始化datagrid列
        /// </summary>
        public void InitialDatagrid()
        {
            // Rebuilds the column objects from ViewModel.AllColumns, so SetAllColumns must have
            // run first; GetDisplayColumns and SetCollapsedByList later look up columns in this
            // dictionary by key.
            DataGridAllColumns = InitDisplayColumns(ViewModel.AllColumns);
            if (ssDataGrid.Columns.Count > 0)
            {
                // Existing columns are removed before the new set is added, so calling this again
                // replaces the columns rather than adding a second set.
                ssDataGrid.Columns.Clear();
            }

            foreach (var item in DataGridAllColumns.Values)
            {
                ssDataGrid.Columns.Add(item);
            }
        }
        /// <summary>
        /// 设置datagrid中的所有列
        /// </summary>
        /// <param name="allColumns"></param>
        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            // Only stores the list; InitialDatagrid and GetDisplayColumns read it later.
            ViewModel.AllColumns = allColumns;
        }
        /// <summary>
        /// 获取选中项
        /// </summary>
        /// <returns></returns>
        public Stock GetDatagridSelectItem()
        {
            return ssDataGrid.SelectedItem as Stock;
        }
        /// <summary>
        /// 删除自选产品
        /// </summary>
        public void DeleteOptionalStock()
        {
            // Nothing happens when no row is selected or the selected item is not a Stock.
            var stock = ssDataGrid.SelectedItem as Stock;
            if (stock != null)
            {
                var boardId = "";
                // The group is looked up by its display name in the board list, which gives the id
                // and code the server call needs.
                var board = Database.Database.OptionBoardList.Values.Where(q => q.BoardName.Equals(optionalName)).FirstOrDefault();

                // Local lists change only after the server call returns true; on false the grid
                // and the stored groups stay as they were.
                if (T2Operate.RemoveStockUserCustomBoard(GlobalData.UserId, board.BoardId, board.BoardCode, stock.ProdCode, ref boardId))
                {
                    if (Database.Database.OptionStockList.ContainsKey(optionalName))
                    {
                        // Matches by ProdCode only, so the first product with that code in the
                        // group is the one removed.
                        var value = Database.Database.OptionStockList[optionalName].Where(q => q.ProdCode == stock.ProdCode).FirstOrDefault();
                        Database.Database.OptionStockList[optionalName].Remove(value);
                        ViewModel.RemoveOptionalStock(value);
                        // After removal the first remaining row is selected so a product stays
                        // chosen; with no rows left, the global quote stock is cleared instead.
                        if (ViewModel.StockDataSource.Count > 0)
                        {
                            ssDataGrid.SelectedIndex = 0;
                        }
                        else
                        {
                            Database.Database.QuoteStock = null;
                        }
                        // Writes the whole group dictionary back to XML so the stored file
                        // reflects the removal.
                        XMLOperate.Instance.SaveOptionalStock(Database.Database.OptionStockList);
                    }
                    // The board's own product list is kept in step as well, again matching on
                    // ProdCode.
                    var boardValue = board.StockList.Where(q => q.ProdCode == stock.ProdCode).FirstOrDefault();
                    board.StockList.Remove(boardValue);
                }
            }
        }

        /// <summary>
        /// 设置选中项
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(Stock stock)
        {
            // A row matches only when both ProdCode and HqTypeCode agree; with no match, the
            // current selection is left unchanged.
            var val = ViewModel.StockDataSource.Where(q => q.ProdCode == stock.ProdCode && q.HqTypeCode == stock.HqTypeCode).FirstOrDefault();
            if (val != null)
            {
                ViewModel.DataGridSelectItem = val;
            }
        }

        /// <summary>
        /// 获取需要显示的列
        /// </summary>
        public void GetDisplayColumns(string selectItemFlag)
        {
            // dic holds the keys of the columns the view model marks as shown.
            var dic = ViewModel.GetQuotationCols(ViewModel.AllColumns);
            //设置可显示的列
            foreach (var item in DataGridAllColumns)
            {
                // Every column is first set visible or collapsed, so the flag filter below always
                // starts from a full reset rather than from earlier hides.
                if (dic.ContainsKey(item.Key))
                {
                    item.Value.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Value.Visibility = Visibility.Collapsed;
                }
            }
            //过滤列
            SetColumnsVisibleBySelectItemFlag(selectItemFlag);

            // Saved orders are applied after visibility is set. Order -1, which
            // ssDataGrid_ColumnReordered stores for collapsed columns, and any value past the last
            // column are skipped, leaving those columns where they are. Example: with 8 columns,
            // Order 3 moves the matching column to display index 3, while Order 8 is ignored.
            foreach (ConfigCol item in ViewModel.AllColumns)
            {
                if (item.Order >= 0 && item.Order < ssDataGrid.Columns.Count)
                {
                    // Columns are matched by header text against ConfigCol.Header.
                    ssDataGrid.Columns.Where(q => q.Header.ToString() == item.Header).FirstOrDefault().DisplayIndex = item.Order;
                }
            }
        }
        /// <summary>
        /// 保存datagrid列宽度
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            foreach (var item in ssDataGrid.Columns)
            {
                // Only visible columns have their width copied back, so collapsed ones keep their
                // stored width.
                if (item.Visibility == Visibility.Visible)
                {
                    // Width.Value is the numeric part of the DataGridLength; it is written to the
                    // ConfigCol that has the same header text.
                    ViewModel.AllColumns.FirstOrDefault(q => q.Header == item.Header.ToString()).Width = item.Width.Value;
                }
            }
        }
        /// <summary>
        /// 根据tag显示对应的列
        /// </summary>
        /// <param name="flag"></param>
        public void SetColumnsVisibleBySelectItemFlag(string flag)
        {
            // Any flag other than these two hides nothing, leaving the visibility that
            // GetDisplayColumns set.
            if (flag == "BuyDelist")//申售
            {
                SetCollapsedByList(SdkConnection.Instance.DlistBuyNoVty);
            }
            else if (flag == "SellDelist")//申购
            {
                SetCollapsedByList(SdkConnection.Instance.DlistSellNoVty);
            }
        }

        /// <summary>
        /// Only collapses columns and never shows them; keys with no matching column are skipped,
        /// and columns already collapsed are left alone.
        /// </summary>
        private void SetCollapsedByList(List<string> columnKeys)
        {
            foreach (var col in columnKeys)
            {
                if (DataGridAllColumns.ContainsKey(col))
                {
                    if (DataGridAllColumns[col].Visibility == Visibility.Visible)
                    {
                        DataGridAllColumns[col].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// 全局行情切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuoteStockChangeEvent(object sender, EventArgs e)
        {
            // Runs when the global quote stock changes and moves this grid's selection to the same
            // product if it is in the list.
            SetDatagridSelectItem(Database.Database.QuoteStock);
        }

        /// <summary>
        /// 注册datagrid相关事件
        /// </summary>
        public void RegeditDataGridEvent()
        {
            // Each handler is removed before it is added, so repeated calls keep exactly one
            // subscription per event.
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            ssDataGrid.MouseDoubleClick += ssDataGrid_MouseDoubleClick;
            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
            ssDataGrid.SelectionChanged += ssDataGrid_SelectionChanged;
            ssDataGrid.Sorting -= ssDataGrid_Sorting;
            ssDataGrid.Sorting += ssDataGrid_Sorting;
            ssDataGrid.ColumnReordered -= ssDataGrid_ColumnReordered;
            ssDataGrid.ColumnReordered += ssDataGrid_ColumnReordered;
            // The sort timer exists only after DataGridLoaded has run; before that, this step is
            // skipped.
            if (SortTimer != null)
            {
                SortTimer.Enabled = true;
            }
            // The handler stays on the shared Database event until UnRegeditDatagridEvent removes
            // it.
            Database.Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
            Database.Database.OnQuoteStockChangeEvent += QuoteStockChangeEvent;
        }
        /// <summary>
        /// 注销datagrid相关事件
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            // Mirrors RegeditDataGridEvent; disabling the sort timer stops its re-sorts until
            // RegeditDataGridEvent enables it again.
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
            ssDataGrid.Sorting -= ssDataGrid_Sorting;
            ssDataGrid.ColumnReordered -= ssDataGrid_ColumnReordered;

            if (SortTimer != null)
            {
                SortTimer.Enabled = false;
            }
            Database.Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
        }
        /// <summary>
        /// 初始化右键菜单
        /// </summary>
        /// <param name="menuList"></param>
        /// <param name="clickEvent"></param>
        public void InitialContextMenu(Dictionary<string, string> menuList, RoutedEventHandler clickEvent)
        {
            // Each entry becomes a menu item with the value as Header and the key as Tag; all
            // items share one click handler, which can tell them apart by Tag.
            foreach (var menuItem in menuList)
            {
                MenuItem item = new MenuItem();
                item.Header = menuItem.Value;
                item.Tag = menuItem.Key;
                item.Click += clickEvent;
                datagridMenu.Items.Add(item);
                // The add and delete items are kept so Open_datagridMenu can show only one of them
                // at a time.
                if (item.Tag.ToString() == "MyOption")
                {
                    addOptionalMenu = item;
                }
                else if (item.Tag.ToString() == "DeleteOption")
                {
                    deleteOptionalMenu = item;
                }
            }
        }
        /// <summary>
        /// 取消列排序方式
        /// </summary>
        public void Cancel_Sorting()
        {
            // Does nothing until a header click has sorted a column.
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
                ViewModel.CancelSort();
            }
        }
        #region ==========【数据处理方法】==========

        /// <summary>
        /// 设置listbox的index
        /// </summary>
        /// <param name="index"></param>
        public void SetDataGridIndex(int index)
        {
            // Indexes at or past the row count are ignored; any smaller index is applied as given,
            // so -1 clears the selection.
            if (ssDataGrid.Items.Count > index)
            {
                ssDataGrid.SelectedIndex = index;
            }
        }

        /// <summary>
        /// 切换左导航全局行情商品
        /// </summary>
        public void ChangeQuoteStock()
        {
            // Passes this grid and the view model's StockSourceBefSort list to the base overload.
            ChangeQuoteStock(ssDataGrid, ViewModel.StockSourceBefSort);
        }

        /// <summary>
        /// 获取行数
        /// </summary>
        /// <param name="count"></param>
        /// <param name="firstrow"></param>
        private void GetRowData(ref int count, ref int firstrow)
        {
            // Fills count and firstrow through the base overload, using this grid and its scroll
            // viewer; the results feed SetDataGridSort and SetDisplayStocksAndSub.
            GetRowData(ref count, ref firstrow, ssDataGrid, DataGridScrollView);
        }

        /// <summary>
        /// 清空内存中的数据 
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            // Unsubscribes first, while DisplayStocks still holds the rows, and then empties the
            // list; a null list means nothing is shown, and nothing is done.
            if (ViewModel.DisplayStocks != null)
            {
                ViewModel.UnSubScribeDisplayStocks(null);
                ViewModel.DisplayStocks.Clear();
            }
        }

        /// <summary>
        /// 设置datagrid显示可见区域及订阅可见区域
        /// </summary>
        public void SetDisplayStocksAndSub()
        {
            int count = 0;
            int first = 0;
            int totalCount = ViewModel.StockDataSource.Count;
            // count and first come back as the number of visible rows and the index of the first
            // one.
            GetRowData(ref count, ref first);
            //设置显示startRowHandle到endRowHandle的数据
            for (int i = first; i < first + count; i++)
            {
                // Rows past the end of the data are skipped; for example, first 95, count 10 and
                // 100 products add rows 95 to 99 only.
                if (i < totalCount)
                {
                    ViewModel.DisplayStocks.Add(ViewModel.StockDataSource[i]);
                }
            }
            // Subscription happens once, after all visible rows are in DisplayStocks.
            ViewModel.SubScribeDisplayStocks();
        }

        /// <summary>
        /// 行情热键操作
        /// </summary>
        /// <param name="value">热键</param>
        /// <param name="srcHandleID">触发对象</param>
        public void DataGridHotKeyOperate(MarketKey value, string srcHandleID)
        {
            // i is -1 when nothing is selected, which blocks both Up and Down.
            int i = ssDataGrid.SelectedIndex;
            //上一行
            if (value.curKey == Key.Up)
            {
                // Up moves only from row 1 or later, and Down below moves only up to the
                // second-to-last row, so the selection never leaves the list; ScrollIntoView keeps
                // the new row on screen.
                if (i > 0 && (i <= (ssDataGrid.Items.Count - 1)))
                {
                    ssDataGrid.SelectedIndex = i - 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            //下一行
            else if (value.curKey == Key.Down)
            {
                if ((i >= 0) && (i < (ssDataGrid.Items.Count - 1)))
                {
                    ssDataGrid.SelectedIndex = i + 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            //上一页
            else if (value.curKey == Key.PageUp)
            {
                // count is the number of rows that fit below the header, e.g. (242 - 22) / 22 =
                // 10; the code treats VerticalOffset as a row index, so one page is count offsets.
                int count = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);
                if (DataGridScrollView != null)
                {
                    // Example: offset 25 with count 10 gives vSet 15, which scrolls to and selects
                    // row 15; from offset 5 the result -5 is clamped to the top and row 0 is
                    // selected.
                    double vSet = DataGridScrollView.VerticalOffset - count;
                    if (vSet < 0)
                    {
                        DataGridScrollView.ScrollToVerticalOffset(0);
                        ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        DataGridScrollView.ScrollToVerticalOffset(vSet);
                        ssDataGrid.SelectedIndex = Convert.ToInt32(Math.Ceiling(vSet));
                    }
                }
            }
            //下一页
            else if (value.curKey == Key.PageDown)
            {
                int count = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);
                if (DataGridScrollView != null)
                {
                    // Moving down, the offset goes to the scroll viewer unclamped, while the
                    // selected index is capped at the last row; e.g. offset 95, count 10 and 100
                    // rows select row 99.
                    double vSet = DataGridScrollView.VerticalOffset + count;
                    DataGridScrollView.ScrollToVerticalOffset(vSet);
                    ssDataGrid.SelectedIndex = Math.Min(Convert.ToInt32(Math.Ceiling(vSet)), ssDataGrid.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Each grid column's matching ConfigCol, found by header, gets the column's current
        /// DisplayIndex when visible or -1 when collapsed; GetDisplayColumns later reapplies these
        /// orders and skips -1. A Hidden column changes nothing.
        /// </summary>
        private void ssDataGrid_ColumnReordered<TEventArgs>(object sender, TEventArgs e)
        {
            // 获取所有列，并将显示的列设置相关的值
            foreach (DataGridColumn item in ssDataGrid.Columns)
            {
                ViewModel.AllColumns.ForEach(q =>
                {
                    if (q.Header == item.Header.ToString() && item.Visibility == Visibility.Visible)
                    {
                        q.Order = item.DisplayIndex;
                    }
                    else if (q.Header == item.Header.ToString() && item.Visibility == Visibility.Collapsed)
                    {
                        q.Order = -1;
                    }
                });
            }
        }

        /// <summary>
        /// 打开右键菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_datagridMenu(object sender, RoutedEventArgs e)
        {
            // An empty name means no custom group, so only the add item shows; any other value,
            // null included, shows only the delete item.
            if (optionalName == string.Empty)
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
        /// datagrid双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element; a double click on a column header
            // ends the walk at the header, while reaching the rows presenter means a row was hit.
            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject obj = e.OriginalSource as DependencyObject;
                while (obj != null && (obj is DataGridColumnHeader) == false)
                {
                    obj = VisualTreeHelper.GetParent(obj);
                    if (obj is DataGridRowsPresenter)
                    {
                        // Marks the right panel and plugin 1003 as current in the layout, then
                        // returns at once.
                        LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.RIGHT);
                        LayoutOperation.CurLayout.CurPluginId = 1003;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// datagrid加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            // The AppSetting must be exactly "1" to show the button column at 30 px; any other
            // value, or a missing key, gives the column zero width.
            if (ConfigurationManager.AppSettings["DelistBtVisible"] == "1")
            {
                Delist_def.Width = new GridLength(30);
            }
            else
            {
                Delist_def.Width = new GridLength(0);
            }
            // The grid's scroll viewer is found by its template name and the list box's as the
            // first ScrollViewer inside it; either may be null, and the subscriptions below are
            // made only for those found.
            DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(ssDataGrid, "DG_ScrollViewer");
            listboxScrollView = UICommerHelp.GetChildObjects<ScrollViewer>(lb_dekist, typeof(ScrollViewer)).FirstOrDefault();

            if (DataGridScrollView != null)
            {
                // The two ScrollChanged handlers copy each other's vertical offset, which keeps
                // the ListBox buttons level with their grid rows.
                DataGridScrollView.ScrollChanged -= Datagrid_ScrollChanged;
                DataGridScrollView.ScrollChanged += Datagrid_ScrollChanged;
            }
            if (listboxScrollView != null)
            {
                listboxScrollView.ScrollChanged -= listboxScrollView_ScrollChanged;
                listboxScrollView.ScrollChanged += listboxScrollView_ScrollChanged;
            }

            // Menu visibility is set each time the context menu loads, using whatever optionalName
            // holds at that moment.
            datagridMenu.Loaded -= Open_datagridMenu;
            datagridMenu.Loaded += Open_datagridMenu;

            // Loaded can run again; the timers of an earlier run are disposed so they stop firing.
            if (SortTimer != null)
            {
                SortTimer.Dispose();
            }
            SortTimer = new Timer();
            SortTimer.Enabled = true;
            // SortSpan is in seconds; for example, 5 gives a 5000 ms interval. The timer is
            // enabled before its interval and handler are set.
            SortTimer.Interval = CBGEXConfig.SortSpan * 1000;
            SortTimer.Elapsed -= SortTimer_Elapsed;
            SortTimer.Elapsed += SortTimer_Elapsed;
            if (loadTimer != null)
            {
                loadTimer.Dispose();
            }
            loadTimer = new Timer();
            // The load timer starts disabled; only a scroll starts it.
            loadTimer.Enabled = false;
            loadTimer.Interval = 2000;
            loadTimer.Elapsed -= loadTimer_Elapsed;
            loadTimer.Elapsed += loadTimer_Elapsed;
            if (DataGridScrollView != null)
            {
                // A second ScrollChanged handler on the same viewer manages quote subscriptions,
                // so both handlers run on every scroll.
                DataGridScrollView.ScrollChanged -= dataGridScrollViewScrollChanged;
                DataGridScrollView.ScrollChanged += dataGridScrollViewScrollChanged;
            }
        }

        private void dataGridScrollViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Setting isScrollChanged stops SortTimer_Elapsed from re-sorting until loadTimer
            // clears it; stopping the timer here and restarting it below makes the 2 seconds count
            // from the last scroll event.
            ViewModel.isScrollChanged = true;
            loadTimer.Stop();
            //当datagrid滑动停止后2秒后区分订阅和退订，防止频繁订阅行情
            int firstRow = Convert.ToInt32(Math.Floor(DataGridScrollView.VerticalOffset));
            if (firstRow >= 0)
            {
                List<Stock> visibleStocks = new List<Stock>();
                // Visits curRowCount rows from firstRow and stops at the end of the data; each
                // row's Order becomes its 1-based position, so rows 12 to 21 get numbers 13 to 22.
                for (int i = firstRow; i < firstRow + curRowCount; i++)
                {
                    //设置序号
                    if (i >= ViewModel.StockDataSource.Count)
                    {
                        break;
                    }
                    var stock = ViewModel.StockDataSource[i];
                    stock.Order = i + 1;
                    visibleStocks.Add(stock);
                    // Only rows not already shown are subscribed, so a small scroll subscribes
                    // just the rows that came into view.
                    if (!ViewModel.DisplayStocks.Contains(stock))
                    {
                        ViewModel.SubScribeStock(stock);
                        ViewModel.DisplayStocks.Add(stock);
                    }
                }
                // Iterates over a copy because items are removed from DisplayStocks inside the
                // loop; every shown row no longer in view is unsubscribed and dropped.
                var displayStocksCopy = new List<CCERStock>(ViewModel.DisplayStocks);
                foreach (var item in displayStocksCopy)
                {
                    if (!visibleStocks.Contains(item))
                    {
                        ViewModel.UnSubScribeStock(item);
                        ViewModel.DisplayStocks.Remove(item);
                    }
                }
            }
            // Restarted whether or not firstRow was valid, so the flag is always cleared 2 seconds
            // after the last scroll.
            loadTimer.Start();
        }

        //子线程委托更新对象，必须使用此方式刷新之前进行判断ViewModel是否为空，防止退订数据后数据仍然刷新，导致异常
        private void SortTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread, one tick at a time, and blocks the
            // timer thread until it finishes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Runs only when a header sort is active, no scroll is settling, and no sort is
                // already in progress.
                if (ViewModel.CurSortDirection != null && !ViewModel.isScrollChanged && !ViewModel.isSortingNow)
                {
                    if (TradeSectList == null)
                    {
                        if (ViewModel.DataGridSelectItem == null)
                        {
                            return;
                        }
                        // The market code is the part of HqTypeCode before the first dot, e.g.
                        // "AB.CD" gives "AB"; the first market whose FinanceMic matches supplies
                        // the trading sections of its first quote type group.
                        var mic = ViewModel.DataGridSelectItem.HqTypeCode.Split('.').First();
                        var marketno = H5CommonData.MicMarketNoDic[mic];
                        foreach (var item in SnapShotCaches.Instance.AllmarketList)
                        {
                            if (item.FinanceMic == mic)
                            {
                                TradeSectList = item.HQTypeGroup[0].TradeSectionGroup;
                                break;
                            }
                        }
                    }
                    // Current local time in minutes after midnight, e.g. 9:30 gives 570; it is
                    // compared with each section's OpenMin and CloseMin, both ends inclusive.
                    int nowtime = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
                    bool isTrading = false;
                    foreach (var item in TradeSectList)
                    {
                        if (item.OpenMin <= nowtime && nowtime <= item.CloseMin)
                        {
                            isTrading = true;
                            break;
                        }
                    }
                    if (isTrading)
                    {
                        int count = 0;
                        int first = 0;
                        GetRowData(ref count, ref first);
                        // The stored binding path is mapped to the server field name; 0 requests
                        // ascending and 1 descending, matching ssDataGrid_Sorting.
                        string name = SdkConnection.Instance.fieldNameDic[ViewModel.SortFieldName];
                        if (ViewModel.CurSortDirection == ListSortDirection.Ascending)
                        {
                            ViewModel.SetDataGridSort(name, 0, count, first);
                        }
                        else if (ViewModel.CurSortDirection == ListSortDirection.Descending)
                        {
                            ViewModel.SetDataGridSort(name, 1, count, first);
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// 行情datagrid同步listbox滚动条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Datagrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (listboxScrollView != null)
            {
                // Copies the grid's offset to the list box, whose own handler then copies the same
                // offset back to the grid.
                listboxScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }
        /// <summary>
        /// listbox同步datagrid滚动条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listboxScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataGridScrollView != null)
            {
                DataGridScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }
        /// <summary>
        /// datagrid表头列排序方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Handled stops the DataGrid's built-in in-memory sort; the ordering is requested from
            // the view model instead.
            e.Handled = true;
            string bindingPath = e.Column.SortMemberPath;
            string name = string.Empty;
            int sortDir = 0;
            // Columns whose SortMemberPath has no server field name cannot be sorted, and clicking
            // them changes nothing.
            if (SdkConnection.Instance.fieldNameDic.ContainsKey(bindingPath))
            {
                name = SdkConnection.Instance.fieldNameDic[bindingPath];
                // Each click toggles the column: ascending becomes descending, and no direction or
                // descending becomes ascending.
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                    sortColumn = e.Column;
                    sortDir = 1;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                    sortColumn = e.Column;
                    sortDir = 0;
                }

                int count = 0;
                int first = 0;
                GetRowData(ref count, ref first);
                ViewModel.SortFieldName = bindingPath;
                // PropertyInfo is read from the first row's runtime type, so it is set only when
                // there is at least one row.
                if (ViewModel.StockDataSource.Count > 0)
                {
                    var type = ViewModel.StockDataSource[0].GetType();
                    ViewModel.PropertyInfo = type.GetProperty(bindingPath);
                }
                // The direction is stored so SortTimer_Elapsed can repeat the same sort on later
                // ticks.
                ViewModel.CurSortDirection = e.Column.SortDirection;
                ViewModel.SetDataGridSort(name, sortDir, count, first);
            }
        }
        /// <summary>
        /// datagrid行选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // When the selection is cleared (index -1), the global quote stock is left unchanged.
            if (ssDataGrid.SelectedIndex >= 0)
            {
                ChangeQuoteStock();
            }
        }

        /// <summary>
        /// 控制循环调用行情订阅退订接口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The flag is reset on the UI thread, where the scroll handler and the sort timer also
            // read it; the timer stops itself, so it fires once per pause.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ViewModel.isScrollChanged = false;
            }), null);
            loadTimer.Stop();
        }
        /// <summary>
        /// 买卖listboxitem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listboxitem_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's product; if the tag is not a Stock, nothing is
            // done.
            Stock stock = (sender as HsButton).Tag as Stock;
            decimal price = 0;
            if (stock != null)
            {
                // Flag "2" uses the best bid price; any other value uses the best ask price.
                if (BuySellFlag == "2")
                {
                    price = stock.BuyOnePic;
                }
                else
                {
                    price = stock.SellOnePic;
                }
                // A zero price shows a message unless LoadingHelper.IsLock is set, in which case
                // the click is silently ignored.
                if (price == 0)
                {
                    if (LoadingHelper.IsLock)
                    {
                        return;
                    }
                    HsMessageBox.Show(Application.Current.MainWindow, "该商品暂无价格，无法获取挂牌信息!");
                    return;
                }
                if (!LoadingHelper.IsLock)
                {
                    // The trade window opens only when no loading lock is held, and ShowDialog
                    // blocks until it closes.
                    Window winHangTrade = new WinHangTrade(stock, BuySellFlag);
                    winHangTrade.Owner = Application.Current.MainWindow;
                    winHangTrade.ShowDialog();
                }
            }
        }

        #endregion ==========【数据处理方法】==========

        #region==============【拖拽事件】==============

        /// <summary>
        /// 注册拖拽事件
        /// </summary>
        public void RegeditOptional()
        {
            // Drag reordering is turned on only through this method; each handler is removed
            // before it is added, so repeated calls do not stack.
            ssDataGrid.AllowDrop = true;
            ssDataGrid.PreviewMouseLeftButtonDown -= ssDataGrid_PreviewMouseLeftButtonDown;
            ssDataGrid.PreviewMouseLeftButtonDown += ssDataGrid_PreviewMouseLeftButtonDown;
            ssDataGrid.BeginningEdit -= ssDataGrid_BeginningEdit;
            ssDataGrid.BeginningEdit += ssDataGrid_BeginningEdit;
            ssDataGrid.CellEditEnding -= ssDataGrid_CellEditEnding;
            ssDataGrid.CellEditEnding += ssDataGrid_CellEditEnding;
            // Release and move are watched on gd_datagrid, while the press is taken from
            // ssDataGrid.
            gd_datagrid.PreviewMouseLeftButtonUp -= gd_datagrid_MouseLeftButtonUp;
            gd_datagrid.PreviewMouseLeftButtonUp += gd_datagrid_MouseLeftButtonUp;
            gd_datagrid.MouseMove -= gd_datagrid_MouseMove;
            gd_datagrid.MouseMove += gd_datagrid_MouseMove;
        }

        /// <summary>
        /// 注销拖拽事件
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

        /// <summary>
        /// 数据源列表鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No drag starts while a cell is being edited or on a row in edit mode, and a press
            // outside any row starts nothing.
            if (IsEditing)
            {
                return;
            }
            DataGridRow item = UICommerHelp.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(ssDataGrid));
            if (item == null || item.IsEditing)
            {
                return;
            }
            // DraggedItem is null when the row's item is not a CCERStock, though IsDragging is
            // still set.
            IsDragging = true;
            DraggedItem = item.Item as CCERStock;
        }

        private DataGridRow GetDataGridRowItem(int index)
        {
            // Returns null until the generator has created the row containers; ContainerFromIndex
            // also gives null for rows without a container, such as virtualized rows out of view.
            if (ssDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return ssDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// 是否正在编辑
        /// </summary>
        public bool IsEditing{ get; set; }

        /// <summary>
        /// 是否正在拖拽
        /// </summary>
        public bool IsDragging{ get; set; }

        /// <summary>
        /// 正在编辑，取消拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting an edit cancels any drag in progress and hides the popup.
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

        /// <summary>
        /// 拖拽释放事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gd_datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release does nothing unless a drag is in progress and no cell is being edited.
            if (!IsDragging || IsEditing)
            {
                return;
            }
            //拖放logo默认消失
            if (ssDataGrid.Items.Count == 0)
            {
                return;
            }
            // The drop target is the row selected during the drag, since gd_datagrid_MouseMove
            // selects the row under the pointer.
            CCERStock desItem = ssDataGrid.SelectedItem as CCERStock;
            if (desItem != null)
            {
                if (DraggedItem != desItem)
                {
                    // The dragged row is moved to the target's index; the target is then taken out
                    // and inserted at the dragged row's old index. Example: with A,B,C,D and A
                    // dropped on C, Move gives B,C,A,D, removing C gives B,A,D, and inserting C at
                    // 0 gives C,B,A,D.
                    int index = ViewModel.StockDataSource.IndexOf(DraggedItem);
                    ViewModel.StockDataSource.Move(index, ViewModel.StockDataSource.IndexOf(desItem));
                    ViewModel.StockDataSource.Remove(desItem);
                    ViewModel.StockDataSource.Insert(index, desItem);

                    // After the view model sorts, the new order is copied into StockSourceBefSort
                    // and, for a custom group, into that group's stored list, which is then saved
                    // to XML.
                    ViewModel.SortDataGridSource();
                    ViewModel.ResetStockSourceBefSort(ViewModel.StockSourceBefSort,
                                             ViewModel.StockDataSource);
                    if (Database.Database.OptionStockList.ContainsKey(optionalName))
                    {
                        ViewModel.ResetStockSourceBefSort(Database.Database.OptionStockList[optionalName],
                                             ViewModel.StockDataSource);
                        XMLOperate.Instance.SaveOptionalStock(Database.Database.OptionStockList);
                    }
                }
            }

            // Re-selects the first row if the reorder left nothing selected.
            if (ssDataGrid.SelectedIndex < 0)
            {
                ssDataGrid.SelectedIndex = 0;
            }
            ResetDragDrop();
        }

        /// <summary>
        /// 拖拽中鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gd_datagrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs only during a drag while the left button is still held.
            if (!IsDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // The popup opens once per drag and shows the dragged product's name.
            if (!popup1.IsOpen)
            {
                if (DraggedItem != null)
                {
                    ViewModel.PopupText = DraggedItem.ProdName;
                }
                popup1.IsOpen = true;
            }
            Size popupSize = new Size(popup1.ActualWidth, popup1.ActualHeight);
            // The popup is placed at the pointer position relative to this control, so it follows
            // the mouse.
            popup1.PlacementRectangle = new Rect(e.GetPosition(this), popupSize);

            Point visualUnderPos = e.GetPosition(ssDataGrid);
            DataGridRow item = UICommerHelp.TryFindFromPoint<DataGridRow>(ssDataGrid, visualUnderPos);
            if (item != null)
            {
                // Selecting the row under the pointer marks the drop target for the release
                // handler; it also raises SelectionChanged while that handler is registered.
                ssDataGrid.SelectedItem = item.Item;
            }
        }

        /// <summary>
        /// 拖拽标志还原
        /// </summary>
        private void ResetDragDrop()
        {
            IsDragging = false;
            popup1.IsOpen = false;
        }

        #endregion

        /// <summary>
        /// 根据datagrid高度计算行高及可见行数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketDatagridBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dataGridHeight = this.ssDataGrid.ActualHeight;//表格总高度
            double width = this.ssDataGrid.ActualWidth;//表格总宽度
            double rowsHeight = dataGridHeight - this.ssDataGrid.ColumnHeaderHeight;
            // 22 px is the minimum row height, and the rows are then stretched to fill the space
            // exactly. Example: 230 px below the header gives 10 rows of 23 px; under 22 px,
            // RowHeight and curRowCount are left unchanged.
            int rowCount = Convert.ToInt32(Math.Floor(rowsHeight / 22.0));
            if (rowCount > 0)
            {
                this.ssDataGrid.RowHeight = rowsHeight / rowCount;
                curRowCount = rowCount;
            }
        }

        public double? MoveColumn(double rate,Key key)
        {
            // Passes this grid and its scroll viewer to the base overload and returns its result.
            return  MoveColumn(rate, key, ssDataGrid, DataGridScrollView);
        }
    }
}
