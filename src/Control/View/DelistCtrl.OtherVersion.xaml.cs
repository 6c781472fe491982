/*
 * Shows a data grid of delisting quotes beside a synchronised list box, and keeps only the rows on
 * screen subscribed to live data as the user scrolls. The caller sets the columns with
 * SetAllColumns, builds them with InitialDatagrid and shapes them with GetDisplayColumns, then
 * attaches handlers with RegeditDataGridEvent or RegeditOptional; the Unregedit methods detach
 * them. When the grid loads, two timers start: one re-issues the current sort during trading
 * sections, and one clears the view model's scrolling flag two seconds after the last scroll.
 * Sorting is done by the view model through a server field-name map, not by the grid. In a
 * favourites list, dragging one row onto another swaps them and saves the new order to the XML
 * file.
 */
using COM.Layout;
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using EIRT.Controls.Dialog.View;
using EIRT.Controls.UIHelp;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.ViewModel;
using HSUCF.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Configuration;
using System.Timers;
using Hundsun.Framework.H5Common;
namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// DelistCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class DelistCtrl : MarketDatagridBase
    {
        /// <summary>
        /// Reads DataContext back as DelistCtrlViewModel, so it yields null if DataContext is later
        /// given another type; setting it replaces the DataContext that the XAML bindings inherit.
        /// </summary>
        public DelistCtrlViewModel ViewModel
        {
            get
            {
                return this.DataContext as DelistCtrlViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Periodic re-sort timer, created in DataGridLoaded and switched on or off by
        /// RegeditDataGridEvent and UnRegeditDatagridEvent; it stays null until the grid has
        /// loaded.
        /// </summary>
        private Timer sortTimer;

        private string _optionalName;
        /// <summary>
        /// Key into Database.OptionStockList for the favourites list shown here; ContextMenu_Loaded
        /// also tests it against string.Empty to pick the remove or add menu item.
        /// </summary>
        public string optionalName
        {
            get
            {
                return _optionalName;
            }
            set
            {
                _optionalName = value;
            }
        }

        /// <summary>
        /// Scroll viewer inside ssDataGrid, found by name in DataGridLoaded; it stays null until
        /// then, and the paging, sorting and row-range code read it.
        /// </summary>
        private ScrollViewer _dataGridScrollView;

        public ScrollViewer DataGridScrollView
        {
            get
            {
                return _dataGridScrollView;
            }
            set
            {
                _dataGridScrollView = value;
            }
        }

        /// <summary>
        /// Scroll viewer of lb_dekist, kept at the same vertical offset as the grid's viewer.
        /// </summary>
        private ScrollViewer _listScrollView;

        private ScrollViewer ListScrollView
        {
            get
            {
                return _listScrollView;
            }
            set
            {
                _listScrollView = value;
            }
        }

        /// <summary>
        /// Grid columns built from AllColumns by InitDisplayColumns; the string keys are matched
        /// against the quotation column keys and the hidden-column lists when visibility is set.
        /// </summary>
        private Dictionary<string, DataGridColumn> displayColumns;

        private string _buySellFlag;
        /// <summary>
        /// Only "Buy" selects the buy one-level price in OnePriceRectangle_TouchUp; any other
        /// value, null included, selects the sell price, and the value is passed on to the trade
        /// window.
        /// </summary>
        public string BuySellFlag
        {
            get
            {
                return _buySellFlag;
            }
            set
            {
                _buySellFlag = value;
            }
        }

        /// <summary>
        /// Trading sections, loaded on the first timed re-sort from the market of the selected
        /// stock and reused after that; setting it back to null makes the next refresh look it up
        /// again.
        /// </summary>
        public List<TradeSection> TradeSectList;

        /// <summary>
        /// One-shot delay: each scroll stops and restarts it, so it fires 2000 ms after the last
        /// scroll event and clears isScrollChanged.
        /// </summary>
        private Timer scrollResetTimer;

        /// <summary>
        /// Number of whole rows that fit in the grid, set by MarketDatagridBase_SizeChanged; it
        /// sets how many rows the scroll handler subscribes.
        /// </summary>
        private int datagridViewDispayNum;

        /// <summary>
        /// Last column whose header was clicked for sorting, so Cancel_Sorting can clear its sort
        /// arrow.
        /// </summary>
        private DataGridColumn sortedColumn;

        public DelistCtrl()
        {
            InitializeComponent();
            // A fresh view model is set as DataContext here, so ViewModel is non-null before any
            // other method runs.
            this.ViewModel = new DelistCtrlViewModel();
        }

        #region 方法

        /// <summary>
        /// 初始化Datagrid
        /// </summary>
        public void InitialDatagrid()
        {
            // SetAllColumns must have run first, since the columns are built from
            // ViewModel.AllColumns; old columns are cleared so a second call rebuilds the grid
            // rather than appending.
            displayColumns = InitDisplayColumns(this.ViewModel.AllColumns);
            if (ssDataGrid.Columns.Count > 0)
            {
                ssDataGrid.Columns.Clear();
            }

            foreach (var column in displayColumns.Values)
            {
                ssDataGrid.Columns.Add(column);
            }
        }

        /// <summary>
        /// 设置所有的列
        /// </summary>
        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            // Changing this list has no effect on the grid until InitialDatagrid or
            // GetDisplayColumns reads it.
            this.ViewModel.AllColumns = allColumns;
        }

        /// <summary>
        /// 获取datagrid当前选中的行
        /// </summary>
        public Stock GetDatagridSelectItem()
        {
            // Returns null when nothing is selected or the selected item is not a Stock.
            return this.ssDataGrid.SelectedItem as Stock;
        }

        public void DeleteOptionalStock()
        {
            // Does nothing when there is no selected Stock or when optionalName is not a key of
            // Database.OptionStockList.
            Stock stock = ssDataGrid.SelectedItem as Stock;
            if (stock != null)
            {
                if (Database.OptionStockList.ContainsKey(optionalName))
                {
                    //修改内存
                    Stock temStock = Database.OptionStockList[optionalName].FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                    // The favourites entry is matched on ProdCode alone, then removed from the
                    // shared list and from the grid's source; the whole list is then written back
                    // with SaveOptionalStock.
                    Database.OptionStockList[optionalName].Remove(temStock);
                    this.ViewModel.RemoveOptionalStock(temStock);
                    // After a removal the first row becomes selected; an empty list clears
                    // Database.QuoteStock instead.
                    if (this.ViewModel.StockDataSource.Count > 0)
                    {
                        ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        Database.QuoteStock = null;
                    }

                    //修改持久化文件
                    XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                }
            }
        }

        public void SetDatagridSelectItem(Stock stock)
        {
            // A row matches on both ProdCode and HqTypeCode; with no match the current selection
            // is left as it is.
            Stock temStock = this.ViewModel.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode && q.HqTypeCode == stock.HqTypeCode);
            if (temStock != null)
            {
                this.ViewModel.DataGridSelectItem = temStock;
            }
        }

        /// <summary>
        /// 根据板块决定需要显示的列
        /// </summary>
        public void GetDisplayColumns(string selectItemFlag)
        {
            // Needs displayColumns from InitialDatagrid. A column is shown when its key is among
            // the quotation columns, and then the flag-specific lists may hide some of it again.
            Dictionary<string, string> allQuotationColumns = this.ViewModel.GetQuotationCols(this.ViewModel.AllColumns);
            #region 控制所有可用列的显示
            foreach (KeyValuePair<string, DataGridColumn> keyValueColumnPair in displayColumns)
            {
                if (allQuotationColumns.ContainsKey(keyValueColumnPair.Key))
                {
                    keyValueColumnPair.Value.Visibility = Visibility.Visible;
                }
                else
                {
                    keyValueColumnPair.Value.Visibility = Visibility.Collapsed;
                }
            }
            #endregion

            // Runs after the visibility pass, because SetColumnsVisibleBySelectItemFlag only
            // collapses columns and never shows them.
            SetColumnsVisibleBySelectItemFlag(selectItemFlag);

            foreach (ConfigCol configColumn in this.ViewModel.AllColumns)
            {
                // Configs with Order -1 (set for collapsed columns by
                // DataGrid_ColumnDisplayIndexChanged1) or an Order past the column count keep
                // their current position; others are matched to a column by header text.
                if (configColumn.Order >= 0 && configColumn.Order < ssDataGrid.Columns.Count)
                {
                    DataGridColumn dc = ssDataGrid.Columns.FirstOrDefault(q => q.Header.ToString() == configColumn.Header);
                    dc.DisplayIndex = configColumn.Order;
                }
            }
        }

        /// <summary>
        /// 记录列宽
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            // Only visible columns write back; each width goes into the ConfigCol with the same
            // header text as DataGridLength.Value, the number without its unit type.
            foreach (DataGridColumn item in ssDataGrid.Columns)
            {
                if (item.Visibility == Visibility.Visible)
                {
                    ConfigCol col = this.ViewModel.AllColumns.FirstOrDefault(q => q.Header == item.Header.ToString());
                    col.Width = item.Width.Value;
                }
            }
        }

        /// <summary>
        /// 根据选中行的flag隐藏不需要显示的列
        /// </summary>
        public void SetColumnsVisibleBySelectItemFlag(string flag)
        {
            // "Delist_1301" hides the columns named in DlistBuyNoVty and "Delist_1101" those in
            // DlistSellNoVty; any other flag changes nothing, and names without a matching column
            // are skipped.
            if (flag == "Delist_1301")
            {
                List<string> visibleList = SdkConnection.Instance.DlistBuyNoVty;
                foreach (var item in visibleList)
                {
                    if (displayColumns.ContainsKey(item) && displayColumns[item].Visibility == Visibility.Visible)
                    {
                        displayColumns[item].Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (flag == "Delist_1101")
            {
                List<string> visibleList = SdkConnection.Instance.DlistSellNoVty;
                foreach (var item in visibleList)
                {
                    if (displayColumns.ContainsKey(item) && displayColumns[item].Visibility == Visibility.Visible)
                    {
                        displayColumns[item].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        void Database_OnQuoteStockChangeEvent(Stock obj, EventArgs args)
        {
            // Keeps the grid selection in step when the shared quote stock changes elsewhere.
            this.SetDatagridSelectItem(Database.QuoteStock);
        }

        /// <summary>
        /// 注册datagrid相关事件
        /// </summary>
        public void RegeditDataGridEvent()
        {
            // Each handler is removed before it is added, so calling this method twice still
            // leaves one subscription per event.
            this.ssDataGrid.MouseDoubleClick -= new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            this.ssDataGrid.MouseDoubleClick += new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            this.ssDataGrid.SelectionChanged -= new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            this.ssDataGrid.SelectionChanged += new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            this.ssDataGrid.Sorting -= this.ssDataGrid_Sorting;
            this.ssDataGrid.Sorting += this.ssDataGrid_Sorting;
            this.ssDataGrid.ColumnReordered -= this.DataGrid_ColumnDisplayIndexChanged1;
            this.ssDataGrid.ColumnReordered += this.DataGrid_ColumnDisplayIndexChanged1;
            // The sort timer exists only after DataGridLoaded; before that only the handlers are
            // attached.
            if (sortTimer != null)
            {
                sortTimer.Enabled = true;
            }

            // Database holds this handler once registered, so UnRegeditDatagridEvent is needed to
            // stop it from updating the grid.
            Database.OnQuoteStockChangeEvent -= Database_OnQuoteStockChangeEvent;
            Database.OnQuoteStockChangeEvent += Database_OnQuoteStockChangeEvent;
        }

        /// <summary>
        /// 撤销绑定定datagrid相关事件
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            // Undoes RegeditDataGridEvent and pauses the sort timer without disposing it, so a
            // later RegeditDataGridEvent can resume it.
            this.ssDataGrid.MouseDoubleClick -= new MouseButtonEventHandler(ssDataGrid_MouseDoubleClick);
            this.ssDataGrid.SelectionChanged -= new SelectionChangedEventHandler(ssDataGrid_SelectionChanged);
            this.ssDataGrid.Sorting -= this.ssDataGrid_Sorting;
            this.ssDataGrid.ColumnReordered -= this.DataGrid_ColumnDisplayIndexChanged1;
            if (sortTimer != null)
            {
                sortTimer.Enabled = false;
            }

            Database.OnQuoteStockChangeEvent -= Database_OnQuoteStockChangeEvent;
        }

        #region DatagridMenu

        /// <summary>
        /// Datagrid菜单
        /// </summary>
        public void InitialContextMenu(Dictionary<string, string> menuList, RoutedEventHandler clickEvent)
        {
            // Each entry becomes a menu item with the value as its caption and the key in Tag; the
            // shared click handler can read Tag to tell the items apart.
            foreach (var menu in menuList)
            {
                MenuItem newItem = new MenuItem();
                newItem.Header = menu.Value;
                newItem.Tag = menu.Key;
                newItem.Click += clickEvent;
                this.datagridMenu.Items.Add(newItem);
                // The two favourites items are kept so ContextMenu_Loaded can switch between them;
                // their keys must be exactly "tmdRemoveOptional" and "tmdaddOption".
                if (newItem.Tag.ToString() == "tmdRemoveOptional")
                {
                    this.removeOptionalMenuItem = newItem;
                }
                else if (newItem.Tag.ToString() == "tmdaddOption")
                {
                    this.addOptionalMenuItem = newItem;
                }
            }
        }

        private MenuItem removeOptionalMenuItem, addOptionalMenuItem;

        /// <summary>
        /// 取消排序
        /// </summary>
        public void Cancel_Sorting()
        {
            // Without an earlier header click there is nothing to cancel, and the view model is
            // not called.
            if (this.sortedColumn != null)
            {
                this.sortedColumn.SortDirection = null;
                this.ViewModel.CancelSort();
            }
        }

        public void SetDataGridIndex(int index)
        {
            // An index equal to or above the row count is ignored.
            if (ssDataGrid.Items.Count > index)
            {
                ssDataGrid.SelectedIndex = index;
            }
        }

        public void ChangeQuoteStock()
        {
            // Passes the pre-sort list so the base class works with the order from before the
            // server sort.
            base.ChangeQuoteStock(this.ssDataGrid, this.ViewModel.StockSourceBefSort);
        }

        /// <summary>
        /// ContextMenu加载后根据自选股名称判定显示的菜单项
        /// </summary>
        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty favourites name shows "remove", any other name shows "add". Both menu items
            // must already be built by InitialContextMenu.
            if (this.optionalName == string.Empty)
            {
                this.removeOptionalMenuItem.Visibility = Visibility.Visible;
                this.addOptionalMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.removeOptionalMenuItem.Visibility = Visibility.Collapsed;
                this.addOptionalMenuItem.Visibility = Visibility.Visible;
            }
        }

        private void ssDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click is handled.
            if (e.ChangedButton != MouseButton.Left)
                return;

            // Walks up the visual tree from the clicked element; reaching a column header ends the
            // walk with no effect, while reaching the rows presenter means a row was clicked.
            DependencyObject dep = e.OriginalSource as DependencyObject;
            while (dep != null && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
                // A click in the rows area makes the quotation panel the current panel and sets
                // the current plugin id.
                if (dep is DataGridRowsPresenter)
                {
                    //切换到focuspanel
                    LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.PANELTYPE_QUOTATION);
                    LayoutOperation.CurLayout.CurPluginId = 1003;
                    break;
                }
            }
        }
        #endregion

        #region 事件
        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            // The column definition Delist_def is 60 px wide when the OpenPLCpn app setting is "Y"
            // and collapsed to 0 width for any other value or when the setting is missing.
            if (ConfigurationManager.AppSettings["OpenPLCpn"] == "Y")
            {
                this.Delist_def.Width = new GridLength(60.0);
            }
            else
            {
                this.Delist_def.Width = new GridLength(0);
            }

            // The grid's viewer is looked up by its template name "DG_ScrollViewer"; the list
            // box's viewer is the first ScrollViewer found under it.
            this.DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(this.ssDataGrid, "DG_ScrollViewer");
            this.ListScrollView = UICommerHelp.GetChildObjects<ScrollViewer>(this.lb_dekist, typeof(ScrollViewer)).FirstOrDefault();

            // With the handlers below, scrolling either view moves the other to the same offset;
            // ScrollChanged is raised for changes, so the echo stops once both offsets agree.
            if (this.DataGridScrollView != null)
            {
                this.DataGridScrollView.ScrollChanged -= DataGridScrollView_ScrollChanged;
                this.DataGridScrollView.ScrollChanged += DataGridScrollView_ScrollChanged;
            }

            if (this.ListScrollView != null)
            {
                this.ListScrollView.ScrollChanged -= DelistCtrl_ScrollChanged;
                this.ListScrollView.ScrollChanged += DelistCtrl_ScrollChanged;
            }

            this.datagridMenu.Loaded -= ContextMenu_Loaded;
            this.datagridMenu.Loaded += ContextMenu_Loaded;

            // Loaded can run again; the timers of an earlier run are disposed so they stop firing.
            if (this.sortTimer != null)
            {
                this.sortTimer.Dispose();
            }
            // The sort timer starts enabled at once, firing every EirtConfig.SortSpan seconds; a
            // SortSpan of 3 gives 3000 ms.
            this.sortTimer = new System.Timers.Timer();
            this.sortTimer.Enabled = true;
            this.sortTimer.Interval = EirtConfig.SortSpan * 1000;//执行间隔时间,单位为毫秒
            this.sortTimer.Elapsed -= new System.Timers.ElapsedEventHandler(SortTimer_Elapsed);
            this.sortTimer.Elapsed += new System.Timers.ElapsedEventHandler(SortTimer_Elapsed);

            if (this.scrollResetTimer != null)
            {
                this.scrollResetTimer.Dispose();
            }
            // The scroll-reset timer is created stopped; only the scroll handler starts it.
            this.scrollResetTimer = new System.Timers.Timer();
            this.scrollResetTimer.Enabled = false;
            this.scrollResetTimer.Interval = 2000;//执行间隔时间,单位为毫秒
            this.scrollResetTimer.Elapsed -= new System.Timers.ElapsedEventHandler(ScrollResetTimer_Elapsed);
            this.scrollResetTimer.Elapsed += new System.Timers.ElapsedEventHandler(ScrollResetTimer_Elapsed);

            // Removing before adding keeps a later Loaded from adding one more.
            this.DataGridScrollView.ScrollChanged -= new ScrollChangedEventHandler(DataGridScrollView_ScrollChanged1);
            this.DataGridScrollView.ScrollChanged += new ScrollChangedEventHandler(DataGridScrollView_ScrollChanged1);
        }

        private void DataGridScrollView_ScrollChanged1(object sender, ScrollChangedEventArgs e)
        {
            // isScrollChanged holds off the timed re-sort while the user scrolls; stopping the
            // reset timer here restarts its two-second count.
            this.ViewModel.isScrollChanged = true;
            scrollResetTimer.Stop();
            // The offset is taken as the index of the first visible row, as for item-based
            // scrolling; an offset of 12.6 gives row 12.
            int firstRowIndexValue = Convert.ToInt32(Math.Floor(DataGridScrollView.VerticalOffset));

            if (firstRowIndexValue >= 0)
            {
                List<Stock> tempDisplayList = new List<Stock>();

                // With row 12 first and datagridViewDispayNum 20, rows 12 to 31 are taken,
                // stopping early at the end of StockDataSource, and their Order becomes 13 to 32.
                for (int index = firstRowIndexValue; index < firstRowIndexValue + datagridViewDispayNum; ++index)
                {
                    if (index >= this.ViewModel.StockDataSource.Count)
                    {
                        break;
                    }

                    Stock stock = this.ViewModel.StockDataSource[index];
                    // Order is the 1-based position of the row in the whole source, not in the
                    // visible window.
                    stock.Order = index + 1;
                    tempDisplayList.Add(stock);
                    if (!this.ViewModel.DisplayStocks.Contains(stock))
                    {
                        this.ViewModel.SubScribeStock(stock);
                        this.ViewModel.DisplayStocks.Add(stock);
                    }
                }

                // Rows that left the window are unsubscribed; the loop runs over a copy because
                // DisplayStocks is changed inside it.
                List<Stock> tempUnSubList = new List<Stock>(this.ViewModel.DisplayStocks);
                foreach (Stock item in tempUnSubList)
                {
                    if (!tempDisplayList.Contains(item))
                    {
                        this.ViewModel.UnSubScribeStock(item);
                        this.ViewModel.DisplayStocks.Remove(item);
                    }
                }
            }

            // ScrollResetTimer_Elapsed will clear the scroll flag two seconds after the last
            // scroll event.
            scrollResetTimer.Start();
        }

        private void SortTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the re-sort is
            // marshalled onto this control's UI thread and waits there until it ends.
            this.Dispatcher.Invoke(new Action(RefreshSortInTradingTime), new object[] { });
        }

        private void DelistCtrl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.DataGridScrollView != null)
            {
                // List box scrolled: move the grid to the same offset.
                this.DataGridScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void DataGridScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.ListScrollView != null)
            {
                // Grid scrolled: move the list box to the same offset.
                this.ListScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void DataGrid_ColumnDisplayIndexChanged1(object sender, DataGridColumnEventArgs e)
        {
            // Copies the on-screen order back into the config: a visible column's config gets its
            // DisplayIndex, a collapsed one gets -1, and a column whose visibility is Hidden
            // leaves its config unchanged.
            foreach (DataGridColumn item in ssDataGrid.Columns)
            {
                this.ViewModel.AllColumns.ForEach(configColumn =>
                {
                    if (configColumn.Header == item.Header.ToString() && item.Visibility == Visibility.Visible)
                    {
                        configColumn.Order = item.DisplayIndex;
                    }
                    else if (configColumn.Header == item.Header.ToString() && item.Visibility == Visibility.Collapsed)
                    {
                        configColumn.Order = -1;
                    }
                });
            }
        }

        private void ssDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's own sort; ordering is asked of the view
            // model, and a column whose SortMemberPath is not in fieldNameDic is not sorted at
            // all.
            e.Handled = true;
            string fieldName = e.Column.SortMemberPath;
            string realFieldName = string.Empty;
            int direction = 0;

            if (SdkConnection.Instance.fieldNameDic.ContainsKey(fieldName))
            {
                realFieldName = SdkConnection.Instance.fieldNameDic[fieldName];

                // The direction toggles: an ascending column turns descending, while an unsorted
                // or descending column turns ascending.
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                    this.sortedColumn = e.Column;
                    direction = (int)ListSortDirection.Descending;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                    this.sortedColumn = e.Column;
                    direction = (int)ListSortDirection.Ascending;
                }

                int firstRowIndexValue = 0;
                int displayRowCount = 0;
                // The first visible row and the row count are sent with the sort request together
                // with the mapped server field name.
                GetVisibleRowRange(ref firstRowIndexValue, ref displayRowCount);

                this.ViewModel.SetDataGridSort(realFieldName, direction, firstRowIndexValue, displayRowCount);
                this.ViewModel.SortFieldName = fieldName;
                // The property info for the sort field is read from the first row's type, so an
                // empty source leaves PropertyInfo as it was.
                if (this.ViewModel.StockDataSource.Count > 0)
                {
                    Type type = this.ViewModel.StockDataSource[0].GetType();
                    this.ViewModel.PropertyInfo = type.GetProperty(fieldName);
                }

                this.ViewModel.CurSortDirection = e.Column.SortDirection;
            }
        }

        /// <summary>
        /// datagrid 行选中事件
        /// </summary>
        private void ssDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // A negative index means the selection was cleared, and the quote stock is left
            // unchanged.
            if (this.ssDataGrid.SelectedIndex >= 0)
            {
                this.ChangeQuoteStock();
            }
        }

        private void ScrollResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Clears the scroll flag on the application's UI thread without waiting; the timer is
            // stopped so it fires once per scroll pause.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(ResetScrollChangedFlag), new object[] { });
            scrollResetTimer.Stop();
        }

        /// <summary>
        /// 点击一档价位按钮，弹出挂牌交易窗口
        /// </summary>
        private void OnePriceRectangle_TouchUp(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the row's Stock; with no Stock there nothing happens.
            Stock tempStock = (sender as HsButton).Tag as Stock;
            decimal onePrice = 0;
            if (tempStock != null)
            {
                if (this.BuySellFlag == "Buy")
                {
                    onePrice = tempStock.BuyOnePic;
                }
                else
                {
                    onePrice = tempStock.SellOnePic;
                }

                // A zero one-level price shows a message and opens no window; while
                // LoadingHelper.IsLock is set the tap does nothing at all.
                if (onePrice == 0 && !LoadingHelper.IsLock)
                {
                    HsMessageBox.Show(Application.Current.MainWindow, "无一档价位信息");
                    return;
                }
                if (!LoadingHelper.IsLock)
                {
                    // The trade window opens modally, owned by the main window, so this handler
                    // returns only after it closes.
                    Window win = new WinHangTrade(tempStock, BuySellFlag, true, 0, true, 0, null);
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取数据的起始行数和需要显示的行数
        /// </summary>
        private void GetVisibleRowRange(ref int visibleRowStartNum, ref int visibleRowNum)
        {
            // The first reference receives the start row index and the second the row count, both
            // worked out by the base class from the grid and its scroll viewer.
            GetRowData(ref visibleRowStartNum, ref visibleRowNum, this.ssDataGrid, this.DataGridScrollView);
        }

        /// <summary>
        /// 清空订阅股票，并退订
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            // The view model unsubscribes every displayed stock before the list is cleared, so
            // none stays subscribed after it leaves DisplayStocks.
            if (this.ViewModel.DisplayStocks != null)
            {
                this.ViewModel.UnSubScribeDisplayStocks(null);
                this.ViewModel.DisplayStocks.Clear();
            }
        }

        public void SetDisplayStocksAndSub()
        {
            int startRowNum = 0;
            int visibleRowNum = 0;
            int totalCount = this.ViewModel.StockDataSource.Count;

            GetVisibleRowRange(ref visibleRowNum, ref startRowNum);
            // Rows from the range returned by GetVisibleRowRange are added to DisplayStocks,
            // skipping indexes past the end of StockDataSource, then all of them are subscribed in
            // one call.
            for (int i = startRowNum; i < startRowNum + visibleRowNum; ++i)
            {
                if (i < totalCount)
                {
                    this.ViewModel.DisplayStocks.Add(this.ViewModel.StockDataSource[i]);
                }
            }

            this.ViewModel.SubScribeDisplayStocks();
        }

        /// <summary>
        /// 热键移动datagrid选中行及翻页
        /// </summary>
        /// <param name="value">按键信息</param>
        /// <param name="srcHandleID">来源句柄</param>
        public void DataGridHotKeyOperate(MarketKey value, string srcHandleID)
        {
            // Up and Down move the selection one row and scroll it into view; they stop at the
            // first and last rows.
            int validIndex = ssDataGrid.SelectedIndex;
            if (value.curKey == Key.Up)
            {
                if (validIndex > 0 && validIndex <= ssDataGrid.Items.Count - 1)
                {
                    ssDataGrid.SelectedIndex = validIndex - 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.Down)
            {
                if (validIndex >= 0 && validIndex < ssDataGrid.Items.Count - 1)
                {
                    ssDataGrid.SelectedIndex = validIndex + 1;
                    ssDataGrid.ScrollIntoView(ssDataGrid.SelectedItem);
                }
            }
            else if (value.curKey == Key.Prior)//向上翻页
            {
                // Rows per page is the grid height less its header divided by the row height,
                // rounded by Convert.ToInt32: with 462 px, a 22 px header and 22 px rows that is
                // 20.
                int num = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);

                if (this.DataGridScrollView != null)
                {
                    double tempVerticalOffset = this.DataGridScrollView.VerticalOffset - num;
                    // Page up from offset 35 by 20 scrolls to 15 and selects row 15; going below
                    // zero scrolls to the top and selects row 0. Nothing happens before the scroll
                    // viewer is found.
                    if (tempVerticalOffset < 0)
                    {
                        this.DataGridScrollView.ScrollToVerticalOffset(0);
                        this.ssDataGrid.SelectedIndex = 0;
                    }
                    else
                    {
                        this.DataGridScrollView.ScrollToVerticalOffset(tempVerticalOffset);
                        this.ssDataGrid.SelectedIndex = Convert.ToInt32(Math.Ceiling(tempVerticalOffset));
                    }
                }
            }
            else if (value.curKey == Key.Next)//向下翻页
            {
                int num = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);

                if (this.DataGridScrollView != null)
                {
                    // Page down adds one page to the offset and selects the row at the ceiling of
                    // the new offset, with no upper bound applied here.
                    double tempVerticalOffset = this.DataGridScrollView.VerticalOffset + num;

                    this.DataGridScrollView.ScrollToVerticalOffset(tempVerticalOffset);
                    this.ssDataGrid.SelectedIndex = Convert.ToInt32(Math.Ceiling(tempVerticalOffset));
                }
            }
        }
        #endregion

        /// <summary>
        /// 交易时段内按当前排序定时刷新
        /// </summary>
        private void RefreshSortInTradingTime()
        {
            // Re-sorting needs a sort direction, no scrolling in the last two seconds and no sort
            // already running on the view model.
            ListSortDirection? curDirection = this.ViewModel.CurSortDirection;
            if (curDirection.HasValue && !this.ViewModel.isScrollChanged && !this.ViewModel.isSortingNow)
            {
                // With no trade sections cached and no selected row, this run is skipped and the
                // next tick tries again.
                if (TradeSectList == null)
                {
                    if (this.ViewModel.DataGridSelectItem == null)
                    {
                        return;
                    }

                    // The part of HqTypeCode before the first '.' is matched with a market's
                    // FinanceMic, and that market's first HQTypeGroup gives the trade sections.
                    string financeMic = this.ViewModel.DataGridSelectItem.HqTypeCode.Split(new char[] { '.' }).First();
                    var marketNo = H5CommonData.MicMarketNoDic[financeMic];
                    foreach (MarketInfo market in SnapShotCaches.Instance.AllmarketList)
                    {
                        if (market.FinanceMic == financeMic)
                        {
                            TradeSectList = market.HQTypeGroup[0].TradeSectionGroup;
                            break;
                        }
                    }
                }

                // Now is turned into minutes after midnight, 10:35 giving 635, and a section
                // matches when OpenMin <= 635 <= CloseMin, both ends included.
                int nowMinutes = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
                bool inTradeSection = false;
                foreach (TradeSection section in TradeSectList)
                {
                    if (section.OpenMin <= nowMinutes && nowMinutes <= section.CloseMin)
                    {
                        inTradeSection = true;
                        break;
                    }
                }

                // Outside every trading section the timer tick does nothing.
                if (inTradeSection)
                {
                    int firstRowIndexValue = 0;
                    int displayRowCount = 0;
                    GetVisibleRowRange(ref firstRowIndexValue, ref displayRowCount);
                    // The stored SortFieldName is mapped again to the server name, and the sort is
                    // sent for the rows now on screen.
                    string realFieldName = SdkConnection.Instance.fieldNameDic[this.ViewModel.SortFieldName];
                    if (this.ViewModel.CurSortDirection == ListSortDirection.Ascending)
                    {
                        this.ViewModel.SetDataGridSort(realFieldName, (int)ListSortDirection.Ascending, firstRowIndexValue, displayRowCount);
                    }
                    else if (this.ViewModel.CurSortDirection == ListSortDirection.Descending)
                    {
                        this.ViewModel.SetDataGridSort(realFieldName, (int)ListSortDirection.Descending, firstRowIndexValue, displayRowCount);
                    }
                }
            }
        }

        private void ResetScrollChangedFlag()
        {
            // Lets the timed re-sort run again once scrolling has paused.
            this.ViewModel.isScrollChanged = false;
        }

        /// <summary>
        /// Row picked up by the last left press in the favourites grid; the mouse-up handler swaps
        /// it with the row selected as the drop target.
        /// </summary>
        public Stock DraggedItem;

        /// <summary>
        /// 注册自选股拖动排序相关事件
        /// </summary>
        public void RegeditOptional()
        {
            // Press is caught on the grid, while release and move are caught on the container
            // gd_datagrid, so drag tracking goes on when the pointer is not over a row.
            this.ssDataGrid.AllowDrop = true;
            this.ssDataGrid.PreviewMouseLeftButtonDown -= DataGrid_PreviewMouseLeftButtonDown;
            this.ssDataGrid.PreviewMouseLeftButtonDown += DataGrid_PreviewMouseLeftButtonDown;
            this.ssDataGrid.BeginningEdit -= DataGrid_BeginningEdit;
            this.ssDataGrid.BeginningEdit += DataGrid_BeginningEdit;
            this.ssDataGrid.CellEditEnding -= DataGrid_CellEditEnding;
            this.ssDataGrid.CellEditEnding += DataGrid_CellEditEnding;
            this.gd_datagrid.PreviewMouseLeftButtonUp -= Grid_PreviewMouseLeftButtonUp;
            this.gd_datagrid.PreviewMouseLeftButtonUp += Grid_PreviewMouseLeftButtonUp;
            this.gd_datagrid.MouseMove -= Grid_MouseMove;
            this.gd_datagrid.MouseMove += Grid_MouseMove;
        }

        /// <summary>
        /// 撤销自选股拖动排序相关事件
        /// </summary>
        public void UnRegeditOptional()
        {
            this.ssDataGrid.AllowDrop = false;
            this.ssDataGrid.PreviewMouseLeftButtonDown -= DataGrid_PreviewMouseLeftButtonDown;
            this.ssDataGrid.BeginningEdit -= DataGrid_BeginningEdit;
            this.ssDataGrid.CellEditEnding -= DataGrid_CellEditEnding;
            this.gd_datagrid.PreviewMouseLeftButtonUp -= Grid_PreviewMouseLeftButtonUp;
            this.gd_datagrid.MouseMove -= Grid_MouseMove;
        }

        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press while a cell is being edited does not start a drag.
            if (IsEditing)
            {
                return;
            }

            Point point = e.GetPosition(this.ssDataGrid);
            // The row under the pointer is looked up; a press outside a row or on a row in edit
            // mode does not start a drag.
            DataGridRow dgr = UICommerHelp.TryFindFromPoint<DataGridRow>(sender as UIElement, point);

            if (dgr == null || dgr.IsEditing) return;
            IsDragging = true;
            DraggedItem = dgr.Item as Stock;
        }

        private DataGridRow GetDataGridRow(int index)
        {
            // Returns null until the item container generator has finished; ContainerFromIndex
            // itself yields null for rows that have no container.
            if (this.ssDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return this.ssDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Set by BeginningEdit and cleared by CellEditEnding; while true, drags neither start nor
        /// finish.
        /// </summary>
        private bool _isEditing = false;
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                _isEditing = value;
            }
        }

        /// <summary>
        /// True from a left press on a row until StopDragging; the mouse-move and mouse-up handlers
        /// act only while it is set.
        /// </summary>
        private bool _isDragging = false;
        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            set
            {
                _isDragging = value;
            }
        }

        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting a cell edit ends any drag and hides the drag popup.
            IsEditing = true;
            if (IsDragging)
            {
                this.StopDragging();
            }
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }

        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dragged row is dropped on the row now selected, which Grid_MouseMove keeps under
            // the pointer.
            if (!IsDragging || IsEditing) return;

            if (this.ssDataGrid.Items.Count == 0)
            {
                return;
            }
            Stock stock = ssDataGrid.SelectedItem as Stock;

            if (stock != null)
            {
                if (DraggedItem != stock)
                {
                    // Move, then Remove and Insert swap the two rows: with A,B,C,D and A dropped
                    // on C, Move gives B,C,A,D, removing C gives B,A,D, and inserting C at 0 gives
                    // C,B,A,D.
                    int removedIdx = this.ViewModel.StockDataSource.IndexOf(DraggedItem);
                    int targetIdx = this.ViewModel.StockDataSource.IndexOf(stock);

                    this.ViewModel.StockDataSource.Move(removedIdx, targetIdx);
                    this.ViewModel.StockDataSource.Remove(stock);
                    this.ViewModel.StockDataSource.Insert(removedIdx, stock);

                    // The pre-sort copy is reset to the new order so that later cancelled sorts go
                    // back to it.
                    this.ViewModel.SortDataGridSource();
                    this.ViewModel.ResetStockSourceBefSort(this.ViewModel.StockSourceBefSort, this.ViewModel.StockDataSource);
                    //保存排序
                    if (Database.OptionStockList.ContainsKey(optionalName))
                    {
                        // In a favourites list the saved list takes the same order and is written
                        // back to the file.
                        this.ViewModel.ResetStockSourceBefSort(Database.OptionStockList[optionalName], this.ViewModel.StockDataSource);
                        XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                    }
                }
            }

            // A selection is kept after a drop, falling back to the first row.
            if (ssDataGrid.SelectedIndex < 0)
            {
                ssDataGrid.SelectedIndex = 0;
            }
            StopDragging();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging with the button still held opens the popup once with the dragged product's
            // name, then moves it with the pointer.
            if (IsDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                if (!popup1.IsOpen)
                {
                    if (DraggedItem != null)
                    {
                        this.ViewModel.PopupText = DraggedItem.ProdName;
                    }
                    popup1.IsOpen = true;
                }

                //获取popup的渲染大小
                Size popupSize = new Size(popup1.ActualWidth, popup1.ActualHeight);
                // The popup is placed at the pointer position within this control, sized to its
                // own rendered size.
                popup1.PlacementRectangle = new Rect(e.GetPosition(this), popupSize);

                Point point = e.GetPosition(this.ssDataGrid);
                // The row under the pointer is selected, so the selection marks the drop target
                // when the button is released.
                DataGridRow dgr = UICommerHelp.TryFindFromPoint<DataGridRow>(this.ssDataGrid, point);
                if (dgr != null)
                {
                    this.ssDataGrid.SelectedItem = dgr.Item;
                }
            }
        }

        private void StopDragging()
        {
            // Hides the popup; DraggedItem is kept until the next press replaces it.
            IsDragging = false;
            popup1.IsOpen = false;
        }

        private void MarketDatagridBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double didh = this.ssDataGrid.ActualHeight;

            double availHeight = didh - this.ssDataGrid.ColumnHeaderHeight;
            // Rows are sized to fill the height exactly at about 22 px each: 500 px less a 30 px
            // header leaves 470, which gives 21 rows of about 22.38 px.
            int number = System.Convert.ToInt32(Math.Floor(availHeight / 22.0));
            // When under one row fits, row height and the visible row count keep their old values.
            if (number > 0)
            {
                this.ssDataGrid.RowHeight = availHeight / number;
                datagridViewDispayNum = number;
            }
        }

        /// <summary>
        /// 移动datagrid选中项
        /// </summary>
        public double? MoveColumn(double rate, Key key)
        {
            // Hands the grid and its scroll viewer to the base MoveColumn and returns its result
            // unchanged.
            return this.MoveColumn(rate, key, this.ssDataGrid, this.DataGridScrollView);
        }
    }
}
