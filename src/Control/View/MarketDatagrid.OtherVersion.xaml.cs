/*
 * Code-behind for a quote list grid whose view model is its DataContext and holds the stock
 * source, the visible-row list and the sort state. Columns come from the view model's config list:
 * SetAllColumns, then InitialDatagrid to build them, then GetDisplayColumns to show, title and
 * order them, while ColumnReordered writes the order back. Scrolling subscribes quotes only for
 * rows in view, and a periodic timer re-requests the current sort during the selected market's
 * trading sections. Dragging rows reorders the stock source and saves the optional stock list to
 * XML. DataGridLoaded must run first, since it creates both timers and finds the scroll viewer
 * that the scroll and paging code use.
 */
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using EIRT.Controls.UIHelp;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.ViewModel;
using Hundsun.Framework.H5Common;
using HSUCF.WPF.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using COM.Layout;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// 行情报价列表交互逻辑
    /// </summary>
    public partial class MarketDatagrid : MarketDatagridBase
    {
        /// <summary>
        /// 实例化行情报价列表
        /// </summary>
        public MarketDatagrid()
        {
            // The XAML elements are built first, so the view model below becomes the DataContext
            // of an already built tree.
            InitializeComponent();
            this.ViewModel = new MarketDGViewModel();
        }

        public MarketDGViewModel ViewModel
        {
            // This is only a cast of DataContext, so if DataContext is replaced by another type it
            // yields null, and every member below that dereferences ViewModel then throws
            // NullReferenceException.
            get { return this.DataContext as MarketDGViewModel; }
            set
            {
                this.DataContext = value;
            }
        }

        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            // Must be called before InitialDatagrid and GetDisplayColumns, because both read
            // AllColumns.
            this.ViewModel.AllColumns = allColumns;
        }

        /// <summary>
        /// 自选股名称
        /// </summary>
        public string optionalName { get; set; }

        /// <summary>
        /// 本地报价自选手存储控件
        /// </summary>
        public Dictionary<string, DataGridColumn> DataGridAllColumns { get; set; }

        /// <summary>
        /// 行情报价ScroView
        /// </summary>
        public ScrollViewer DataGridScrollView { get; set; }

        /// <summary>
        /// 缓存报价类型
        /// </summary>
        public List<Hundsun.Framework.H5Common.TradeSection> TradeSectList;

        /// <summary>
        /// Periodic re-sort timer. DataGridLoaded creates it and starts it. RegeditDataGridEvent
        /// and UnRegeditDatagridEvent switch it on and off, and while it is null they leave it
        /// untouched.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// 当前行情类型名称
        /// </summary>
        public string QuotaTypeName;
        /// <summary>
        /// 自选股菜单
        /// </summary>
        private MenuItem myShipOmenu, othershipOmenu;
        /// <summary>
        /// 滚动定时器
        /// </summary>
        Timer scrollTimer;
        /// <summary>
        /// 可视行数
        /// </summary>
        int iNowCount;
        /// <summary>
        /// Set by marketDataGrid_Sorting to the last column that was given a direction.
        /// Cancel_Sorting acts only while it is non-null.
        /// </summary>
        private DataGridColumn sortColumn = null;

        /// <summary>
        /// 初始化Grid页面
        /// </summary>
        public void InitialDatagrid()
        {
            // The inherited InitDisplayColumns builds the keyed column set. GetDisplayColumns
            // later matches those same keys against GetQuotationCols, and the dictionary's value
            // order becomes the column add order.
            DataGridAllColumns = InitDisplayColumns(this.ViewModel.AllColumns);
            //通过判断列中是否有数据清空原来的列重新加载列
            if (ssDataGrid.Columns.Count > 0)
            {
                // The old columns are removed so that calling InitialDatagrid again replaces the
                // column set rather than appending to it.
                ssDataGrid.Columns.Clear();
            }
            foreach (DataGridColumn col in DataGridAllColumns.Values)
            {
                ssDataGrid.Columns.Add(col);
            }
        }

        /// <summary>
        /// 获取当前选中的行情报价栏
        /// </summary>
        /// <returns></returns>
        public Stock GetDatagridSelectItem()
        {
            // Returns null when nothing is selected or the selected item is not a Stock.
            return this.ssDataGrid.SelectedItem as Stock;
        }

        /// <summary>
        /// 设置行情报价阑选
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(Stock stock)
        {
            // The match needs both ProdCode and HqTypeCode. If the stock is not in the source, the
            // current selection is left as it is.
            var obj = this.ViewModel.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode && q.HqTypeCode == stock.HqTypeCode);
            if (obj != null)
            {
                this.ViewModel.DataGridSelectItem = obj;
            }
        }

        /// <summary>
        /// 获取显示的数据行
        /// </summary>
        public void GetDisplayColumns()
        {
            // A column is shown only if its key is in quotecols, and its header text is taken from
            // that dictionary's value. All other columns are collapsed.
            Dictionary<string, string> quotecols = this.ViewModel.GetQuotationCols(this.ViewModel.AllColumns);
            foreach (KeyValuePair<string, DataGridColumn> item in DataGridAllColumns)
            {
                if (quotecols.ContainsKey(item.Key))
                {
                    item.Value.Visibility = Visibility.Visible;
                    item.Value.Header = quotecols[item.Key];
                }
                else
                {
                    item.Value.Visibility = Visibility.Collapsed;
                }
            }
            // Headers are set above before this loop, because here columns are found by header
            // text compared with ConfigCol.Header.
            foreach (ConfigCol col in this.ViewModel.AllColumns)
            {
                // Order -1 (written for collapsed columns by ColumnReordered) and orders at or
                // past the column count are skipped, because WPF rejects a DisplayIndex outside
                // the column range. With 8 columns, an Order of 8 is ignored.
                if (col.Order >= 0 && col.Order < ssDataGrid.Columns.Count)
                {
                    // The first column whose header text matches gets the configured position.
                    DataGridColumn dataColumn = ssDataGrid.Columns.FirstOrDefault(q => q.Header.ToString() == col.Header);
                    if (dataColumn != null)
                        dataColumn.DisplayIndex = col.Order;
                }
            }
        }

        /// <summary>
        /// 初始化数据表格信息
        /// </summary>
        public void RegeditDataGridEvent()
        {
            // 有保证先移除事件，再增加事件，避免事件绑定次数太多
            this.ssDataGrid.MouseDoubleClick -= this.marketDataGrid_MouseDoubleClick;
            // Removing a handler that is not attached does nothing, so each -= / += pair leaves
            // exactly one subscription however often this method runs.
            this.ssDataGrid.MouseDoubleClick += this.marketDataGrid_MouseDoubleClick;
            //选中行改变
            this.ssDataGrid.SelectionChanged -= this.marketDataGrid_SelectionChange;
            this.ssDataGrid.SelectionChanged += this.marketDataGrid_SelectionChange;
            //列头点击排序事件
            this.ssDataGrid.Sorting -= this.marketDataGrid_Sorting;
            this.ssDataGrid.Sorting += this.marketDataGrid_Sorting;
            //移动列触发
            this.ssDataGrid.ColumnReordered -= this.marketDataGrid_ColumnReordered;
            this.ssDataGrid.ColumnReordered += this.marketDataGrid_ColumnReordered;
            //定时引刷新事件
            if (timer != null)
            {
                // The timer is null until DataGridLoaded has run. Before that, only the event
                // hookups above take effect.
                this.timer.Enabled = true;
            }
            //全局变量当前报价类型赋值
            SetStrCurQuoteName(this.QuotaTypeName);
            //改变报价列表主题
            GlobalAction.ChangeDataGridSryle(this.QuotaTypeName, GlobalData.CurrentThemeStr);
        }

        /// <summary>
        /// 设置当前报价名称
        /// </summary>
        /// <param name="quotename"></param>
        public void SetStrCurQuoteName(string quotename)
        {
            // Writes a global shared by other views, so the last grid to register decides the
            // current quote name.
            GlobalData.StrCurQuoteName = quotename;
        }

        /// <summary>
        /// 卸载数据表格信息
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            // Detaches the same four handlers RegeditDataGridEvent attaches and pauses the re-sort
            // timer without disposing it.
            this.ssDataGrid.MouseDoubleClick -= this.marketDataGrid_MouseDoubleClick;
            this.ssDataGrid.SelectionChanged -= this.marketDataGrid_SelectionChange;
            this.ssDataGrid.Sorting -= this.marketDataGrid_Sorting;
            this.ssDataGrid.ColumnReordered -= this.marketDataGrid_ColumnReordered;
            if (timer != null)
                this.timer.Enabled = false;
        }

        /// <summary>
        /// 初始化右键菜单
        /// </summary>
        /// <param name="menuList"></param>
        /// <param name="clickEvent"></param>
        public void InitialContextMenu(Dictionary<string, string> menuList, RoutedEventHandler clickEvent)
        {
            // Each entry's key becomes the item's Tag and its value the Header, and all items
            // share clickEvent. Items are appended, so a second call adds duplicates.
            foreach (KeyValuePair<string, string> value in menuList)
            {
                MenuItem menu = new MenuItem();
                menu.Header = value.Value;
                menu.Tag = value.Key;
                menu.Click += clickEvent;
                this.datagridMenu.Items.Add(menu);
                // ContextMenu_LoadingMenu toggles the two remembered items, so menuList needs both
                // tags before the menu first loads.
                if (menu.Tag.ToString() == "myOptionalShareMenu")
                    this.myShipOmenu = menu;
                else if (menu.Tag.ToString() == "otherOptionalShareMenu")
                    this.othershipOmenu = menu;
            }
        }

        /// <summary>
        /// 记录拖拽对象
        /// </summary>
        public Stock DraggedItem;

        /// <summary>
        /// 取消行情报价列表排序
        /// </summary>
        public void Cancel_Sorting()
        {
            // Only runs after a sort was set. It clears the header arrow, unsubscribes the visible
            // rows, lets the view model restore its unsorted order, and then subscribes the rows
            // now in view.
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
                ClearDisplayStockAndUnsub();
                this.ViewModel.CancelSort();
                SetDisplayStocksAndSub();
            }
        }

        /// <summary>
        /// 设置Datagrid选中Index
        /// </summary>
        /// <param name="index"></param>
        public void SetDataGridIndex(int index)
        {

            // An index at or past the item count is ignored, leaving the selection unchanged.
            if (this.ssDataGrid.Items.Count > index)
            {

                this.ssDataGrid.SelectedIndex = index;
            }
        }

        /// <summary>
        /// 通过选中切换当前的全局行情
        /// </summary>
        public void ChangeQuoteStock()
        {
            // Passes the view model's unsorted source along with the grid to the inherited
            // overload.
            this.ChangeQuoteStock(this.ssDataGrid, ViewModel.StockSourceBefSort);
        }

        /// <summary>
        /// 获取当前行情报价栏，和可视行数
        /// </summary>
        /// <param name="firstVisualRow"></param>
        /// <param name="visualRowCount"></param>
        void GetDatagridRowCount(ref int firstVisualRow, ref int visualRowCount)
        {
            // Hands the grid and its scroll viewer to the inherited GetRowData. DataGridScrollView
            // is set in DataGridLoaded.
            GetRowData(ref firstVisualRow, ref visualRowCount, this.ssDataGrid, this.DataGridScrollView);
        }

        /// <summary>
        /// 清空行情视图中显示的行情数据，并退订视图当前显示行情订阅
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            // Unsubscribes before clearing, so the view model still holds the list it
            // unsubscribes. The call passes null.
            if (ViewModel.DisplayStocks != null)
            {
                ViewModel.UnSubScribeDisplayStocks(null);
                ViewModel.DisplayStocks.Clear();
            }
        }

        /// <summary>
        /// 设置行情表格需要订阅的行情对象
        /// </summary>
        public void SetDisplayStocksAndSub()
        {
            int firstindex = 0, VisualRowCount = 0;
            // The bound stops the loop below from reading past the source.
            int totalCount = this.ViewModel.StockDataSource.Count;
            GetDatagridRowCount(ref firstindex, ref VisualRowCount);
            // GetDatagridRowCount hands its first argument to GetRowData's count and its second to
            // its first row, so firstindex holds the row count and VisualRowCount the first visible
            // index. With first row 10 and 20 rows visible, the loop adds indices 10 to 29.
            for (int iLoop = VisualRowCount; iLoop < VisualRowCount + firstindex; iLoop++)
            {
                // With 25 stocks and rows 20 to 29 in view, only indices 20 to 24 are added.
                if (iLoop < totalCount)
                    this.ViewModel.DisplayStocks.Add(this.ViewModel.StockDataSource[iLoop]);
            }
            // Subscribes once, after the visible list has been filled.
            ViewModel.SubScribeDisplayStocks();
        }

        /// <summary>
        /// 保存行情报价栏宽度
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            // Only visible columns write their width back. Collapsed columns keep the width
            // already stored in AllColumns.
            foreach (DataGridColumn gridColumn in this.ssDataGrid.Columns)
            {
                if (gridColumn.Visibility == Visibility.Visible)
                {
                    // The column's header text is matched to ConfigCol.Header, the same way
                    // GetDisplayColumns does it.
                    var saveColumn = this.ViewModel.AllColumns.FirstOrDefault(q => q.Header == gridColumn.Header.ToString());
                    if (saveColumn != null)
                        saveColumn.Width = gridColumn.Width.Value;
                }
            }
        }

        /// <summary>
        /// 删除自选股
        /// </summary>
        public void DeleteOptionalStock()
        {
            // Does nothing when no Stock row is selected or optionalName is not a key of the
            // optional stock list.
            Stock temp = this.ssDataGrid.SelectedItem as Stock;
            if (temp != null)
            {
                if (!Database.OptionStockList.ContainsKey(optionalName))
                {
                    return;
                }
                // Looks up the stored entry by ProdCode alone and removes it from both the stored
                // list and the view model.
                Stock stock = Database.OptionStockList[optionalName].FirstOrDefault(q => q.ProdCode == temp.ProdCode);
                Database.OptionStockList[optionalName].Remove(stock);
                this.ViewModel.RemoveOptionalStock(stock);
                // After removal the first row is selected. If the list is now empty, the global
                // QuoteStock is cleared instead.
                if (this.ViewModel.StockDataSource.Count > 0)
                {
                    this.ssDataGrid.SelectedIndex = 0;
                }
                else
                {
                    Database.QuoteStock = null;
                }
                // The whole optional stock dictionary is saved after every deletion.
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
            }
        }

        /// <summary>
        /// 行情报价表格快捷操作
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        public void DataGridHotKeyOperate(MarketKey value, string srcHandleID)
        {
            // SelectedIndex is -1 when nothing is selected.
            int selectIndex = this.ssDataGrid.SelectedIndex;
            if (value.curKey == Key.Up)
            {
                // Up at row 0, or with nothing selected, leaves the selection unchanged.
                if (selectIndex > 0 && selectIndex <= this.ssDataGrid.Items.Count - 1)
                {
                    this.ssDataGrid.SelectedIndex = selectIndex - 1;
                    this.ssDataGrid.ScrollIntoView(this.ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.Down)
            {
                // Down at the last row leaves the selection unchanged, and so does Down with
                // nothing selected.
                if (selectIndex >= 0 && selectIndex < this.ssDataGrid.Items.Count - 1)
                {
                    this.ssDataGrid.SelectedIndex = selectIndex + 1;
                    this.ssDataGrid.ScrollIntoView(this.ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.PageUp)
            {
                // Counts the rows that fit below the header. For example, with ActualHeight 470,
                // header 30 and RowHeight 22, 440 / 22 gives 20.
                int pageCount = Convert.ToInt32((this.ssDataGrid.ActualHeight - this.ssDataGrid.ColumnHeaderHeight) / this.ssDataGrid.RowHeight);
                if (this.DataGridScrollView != null)
                {
                    // VerticalOffset is treated here as a row count, as the selected index below
                    // also treats it. From offset 15 with 20 rows per page, the result is -5, so
                    // the grid scrolls to the top and selects row 0.
                    double offset = this.DataGridScrollView.VerticalOffset - pageCount;
                    if (offset < 0)
                    {
                        this.DataGridScrollView.ScrollToVerticalOffset(0);
                        this.ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        this.DataGridScrollView.ScrollToVerticalOffset(offset);
                        // Selects the row at the new offset, rounded up. Offset 12.4 selects row
                        // 13.
                        this.ssDataGrid.SelectedIndex = Convert.ToInt32(Math.Ceiling(offset));
                    }
                }
            }
            else if (value.curKey == Key.PageDown)
            {
                int pageCount = Convert.ToInt32((this.ssDataGrid.ActualHeight - this.ssDataGrid.ColumnHeaderHeight) / this.ssDataGrid.RowHeight);
                if (this.DataGridScrollView != null)
                {
                    // Moves down one page in the same row units. From offset 30 with 20 rows per
                    // page, the target is 50.
                    double offset = this.DataGridScrollView.VerticalOffset + pageCount;
                    this.DataGridScrollView.ScrollToVerticalOffset(offset);
                    // Near the end the selection stops at the last row.
                    this.ssDataGrid.SelectedIndex = Math.Min(Convert.ToInt32(Math.Ceiling(offset)), this.ssDataGrid.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Writes each grid column's position back to the config entry with the same header.
        /// Visible columns store their DisplayIndex, and collapsed columns store -1, which
        /// GetDisplayColumns skips. Entries whose header matches no column keep their Order.
        /// </summary>
        private void marketDataGrid_ColumnReordered<TEventArgs>(object sender, TEventArgs e)
        {
            foreach (DataGridColumn item in this.ssDataGrid.Columns)
            {
                this.ViewModel.AllColumns.ForEach(q =>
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

        #region 右键菜单事件

        /// <summary>
        /// 菜单打开时根据类型加载菜单项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_LoadingMenu(object sender, RoutedEventArgs e)
        {
            // These detached placeholders take the visibility changes below when no item carries
            // one of the two tags.
            MenuItem rpOptMenu = new MenuItem();
            MenuItem opRpMenu = new MenuItem();
            //遍历菜单，如果包含上市公司资料菜单则 根据上市公司资料判断是否需要加载菜单项
            foreach (MenuItem menu in this.datagridMenu.Items)
            {
                // Every item in datagridMenu is cast to MenuItem and its Tag read, so the menu
                // holds only tagged MenuItems.
                if (menu.Tag.ToString() == "remindOperate")
                {
                    rpOptMenu = menu;
                }
                if (menu.Tag.ToString() == "optRemindOperate")
                {
                    opRpMenu = menu;
                }
            }
            // The global IsListingTrade flag shows or hides both reminder items together.
            if (GlobalData.IsListingTrade)
            {
                rpOptMenu.Visibility = Visibility.Visible;
                opRpMenu.Visibility = Visibility.Visible;
            }
            else
            {
                rpOptMenu.Visibility = Visibility.Collapsed;
                opRpMenu.Visibility = Visibility.Collapsed;
            }

            // Exactly one of the two remembered optional-stock items is shown. myShipOmenu appears
            // when nothing is selected or the selected stock is not in the self-stock list.
            if (!this.IsSelectedStockInOptional())
            {
                myShipOmenu.Visibility = Visibility.Visible;
                othershipOmenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                myShipOmenu.Visibility = Visibility.Collapsed;
                othershipOmenu.Visibility = Visibility.Visible;
            }
        }

        public Boolean IsSelectedStockInOptional()
        {
            Stock stockinfo = this.GetDatagridSelectItem();
            Boolean isOptionStock = false;
            if (stockinfo == null)
            {
                return isOptionStock;
            }
            //自选股判断
            string selfStockTypeName = ConfigurationManager.AppSettings["SelfStockTypeName"];
            if (Database.OptionStockList.ContainsKey(selfStockTypeName))
            {
                // Membership is decided by ProdCode alone. The loop does not break, but the result
                // is the same.
                foreach (Stock item in Database.OptionStockList[selfStockTypeName])
                {
                    if (item.ProdCode == stockinfo.ProdCode)
                    {
                        isOptionStock = true;
                    }
                }
            }
            return isOptionStock;
        }
        #endregion

        #region 原始Datagrid事件
        private void marketDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //如果是左键双击，则切换布局
            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject _dep = e.OriginalSource as DependencyObject;
                // Walks up the visual tree from the clicked element. Reaching a column header ends
                // the walk, so double-clicking a header does nothing. Only a click inside the rows
                // presenter switches the layout.
                while (_dep != null && !(_dep is DataGridColumnHeader))
                {
                    _dep = VisualTreeHelper.GetParent(_dep);
                    if (_dep is DataGridRowsPresenter)
                    {
                        // Sets the current layout's panel to Center and its plugin id to 1003.
                        LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.Center);
                        LayoutOperation.CurLayout.CurPluginId = 1003;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Datagrid加载时，初始化一些全局变量与触发彩色行情的实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewer is found by the template part name, and the ScrollChanged hookup
            // below needs it to be non-null. Because Loaded can fire more than once, a new pair of
            // timers is made each time, and the pair of an earlier run is disposed first.
            this.DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(ssDataGrid, "ViewBorder");
            if (timer != null)
                timer.Dispose();
            timer = new Timer();
            timer.Enabled = true;
            // SortSpan is in seconds and Interval in milliseconds, so a SortSpan of 5 gives a
            // re-sort every 5000 ms.
            timer.Interval = EirtConfig.SortSpan * 1000;
            timer.Elapsed -= this.timer_Elapsed;
            timer.Elapsed += this.timer_Elapsed;
            if (scrollTimer != null)
                scrollTimer.Dispose();
            scrollTimer = new Timer();
            // The scroll timer starts disabled. DataGridScrollView_ScrollChanged starts it, and it
            // acts as a 2 second quiet period after scrolling.
            scrollTimer.Enabled = false;
            scrollTimer.Interval = 2000;
            scrollTimer.Elapsed -= this.timer_Scroll;
            scrollTimer.Elapsed += this.timer_Scroll;
            // The menu's Loaded event refreshes item visibility through ContextMenu_LoadingMenu.
            this.datagridMenu.Loaded -= this.ContextMenu_LoadingMenu;
            this.datagridMenu.Loaded += this.ContextMenu_LoadingMenu;
            // Removing before adding keeps a second Loaded from attaching a second handler.
            this.DataGridScrollView.ScrollChanged -= new ScrollChangedEventHandler(DataGridScrollView_ScrollChanged);
            this.DataGridScrollView.ScrollChanged += new ScrollChangedEventHandler(DataGridScrollView_ScrollChanged);
        }

        void DataGridScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // While this flag is set, ResetColorPriceByTime does nothing. Stopping and restarting
            // scrollTimer on every scroll event means the flag is cleared only 2 seconds after the
            // last one.
            this.ViewModel.isScrollChanged = true;
            scrollTimer.Stop();
            // The vertical offset, rounded down, is taken as the first visible row. iNowCount
            // comes from marketDatagrid_SizeChanged. While it is 0, no row is collected, so every
            // displayed stock is unsubscribed.
            int verticalIndex = Convert.ToInt32(Math.Floor(this.DataGridScrollView.VerticalOffset));
            if (verticalIndex >= 0)
            {
                List<Stock> tempSubStock = new List<Stock>();
                for (int i = verticalIndex; i < verticalIndex + iNowCount; i++)
                {
                    if (i >= this.ViewModel.StockDataSource.Count)
                        break;
                    Stock stock = this.ViewModel.StockDataSource[i];
                    // Order is the 1-based row number, so index 10 gets Order 11.
                    stock.Order = i + 1;
                    tempSubStock.Add(stock);
                    // Only rows that newly came into view are subscribed.
                    if (!this.ViewModel.DisplayStocks.Contains(stock))
                    {
                        this.ViewModel.SubScribeStock(stock);
                        this.ViewModel.DisplayStocks.Add(stock);
                    }
                }
                // The loop runs over a copy so that items can be removed from DisplayStocks inside
                // it. If rows 0 to 19 were shown and rows 5 to 24 are now in view, rows 20 to 24
                // were subscribed above and rows 0 to 4 are unsubscribed here.
                foreach (var item in new List<Stock>(this.ViewModel.DisplayStocks))
                {
                    if (!tempSubStock.Contains(item))
                    {
                        this.ViewModel.UnSubScribeStock(item);
                        this.ViewModel.DisplayStocks.Remove(item);
                    }
                }
            }
            scrollTimer.Start();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread. Dispatcher.Invoke runs the re-sort on the
            // UI thread and blocks the timer thread until it finishes.
            this.Dispatcher.Invoke(new Action(ResetColorPriceByTime));
        }

        private void marketDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled suppresses the grid's own sorting. The view model sorts by
            // the field id instead.
            e.Handled = true;
            string filedName = e.Column.SortMemberPath;
            string fieldNrid = string.Empty;
            int ascNesc = 0;
            // Only columns whose SortMemberPath is in fieldNameDic can be sorted. Clicks on other
            // columns change nothing.
            if (SdkConnection.Instance.fieldNameDic.ContainsKey(filedName))
            {
                fieldNrid = SdkConnection.Instance.fieldNameDic[filedName];
                // An ascending column becomes descending (1). Any other state, including no
                // direction yet, becomes ascending (0), so the first click always sorts ascending.
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                    sortColumn = e.Column;
                    ascNesc = 1;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                    sortColumn = e.Column;
                    ascNesc = 0;
                }
                int firstIndex = 0, visualRowCount = 0;
                GetDatagridRowCount(ref firstIndex, ref visualRowCount);
                // The sort request carries the direction code and the visible row range from
                // GetDatagridRowCount.
                this.ViewModel.SetDataGridSort(fieldNrid, ascNesc, firstIndex, visualRowCount);
                this.ViewModel.SortFieldName = filedName;
                #region 报价列排序
                if (this.ViewModel.StockDataSource.Count > 0)
                {
                    Type type = this.ViewModel.StockDataSource[0].GetType();
                    // The property is looked up by name on the first stock's type. With an empty
                    // source, the earlier PropertyInfo is kept.
                    this.ViewModel.PropertyInfo = type.GetProperty(filedName);
                }
                #endregion 报价列排序
                // Remembers the direction so that ResetColorPriceByTime can repeat the same sort.
                this.ViewModel.CurSortDirection = e.Column.SortDirection;
            }
        }

        private void marketDataGrid_SelectionChange(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // A cleared selection (-1) does not switch the global quote.
            if (this.ssDataGrid.SelectedIndex >= 0)
            {
                this.ChangeQuoteStock();
            }

        }

        private void timer_Scroll(object sender, ElapsedEventArgs e)
        {
            // Clears the scroll flag on the UI thread without waiting, then stops the timer so it
            // fires once per scroll burst.
            Application.Current.Dispatcher.BeginInvoke(new Action(ClearStateScrollChange));
            scrollTimer.Stop();
        }

        /// <summary>
        /// 交易时段内按当前排序列定时刷新排序
        /// </summary>
        private void ResetColorPriceByTime()
        {
            ListSortDirection? curDirection = this.ViewModel.CurSortDirection;
            // Skips the refresh when no sort is active, while the user is scrolling, or while a
            // sort is already in progress.
            if (!curDirection.HasValue || this.ViewModel.isScrollChanged || this.ViewModel.isSortingNow)
                return;
            //根据选中股票的市场获取交易时段
            if (TradeSectList == null)
            {
                if (this.ViewModel.DataGridSelectItem == null)
                    return;
                // The market code is the HqTypeCode text before its first '.', so "A.B" gives "A".
                // Only the first HQTypeGroup's sections are used, and the result stays cached in
                // TradeSectList after the first lookup.
                string financeMic = this.ViewModel.DataGridSelectItem.HqTypeCode.Split('.').First();
                foreach (Hundsun.Framework.H5Common.MarketInfo market in SnapShotCaches.Instance.AllmarketList)
                {
                    if (market.FinanceMic == financeMic)
                    {
                        TradeSectList = market.HQTypeGroup[0].TradeSectionGroup;
                        break;
                    }
                }
            }
            if (TradeSectList == null)
                return;
            // Minutes since midnight are compared with each section's bounds, both ends included.
            // For example, 9:30 is 570, so a section from 570 to 690 counts as trading.
            int nowMinute = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
            bool isTrading = false;
            foreach (Hundsun.Framework.H5Common.TradeSection section in TradeSectList)
            {
                if (section.OpenMin <= nowMinute && nowMinute <= section.CloseMin)
                {
                    isTrading = true;
                    break;
                }
            }
            if (!isTrading)
                return;
            int firstIndex = 0, visualRowCount = 0;
            GetDatagridRowCount(ref firstIndex, ref visualRowCount);
            // SortFieldName was stored only after passing the fieldNameDic check in
            // marketDataGrid_Sorting.
            string fieldNrid = SdkConnection.Instance.fieldNameDic[this.ViewModel.SortFieldName];
            if (this.ViewModel.CurSortDirection == ListSortDirection.Ascending)
            {
                // Uses the same direction codes as marketDataGrid_Sorting: 0 for ascending and 1
                // for descending.
                this.ViewModel.SetDataGridSort(fieldNrid, 0, firstIndex, visualRowCount);
            }
            else if (this.ViewModel.CurSortDirection == ListSortDirection.Descending)
            {
                this.ViewModel.SetDataGridSort(fieldNrid, 1, firstIndex, visualRowCount);
            }
        }

        /// <summary>
        /// 滚动结束后清除滚动状态
        /// </summary>
        private void ClearStateScrollChange()
        {
            this.ViewModel.isScrollChanged = false;
        }
        #endregion
        #region 拖拽与编辑事件实现
        /// <summary>
        /// 自选股拖拽事件注册以及编辑取消拖拽事件注册
        /// </summary>
        public void RegeditOptional()
        {
            //允许拖拽
            this.ssDataGrid.AllowDrop = true;
            //拖拽记录数据
            this.ssDataGrid.PreviewMouseLeftButtonDown -= this.ssDataGrid_PreviewMouseLeftButtonDown;
            // Row presses start a drag. Edit begin and end gate it. The release and move handlers
            // sit on gd_datagrid rather than on the grid.
            this.ssDataGrid.PreviewMouseLeftButtonDown += this.ssDataGrid_PreviewMouseLeftButtonDown;

            //编辑开始事件
            this.ssDataGrid.BeginningEdit -= this.ssDataGrid_BeginningEdit;
            this.ssDataGrid.BeginningEdit += this.ssDataGrid_BeginningEdit;

            //编辑结束事件
            this.ssDataGrid.CellEditEnding -= this.ssDataGrid_CellEditEnding;
            this.ssDataGrid.CellEditEnding += this.ssDataGrid_CellEditEnding;

            //拖拽完成判断
            gd_datagrid.PreviewMouseLeftButtonUp -= this.marketDatagrid_PreviewMouseLeftButtonUp;
            gd_datagrid.PreviewMouseLeftButtonUp += this.marketDatagrid_PreviewMouseLeftButtonUp;

            gd_datagrid.MouseMove -= this.marketDatagrid_MouseMove;
            gd_datagrid.MouseMove += this.marketDatagrid_MouseMove;
        }

        /// <summary>
        /// 卸载自选股拖拽事件以及编辑取消拖拽事件
        /// </summary>
        public void UnRegeditOptional()
        {
            this.ssDataGrid.AllowDrop = false;
            this.ssDataGrid.PreviewMouseLeftButtonDown -= this.ssDataGrid_PreviewMouseLeftButtonDown;
            this.ssDataGrid.BeginningEdit -= this.ssDataGrid_BeginningEdit;
            this.ssDataGrid.CellEditEnding -= this.ssDataGrid_CellEditEnding;
            gd_datagrid.PreviewMouseLeftButtonUp -= this.marketDatagrid_PreviewMouseLeftButtonUp;
            gd_datagrid.MouseMove -= this.marketDatagrid_MouseMove;
        }

        private void ssDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No drag starts while a cell is being edited.
            if (this.IsEditing)
                return;
            // The press point is taken in grid coordinates. A press outside any row, or on a row
            // being edited, starts no drag.
            DataGridRow row = UICommerHelp.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(this.ssDataGrid));
            if ((row == null) || row.IsEditing)
            {
                return;
            }
            this.IsDragging = true;
            // DraggedItem is null when the row's item is not a Stock.
            this.DraggedItem = row.Item as Stock;
        }

        DataGridRow dgrItem(int rowIndex)
        {
            // Returns null until the grid has generated its row containers.
            if (this.ssDataGrid.ItemContainerGenerator.Status
                != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;

            return this.ssDataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex)
            as DataGridRow;
        }

        /// <summary>
        /// 判断当前表格是否处于编辑状态
        /// </summary>
        public Boolean IsEditing
        {
            get;
            set;
        }
        /// <summary>
        /// 判断当前是否处于拖拽状态
        /// </summary>
        public Boolean IsDragging
        {
            get;
            set;
        }
        private void ssDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting a cell edit ends any drag and hides the drag popup.
            if (this.IsDragging)
                CancelDragndrop();
            IsEditing = true;
        }

        private void ssDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }

        private void marketDatagrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try 
            {
                // Only a release that ends a drag started by ssDataGrid_PreviewMouseLeftButtonDown
                // is handled.
                if (!IsDragging)
                    return;

                if (IsEditing)
                    return;

                if (this.ssDataGrid.Items.Count == 0)
                    return;
                // 只有选中元素和当前元素不一样时更改位置
                Stock temp = this.ssDataGrid.SelectedItem as Stock; ;
                // Dropping onto the same row, when nothing is selected, or when the dragged stock
                // has left the list, does not reorder anything.
                if (temp != null && DraggedItem != temp && this.ViewModel.StockDataSource.Contains(DraggedItem))
                {
                    int DraggedIndex = this.ViewModel.StockDataSource.IndexOf(DraggedItem);
                    int SelectIndex = this.ViewModel.StockDataSource.IndexOf(temp);
                    // 移动数据源
                    this.ViewModel.StockDataSource.Move(DraggedIndex, SelectIndex);
                    this.ViewModel.StockDataSource.Remove(temp);
                    this.ViewModel.StockDataSource.Insert(DraggedIndex, temp);
                    // 设置自动排序后数据源
                    this.ViewModel.SortDataGridSource();
                    this.ViewModel.ResetStockSourceBefSort(this.ViewModel.StockSourceBefSort, this.ViewModel.StockDataSource);
                    // 设置自选股集合（此时认为自选股集合等于行情报价栏）
                    if (Database.OptionStockList.ContainsKey(optionalName))
                    {
                        // The saved optional list is rebuilt from the displayed order and written
                        // to XML only when optionalName is one of its keys.
                        this.ViewModel.ResetStockSourceBefSort(Database.OptionStockList[optionalName], this.ViewModel.StockDataSource);
                        // 自选股保存
                        XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                    }
                }

                // A row stays selected after the drop.
                if (this.ssDataGrid.SelectedIndex < 0)
                    this.ssDataGrid.SelectedIndex = 0;

                CancelDragndrop();
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown.
                UcfContext.LogError(ex.ToString(), null);
            }
        }

        private void marketDatagrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Nothing moves unless a drag is active and the left button is still held.
            if (!IsDragging || e.LeftButton != MouseButtonState.Pressed)
                return;

            // The popup opens on the first move of a drag and shows the dragged stock's ProdName.
            if (!this.popup1.IsOpen)
            {
                if (DraggedItem != null)
                    this.ViewModel.PopupText = DraggedItem.ProdName;
                this.popup1.IsOpen = true;
            }

            // 移动拖拽框
            Size popupSize = new Size(popup1.ActualWidth, popup1.ActualHeight);
            // The popup's placement follows the pointer position relative to this control.
            popup1.PlacementRectangle = new Rect(e.GetPosition(this), popupSize);

            Point p = e.GetPosition(ssDataGrid);
            DataGridRow row = UICommerHelp.TryFindFromPoint<DataGridRow>(ssDataGrid, p);

            if (row != null)
            {
                // The row under the pointer becomes the selection, and
                // marketDatagrid_PreviewMouseLeftButtonUp uses it as the drop target.
                this.ssDataGrid.SelectedItem = row.Item;
            }
        }

        private void CancelDragndrop()
        {
            // Ends the drag and hides the popup. DraggedItem keeps its last value.
            IsDragging = false;
            popup1.IsOpen = false;
        }

        #endregion

        /// <summary>
        /// 行情报价栏大小改变时重新计算报价行数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void marketDatagrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = this.ssDataGrid.ActualHeight;
            double realHeight = height - this.ssDataGrid.ColumnHeaderHeight;
            // Rows are sized from a 22-unit base. With ActualHeight 500 and a 28-unit header, 472
            // / 22 is 21.45, so 21 rows fit. RowHeight becomes 472 / 21, about 22.48, which fills
            // the area exactly, and iNowCount feeds the scroll subscriptions.
            int rowNum = Convert.ToInt32(Math.Floor(realHeight / 22));

            // When not even one row fits, RowHeight and iNowCount keep their previous values.
            if (rowNum > 0)
            {
                this.ssDataGrid.RowHeight = realHeight / rowNum;
                iNowCount = rowNum;
            }
        }

        public double? MoveColumn(double rate, Key key)
        {
            // Forwards to the inherited MoveColumn together with this grid and its scroll viewer.
            return base.MoveColumn(rate, key, this.ssDataGrid, this.DataGridScrollView);
        }
    }
}
