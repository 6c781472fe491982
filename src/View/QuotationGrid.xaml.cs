/*
 * Builds the quotation screen: a tab strip of market, plate or block tabs plus a favourites tab,
 * and a product grid (quote_datagrid) that shows the products of whichever tab is selected and
 * subscribes them for display. Selecting a tab, whether by the user, by a drop-down inside a tab,
 * or by code that calls MarketMenu_SelectionChanged directly, unsubscribes the old rows, rebuilds
 * the grid source and subscribes the new rows. Loaded does the one-time setup, and ShowGridEvent
 * and HideGridEvent subscribe and release the event aggregator, grid events and displayed stocks
 * as the view is switched in and out. The view also passes quick buy and sell prices to registered
 * handlers, runs the grid's right-click commands, and drives an external horizontal scroll bar
 * tied to the grid's inner ScrollViewer. When the tab strip is wider than the space it has, it
 * pages the tabs left and right.
 */
using CBGEX.Controls.BizHelper;
using CBGEX.Controls.CONST;
using CBGEX.Controls.UIHelp;
using Hundsun.Framework.H5Service;
using DB.Database;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.View;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Core;
using Microsoft.Win32;
using COM.Layout;
using COM.Model;
using COM.Util;
using COM.XmlOperate;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CBGEX.Controls;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// 行情主界面
    /// </summary>
    public partial class QuotationGrid : QuotationBase, IHandle<List<string>>, IHandle<MarketKey> ,IHandle<bool>
    {
        /// <summary>
        /// Width of one end button of the external scroll bar. It defaults to 24 and is replaced in
        /// InitialOutHorizontalScroll by the increase button's measured width plus 6. The track
        /// click handler subtracts it twice to get the usable track length.
        /// </summary>
        private double HorizontalSmallBtnWidth = 24;
        /// <summary>
        ///  市场菜单的容器
        /// </summary>
        private ScrollViewer DataGridScrollView;

        /// <summary>
        /// 滚动条的滑轨
        /// </summary>
        private Track track = null;

        /// <summary>
        /// 看盘与版块菜单的宽度
        /// </summary>
        private double MenuMaxWidth;

        /// <summary>
        /// 看盘与版块菜单 中第一个显示按钮的index
        /// </summary>
        private int IndexShow = 0;

        /// <summary>
        /// 界面数据源
        /// </summary>
        public QuotationGridViewModel ViewModel
        {
            // Returns null when the DataContext is not a QuotationGridViewModel; every member here
            // dereferences it, so the view expects the view model set in the constructor.
            get { return this.DataContext as QuotationGridViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// 行情主界面
        /// </summary>
        /// <param name="quotaTypeName"></param>
        public QuotationGrid(string quotaTypeName, int menuId)
        {
            // The view model and its MenuId are set before InitializeComponent, so the DataContext
            // already exists when the XAML content is built. ChangeColumnHeader and QuotaTypeName
            // come after it because they need quote_datagrid, which InitializeComponent creates.
            ViewModel = new QuotationGridViewModel();
            ViewModel.MenuId = menuId;
            InitializeComponent();
            ViewModel.ChangeColumnHeader(quotaTypeName);
            quote_datagrid.QuotaTypeName = quotaTypeName;
        }

        //买入操作
        private event Action<decimal> onBuyClick;
        /// <summary>
        /// The public events only forward to private backing events, so ShowQuickEntrust can
        /// null-check and invoke onBuyClick and onSellClick directly.
        /// </summary>
        public event Action<decimal> OnBuyClick { add { onBuyClick += value; } remove { onBuyClick -= value; } }
        private event Action<decimal> onSellClick;
        public event Action<decimal> OnSellClick { add { onSellClick += value; } remove { onSellClick -= value; } }


        /// <summary>
        /// Removing each delegate before adding it keeps a handler subscribed once even when this
        /// is called repeatedly with the same delegates; removing one that is not subscribed does
        /// nothing.
        /// </summary>
        public override void RegeditQuickBuySell(Action<decimal> quickBuy, Action<decimal> quickSell)
        {
            OnBuyClick -= quickBuy;
            OnBuyClick += quickBuy;
            OnSellClick -= quickSell;
            OnSellClick += quickSell;
        }

        /// <summary>
        /// 界面切过来时订阅行情
        /// </summary>
        public void SubscribeIHandle()
        {
            // While subscribed, the aggregator delivers messages to the three IHandle
            // implementations at the end of the class; ShowGridEvent calls this, and HideGridEvent
            // undoes it through UnSubscribeIHandle.
            UcfContext.EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// 界面切走时取消订阅行情
        /// </summary>
        public void UnSubscribeIHandle()
        {
            UcfContext.EventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// 初始化看盘与版块菜单
        /// </summary>
        public override void InitialMarketMenu()
        {
            UcfContext.LogInfo("加载行情主界面InitialMarketMenu");
            // The menu is rebuilt from scratch, so this can run again without duplicating tabs.
            // The all-markets tab always comes first, and its caption is compared with the same
            // m_MarketCodeName entry in MarketMenu_SelectionChanged to choose the "ALL" source.
            MarketMenu.Items.Clear();

            #region 看盘菜单

            ListBoxItem item_All = new ListBoxItem();
            item_All.Content = SdkConnection.Instance.m_MarketCodeName["ALLMARKET"];
            item_All.Style = FindResource("simpleItemStyle") as Style;
            item_All.Margin = new Thickness(0, 0, 0, 0);
            MarketMenu.Items.Add(item_All);

            #endregion

            #region 版块菜单

            // Without blocks, tabs come from plateDic. A lone plate is expanded into one simple
            // tab per sub-entry; with several plates each plate gets one tab, and a plate with no
            // sub-entries gets none.
            if (CBGEXConfig.UseBlock == false)
            {
                if (ViewModel.plateDic.Count == 1)
                {
                    var firstkeyvalue = ViewModel.plateDic.FirstOrDefault();
                    var subDic = firstkeyvalue.Value;
                    List<string> subKeyList = new List<string>(subDic.Keys);
                    // Sorting the keys gives the expanded tabs a fixed order by key rather than
                    // the dictionary's enumeration order.
                    subKeyList.Sort();
                    foreach (var subitemKey in subKeyList)
                    {
                        string subitemvalue = subDic[subitemKey];
                        ListBoxItem lbi = new ListBoxItem();
                        lbi.Content = subitemvalue;
                        lbi.MinWidth = 100;//不设置最小100会报错
                        // A simple tab carries its key as a string Tag.
                        // MarketMenu_SelectionChanged passes Tag.ToString() on as the code type,
                        // and SetSelectMenuItem matches it against snapshotList keys.
                        lbi.Tag = subitemKey;
                        lbi.Style = FindResource("simpleItemStyle") as Style;
                        lbi.Margin = new Thickness(1, 0, 0, 0);
                        MarketMenu.Items.Add(lbi);
                    }
                }
                else
                {
                    foreach (var pair in ViewModel.plateDic)
                    {
                        ListBoxItem lbi = new ListBoxItem();
                        string codetype = SnapShotCaches.Instance.GetMarketName(pair.Key);
                        var subdic = pair.Value;
                        // A plate with more than one sub-entry becomes a rich tab. Its Tag
                        // dictionary maps the plate key to the market name and each sub-key to its
                        // name. For example, plate "A" with {"A1":"x","A2":"y"} gives {A: market
                        // name, A1: x, A2: y}, and the caption starts as the market name. A
                        // sub-key equal to the plate key would make Add throw.
                        if (subdic.Count > 1)
                        {
                            var subTag = new Dictionary<string, string>();
                            subTag.Add(pair.Key, codetype);
                            foreach (var item in subdic)
                            {
                                subTag.Add(item.Key, item.Value);
                            }
                            lbi.Content = codetype;
                            lbi.MinWidth = 100;//不设置最小100会报错
                            lbi.Tag = subTag;
                            lbi.Style = FindResource("richItemStyle") as Style;
                            lbi.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(lbi);
                        }
                        else if (subdic.Count == 1)
                        {
                            // A plate with exactly one sub-entry gets a simple tab captioned with
                            // the market name and tagged with the plate key, not the sub-key.
                            var subitem = new ListBoxItem();
                            subitem.Content = codetype;
                            subitem.MinWidth = 100;//不设置最小100会报错
                            subitem.Tag = pair.Key;
                            subitem.Style = FindResource("simpleItemStyle") as Style;
                            subitem.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(subitem);
                        }
                    }
                }
            }
            else
            {
                // With blocks, the GB_BlockDic entries whose first item names a market in
                // MarketList are collected in MarketList order. Each becomes a BlockItemCtrl that
                // is given the list box and the selection handler, and is added as the item
                // itself.
                List<Tuple<string, BlockInfo>> lst = new List<Tuple<string, BlockInfo>>();
                foreach (string item in ViewModel.MarketList)
                {
                    foreach (Tuple<string, BlockInfo> item1 in XmlGlobal.GB_BlockDic)
                    {
                        if (item1.Item1 == item)
                        {
                            lst.Add(item1);
                        }
                    }
                }
                foreach (Tuple<string, BlockInfo> item in lst)
                {
                    BlockItemCtrl bc = new BlockItemCtrl(MarketMenu, MarketMenu_SelectionChanged, item.Item2);
                    MarketMenu.Items.Add(bc);
                }
            }

            #endregion

            #region 自选菜单
            // Favourites tab: its caption is the first group name when any group exists. Otherwise
            // Content stays null, which MarketMenu_SelectionChanged treats as nothing to load. Its
            // Tag is bound to OptionalTabItems on the DataContext, and other handlers recognise
            // this tab by its Tag being an ObservableCollection<string>.
            ListBoxItem item_Optional = new ListBoxItem();
            if (Database.OptionStockList.Count > 0)
            {
                item_Optional.Content = Database.OptionStockList.Keys.First();
            }
            //菜单数据根据绑定获得
            Binding mItemsBinding = new Binding("OptionalTabItems");
            item_Optional.SetBinding(ListBoxItem.TagProperty, mItemsBinding);
            item_Optional.Style = FindResource("OptionalItemStyle") as Style;
            item_Optional.Margin = new Thickness(1, 0, 0, 0);
            MarketMenu.Items.Add(item_Optional);
            #endregion

            // Detaching before attaching keeps a single handler across repeated rebuilds of the
            // menu.
            MarketMenu.SelectionChanged -= MarketMenu_SelectionChanged;
            MarketMenu.SelectionChanged += MarketMenu_SelectionChanged;

            // Selects the all-markets tab; through the handler just attached, this loads its
            // products into the grid.
            MarketMenu.SelectedIndex = 0;
        }

        /// <summary>
        /// 初始化行情
        /// </summary>
        /// <param name="MenuId"></param>
        public override void InitialQuotationData(int MenuId)
        {
            ViewModel.InitialQuotationData(MenuId);
        }

        /// <summary>
        /// 设置当前数据源
        /// </summary>
        public void SetCurrentSourceData()
        {
            ViewModel.SetCurrentSourceData();
        }
        /// <summary>
        /// Needs both a current quote stock and a selected grid row. A buy prices against the row's
        /// OfferGroup and a sell against its BidGroup; each also passes the last price and the
        /// previous close to PriceHelper. Any other entrust type is handled as a buy.
        /// </summary>
        private void ShowQuickEntrust(EntrustType entrustType)
        {
            // Shows the NoCode message from the message table and stops.
            if (null == Database.QuoteStock)
            {
                HsMessageBox.Show(Application.Current.MainWindow, XmlGlobal.GB_MessageBoxDic["NoCode"]);
                return;
            }
            Stock stock = quote_datagrid.GetDatagridSelectItem();
            if (null == stock)
            {
                return;
            }
            switch (entrustType)
            {
                case EntrustType.Buyin:
                    decimal buyprice = PriceHelper.GetPrice(stock.OfferGroup, EntrustType.Buyin, new[] { stock.LastPx, stock.PreclosePrice });
                    // The price is only delivered when a handler is registered, normally through
                    // RegeditQuickBuySell; otherwise it is computed and dropped.
                    if (onBuyClick != null)
                    {
                        onBuyClick(buyprice);
                    }
                    break;
                case EntrustType.Sellout:
                    decimal sellprice = PriceHelper.GetPrice(stock.BidGroup, EntrustType.Sellout, new[] { stock.LastPx, stock.PreclosePrice });
                    if (onSellClick != null)
                    {
                        onSellClick(sellprice);
                    }
                    break;
                default:
                    decimal price = PriceHelper.GetPrice(stock.OfferGroup, EntrustType.Buyin, new[] { stock.LastPx, stock.PreclosePrice });
                    if (onBuyClick != null)
                    {
                        onBuyClick(price);
                    }
                    break;

            }
        }

        /// <summary>
        /// 数据改变
        /// </summary>
        /// <param name="quoteStock"></param>
        public void UpdateQuoteStock(CCERStock quoteStock)
        {
            // A product is looked up in AllStockList by both HqTypeCode and ProdCode. When it is
            // known, the menu is switched to the tab holding it, and its row is selected only if
            // such a tab was found. An unknown or null product puts the grid on row 0 and calls
            // ChangeQuoteStock instead.
            if (quoteStock != null)
            {
                CCERStock stock = Database.AllStockList.FirstOrDefault(q => q.HqTypeCode == quoteStock.HqTypeCode && q.ProdCode == quoteStock.ProdCode);
                if (stock != null)
                {
                    
                    // SetSelectMenuItem returns false when no snapshot list holds the product; the
                    // grid selection is then left as it was.
                    if (SetSelectMenuItem(quoteStock))
                    {
                        SetDatagridSelectItem(quoteStock);
                    }
                }
                else
                {
                    quote_datagrid.SetDataGridIndex(0);
                    quote_datagrid.ChangeQuoteStock();
                }
            }
            else
            {
                quote_datagrid.SetDataGridIndex(0);
                quote_datagrid.ChangeQuoteStock();
            }
        }

        /// <summary>
        /// 设置需要选中的商品为第0行
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(CCERStock stock)
        {
            quote_datagrid.SetDatagridSelectItem(stock);
        }
        /// <summary>
        /// 设置需要选中的菜单
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public bool SetSelectMenuItem(Stock stock)
        {
            // First finds the key of the first snapshotList entry whose list contains the product.
            // Then the first tab that owns that key is selected: a rich tab whose Tag dictionary
            // holds it, or a simple tab whose Tag string equals it. Returns true whenever a key
            // was found, even if no tab matched.
            bool is_switch = false;
            string marketDataTag = string.Empty; 
            foreach (var item in ViewModel.snapshotList)
            {
                if (item.Value.Contains(stock))
                {
                    marketDataTag = item.Key;
                    break;
                }
            }

            // An empty key means no snapshot list holds the product, so no tab is touched and
            // false is returned.
            if (marketDataTag != string.Empty)//通过选中菜单改变
            {
                is_switch = true;
                bool isChange = false;
                foreach (ListBoxItem subItem in MarketMenu.Items)
                {
                    if (subItem.Tag != null)
                    {
                        if (subItem.Tag is Dictionary<string, string>)
                        {
                            var subTag = subItem.Tag as Dictionary<string, string>;
                            if (subTag.ContainsKey(marketDataTag))
                            {
                                // Rescans the menu for the first tab whose dictionary holds the
                                // key, which is the rich tab just found. Its caption becomes that
                                // key's display name, so MarketMenu_SelectionChanged will map the
                                // caption back to this key.
                                foreach (var subitem in MarketMenu.Items)
                                {
                                    ListBoxItem downItem = subitem as ListBoxItem;
                                    var downTag = downItem.Tag as Dictionary<string, string>;
                                    if (downTag != null && downTag.ContainsKey(marketDataTag))
                                    {
                                        
                                        downItem.Content = downTag[marketDataTag];
                                        // Reassigning the item that is already selected raises no
                                        // SelectionChanged, so the handler is called directly to
                                        // reload under the new caption. It reads only the sender,
                                        // so a null argument is fine.
                                        if (MarketMenu.SelectedItem == downItem)
                                        {
                                            MarketMenu_SelectionChanged(MarketMenu, null);
                                        }
                                        else
                                        {
                                            // isChange records that a different rich tab was
                                            // selected, which stops the reset below.
                                            MarketMenu.SelectedItem=downItem;
                                            isChange = true;
                                        }
                                        
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        else if (subItem.Tag.ToString() == marketDataTag)
                        {
                            MarketMenu.SelectedItem = subItem;
                            break;
                        }
                    }
                }

                // When no rich tab was switched and the selected tab's Tag is a non-empty string
                // collection (only the favourites tab's bound list qualifies, since dictionaries
                // and strings are not ICollection<string>), selection moves back to the
                // all-markets tab.
                if (!isChange && MarketMenu.SelectedItem!=null)
                {
                    var dic = (MarketMenu.SelectedItem as ListBoxItem).Tag as ICollection<string>;
                    if (dic != null && dic.Count > 0)
                    {
                        MarketMenu.SelectedIndex = 0; 
                    }
                }
            }
            return is_switch;
        }

        /// <summary>
        /// Order matters: grid events are registered before the current quote stock is reselected,
        /// and the displayed rows are subscribed last, once the tab and row are settled.
        /// </summary>
        public void ShowQuotationPlugin()
        {
            quote_datagrid.RegeditDataGridEvent();
            UpdateQuoteStock(Database.QuoteStock);
            quote_datagrid.ViewModel.SubScribeDisplayStocks();
        }

        public override ConfigGroup GetConfigGroup()
        {
            return ViewModel.QuotationCol;
        }
        /// <summary>
        /// 初始化横向滚动条，隐藏原有滚动条
        /// </summary>
        private void InitialOutHorizontalScroll()
        {
            // The grid's inner ScrollViewer named DG_ScrollViewer drives the external bar. If it
            // is not found, nothing is wired and DataGridScrollView stays null, which
            // QuoteScroll_Scroll checks for.
            DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(quote_datagrid, "DG_ScrollViewer");
            if (DataGridScrollView == null)
            {
                return;
            }
            // The inner horizontal bar is hidden because QuoteScroll takes its place.
            DataGridScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // One-way bindings make QuoteScroll follow the grid: Maximum tracks ScrollableWidth
            // and Value tracks HorizontalOffset. The other direction is done by hand in
            // QuoteScroll_Scroll, the track handler and the arrow hotkeys.
            Binding _gridScrollBinding = new Binding();
            _gridScrollBinding.Source = DataGridScrollView;
            _gridScrollBinding.Path = new PropertyPath("ScrollableWidth");
            _gridScrollBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(QuoteScroll, ScrollBar.MaximumProperty, _gridScrollBinding);

            Binding _gridScrollBinding2 = new Binding();
            _gridScrollBinding2.Source = DataGridScrollView;
            _gridScrollBinding2.Path = new PropertyPath("HorizontalOffset");
            _gridScrollBinding2.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(QuoteScroll, ScrollBar.ValueProperty, _gridScrollBinding2);

            // If the increase button has not been measured yet, its ActualWidth is 0 and the
            // stored width becomes 6.
            RepeatButton repBtn = TreeHelper.FindChild<RepeatButton>(QuoteScroll, "HorizontalSmallIncrease");
            if (repBtn != null)
            {
                HorizontalSmallBtnWidth = repBtn.ActualWidth + 6;
            }

            // Hooking the track's preview mouse-down lets a click on the bare track jump straight
            // to that position (see QuoteScrollTrack_PreviewMouseDown).
            track = TreeHelper.FindChild<Track>(QuoteScroll, "PART_Track");
            if (track != null)
            {
                track.PreviewMouseDown -= QuoteScrollTrack_PreviewMouseDown;
                track.PreviewMouseDown += QuoteScrollTrack_PreviewMouseDown;
            }

        }

        #region 事件响应

        private void ShowWinSample()
        {
            // Shown modally. GetDisplayColumns is queued on the dispatcher after the dialog
            // closes, so it runs once the current dispatcher work has finished and picks up the
            // column choices made in the dialog.
            Window sam = new WindowSample(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            sam.Owner = Application.Current.MainWindow;
            sam.ShowDialog();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                quote_datagrid.GetDisplayColumns();
            }));
        }

        private void ShowQuotaSet()
        {
            // Same pattern as ShowWinSample, with the QuotaSetting dialog on the ssDataGrid column
            // config.
            QuotaSetting qs = new QuotaSetting(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            qs.Owner = Application.Current.MainWindow;
            qs.ShowDialog();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                quote_datagrid.GetDisplayColumns();
            }));
        }

        private void DoButtonClick(RepeatButton targetBt)
        {
            // Clicks the given repeat button through its UI Automation invoke pattern, which
            // raises its Click as a real click would.
            var rbAutoPeer = new RepeatButtonAutomationPeer(targetBt);
            var provider = rbAutoPeer.GetPattern(PatternInterface.Invoke) as System.Windows.Automation.Provider.IInvokeProvider;
            provider.Invoke();
        }

        /// <summary>
        /// 横向滚动条滚动过程代码
        /// </summary>
        /// <param name="sender"></param><param name="e"></param>
        private void QuoteScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (DataGridScrollView == null)
            {
                return;
            }
            // Moves the grid to the bar's value. The one-way binding then echoes the new
            // HorizontalOffset back into QuoteScroll.Value.
            DataGridScrollView.ScrollToHorizontalOffset(QuoteScroll.Value);
        }

        /// <summary>
        /// onclick事件，打开个性化配置界面
        /// </summary>
        /// <param name="sender"></param>当前组件
        /// <param name="e"></param>
        public void setColumn_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as ShowWinSample: a modal column dialog, then a queued reload of the
            // displayed columns.
            Window sam = new WindowSample(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            sam.Owner = Application.Current.MainWindow;
            sam.ShowDialog();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                quote_datagrid.GetDisplayColumns();
            }));
        }

        /// <summary>
        /// 列表右键菜单点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void datagridMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked item's Tag string; the items and tags come from the
            // dictionary given to InitialContextMenu in QuotationPlugin_Loaded. The three chart
            // entries only set CurPanelId (1, 2 or 3) and CurPluginId 1003 on the current layout
            // here.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.Tag.ToString() == "ChartTime")
            {
                LayoutOperation.CurLayout.CurPanelId = 1;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (menuItem.Tag.ToString() == "KLine")
            {
                LayoutOperation.CurLayout.CurPanelId = 2;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (menuItem.Tag.ToString() == "BasicData")
            {
                LayoutOperation.CurLayout.CurPanelId = 3;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (menuItem.Tag.ToString() == "MyOption")
            {
                // Toggles the selected product in the configured favourites group, then writes all
                // groups out through SaveOptionalStock.
                addToCustomQuotation();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
            }
            else if (menuItem.Tag.ToString() == "ExportFile")
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                // The selected tab's caption becomes the default file name.
                string content = Convert.ToString((MarketMenu.SelectedItem as ListBoxItem).Content);
                // The default file name is the selected tab's caption, or QuoteExport when the
                // caption is empty or missing (a favourites tab built before any group).
                saveDialog.FileName = content == string.Empty ? "QuoteExport" : content;
                // The filter has three entries: both Excel extensions together, .xlsx only, and
                // .xls only.
                saveDialog.Filter = "Excel文件 | *.xlsx; *.xls | Excel_xlsx格式文件(*.xlsx) | *.xlsx | Excel_xls格式文件(*.xls) | *.xls";
                if (saveDialog.ShowDialog() == true)
                {
                    // SaveToExcel gets the full chosen path, the bare name without extension, and
                    // a copy of the rows currently in StockDataSource.
                    string fileName = Path.GetFileNameWithoutExtension(saveDialog.SafeFileName);//不带后缀的文件名
                    ViewModel.SaveToExcel(saveDialog.FileName, fileName, new List<Stock>(quote_datagrid.ViewModel.StockDataSource));
                }
            }
            else if (menuItem.Tag.ToString() == "QuickBuy")
            {
                ShowQuickEntrust(EntrustType.Buyin);
            }
            else if (menuItem.Tag.ToString() == "QuickSell")
            {
                ShowQuickEntrust(EntrustType.Sellout);
            }
            else if (menuItem.Tag.ToString() == "CellSetting")
            {
                ShowWinSample();
            }
            else if (menuItem.Tag.ToString() == "DeleteOption")
            {
                // In a favourite group's tab the product leaves the group shown (and its rows);
                // elsewhere it leaves the configured group.
                if (!string.IsNullOrEmpty(quote_datagrid.optionalName))
                {
                    quote_datagrid.DeleteOptionalStock();
                    return;
                }
                // Outside a favourite group's tab this goes through addToCustomQuotation, which
                // removes the product when it is already in the configured group and appends it
                // otherwise, then saves.
                addToCustomQuotation();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
            }
            else if (menuItem.Tag.ToString() == "QuoteSet")
            {
                ShowQuotaSet();
            }
        }

        //自选相关操作
        public void addToCustomQuotation()
        {

            // The selected row is deep-copied through XML, so the group holds its own object
            // rather than the grid's row; a null copy ends the method.
            CCERStock item = GlobalData.DeepCopyByXml(quote_datagrid.GetDatagridSelectItem());
             if (item == null)
                return;
            // The group name comes from the StrOptional app setting. When no group of that name
            // exists, nothing changes.
            string cusName = ConfigurationManager.AppSettings["StrOptional"];
            if (Database.OptionStockList.ContainsKey(cusName))
            {
                // Toggle by ProdCode only. A match is removed and the method returns at once, so
                // the list is never enumerated after it changes. For example, selecting X when the
                // group holds X removes X, and selecting Y appends a copy of Y.
                foreach (CCERStock info in Database.OptionStockList[cusName])
                {
                    if (info.ProdCode == item.ProdCode)
                    {
                        Database.OptionStockList[cusName].Remove(info);
                        return;
                    }
                }
                Database.OptionStockList[cusName].Add(item);
            }
        }

        #region 看盘与版块相关
        #region 菜单项选中事件


        /// <summary>
        /// 看盘与版块菜单项的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Several callers invoke this directly with null event args; it reads only the sender,
            // which must be the HsListBox. It clears and unsubscribes the current rows, picks the
            // new source from the tab's Tag and caption, rebuilds StockDataSource, and subscribes
            // the new rows.
            UcfContext.LogInfo("加载行情主界面MarketMenu_SelectionChanged");
            ListBoxItem menu = (sender as HsListBox).SelectedItem as ListBoxItem;
            if (menu == null ||menu.Content ==null)
            {
                return;
            }
            // The caption decides the favourites mode. When it names a favourite group, the grid
            // allows dragging; any other caption turns dragging off.
            string header = menu.Content.ToString();
            //如果选中的是自选 开启自选行情刷新
            if (Database.OptionStockList.Keys.Contains(header))
            {
                OptionalOperate(true);
            }
            else
            {
                OptionalOperate(false);
            }

            // codeType is resolved from the tab's Tag. For a rich tab it is the key whose name
            // equals the caption (caption "y" gives "A2"; the market-name caption gives the plate
            // key), and a caption with no match leaves a null key. A simple tab gives its Tag
            // string, and the favourites tab leaves it empty.
            string codeType = string.Empty;
            if (menu.Tag != null)
            {
                if (menu.Tag is Dictionary<string, string>)
                {
                    var dic = menu.Tag as Dictionary<string, string>;
                    codeType = dic.Where(q => q.Value == header).FirstOrDefault().Key;
                }
                else if (!(menu.Tag is ObservableCollection<string>))
                {
                    codeType = menu.Tag.ToString();
                }
                // Only under main menu 11116, the grid's columns are swapped to the config of the
                // menu id that GetMenuIdByTypeCode finds for the code type. This is queued on the
                // dispatcher and skipped when the lookup returns -1.
                if (Database.CurMainMenuID == 11116)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        int id = GetMenuIdByTypeCode(codeType);
                        if (id != -1)
                        {
                            ViewModel.SetConfigGroupByMenuId(id);
                            quote_datagrid.SetAllColumns(ViewModel.QuotationCol.GetDatagrid("ssDataGrid").LstCols);
                            quote_datagrid.GetDisplayColumns();
                        }
                    }));
                }
            }
            // The old rows are cleared and unsubscribed before the source is replaced;
            // SetDisplayStocksAndSub at the end subscribes the new rows.
            quote_datagrid.ClearDisplayStockAndUnsub();
            // Block tab: each member's market code is cut at the first '.' ("M.X" gives "M"), and
            // the member is looked up by ProdCode in that market's list. Members not found are
            // skipped, and optionalName is left unchanged in this branch.
            if (menu.Tag is List<BlockMber>)
            {
                var blockmbers = menu.Tag as List<BlockMber>;
                List<CCERStock> stockList = new List<CCERStock>();
                foreach (var item in blockmbers)
                {
                    string marketCode = item.marketCode.Split('.').First();
                    var stock = ViewModel.marketStockList[marketCode].FirstOrDefault(q => q.ProdCode == item.code);
                    if (stock != null)
                    {
                        stockList.Add(stock);
                    }
                }
                quote_datagrid.ViewModel.StockSourceBefSort = stockList;

            }
            else if (header.Equals(SdkConnection.Instance.m_MarketCodeName["ALLMARKET"]))
            {
                // The all-markets tab asks for the "ALL" selection and clears optionalName, so
                // DeleteOption then acts on the configured group.
                quote_datagrid.ViewModel.StockSourceBefSort = ViewModel.SelectStockCodeList("ALL", "");
                quote_datagrid.optionalName = string.Empty;
            }
            else
            {
                // optionalName holds the favourite group being shown, or is empty; the
                // DeleteOption command checks it to decide which group loses the product.
                if (Database.OptionStockList.ContainsKey(header))
                {
                    quote_datagrid.optionalName = header;
                }
                else
                {
                    quote_datagrid.optionalName = string.Empty;
                }
                quote_datagrid.ViewModel.StockSourceBefSort = ViewModel.SelectStockCodeList(header, codeType);
            }
            UcfContext.LogInfo("主行情版块商品个数：" + quote_datagrid.ViewModel.StockSourceBefSort.Count + "个商品");
            // StockDataSource is built from StockSourceBefSort; when it ends up empty,
            // ChangeQuoteStock is called before subscribing.
            quote_datagrid.ViewModel.CreateSourceData();//根据需求的主板块类型，生成源数据

            if (quote_datagrid.ViewModel.StockDataSource.Count == 0)//没数据
            {
                quote_datagrid.ChangeQuoteStock();
            }
            quote_datagrid.SetDisplayStocksAndSub();
        }
        #endregion

        /// <summary>
        /// 自选板块操作
        /// </summary>
        /// <param name="is_optional">板块选中状态</param>
        private void OptionalOperate(bool is_optional)
        {
            // Dragging rows is allowed only while a favourite group is shown.
            if (is_optional)
            {
                quote_datagrid.RegeditOptional();//设置为可拖动
            }
            else
            {
                quote_datagrid.UnRegeditOptional();//设置为不可拖动
            }
        }

        /// <summary>
        /// splitbutton选项变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event. Marking it handled keeps the
            // drop-down's change from reaching MarketMenu as if a tab had been selected.
            e.Handled = true;
            var splitBt = sender as HsSplitButton;
            if (splitBt.SelectedItem == null)
            {
                return;
            }
            // The chosen name is mapped back to its key through the button's Tag, which must be a
            // Dictionary<string,string>. When two keys share a name, the first one wins.
            var marketDataTag = (splitBt.Tag as Dictionary<string, string>)
                .Where(q => q.Value == splitBt.SelectedItem.ToString()).FirstOrDefault().Key;
            foreach (var item in MarketMenu.Items)
            {
                ListBoxItem menu = item as ListBoxItem;
                var menuTag = menu.Tag as Dictionary<string, string>;
                // The tab owning that key gets the chosen name as its caption, then it is
                // selected, or reloaded directly when it is already selected.
                if (menuTag != null && menuTag.ContainsKey(marketDataTag))
                {
                    menu.Content = splitBt.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem == menu)
                    {
                        MarketMenu_SelectionChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = menu;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 自选视图菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionalHsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handled for the same bubbling reason as HsSplitButton_SelectionChanged.
            e.Handled = true;
            var splitBt = sender as HsSplitButton;
            if (splitBt.SelectedItem == null)
            {
                return;
            }

            //快速设置中使用此去掉管理自选菜单的功能部分
            var items = new ObservableCollection<string>(ViewModel.OptionalTabItems);

            string marketDataTag = splitBt.SelectedItem.ToString();//界面展示的值
            // The management entry opens the CustomSel dialog modally, then reloads the group
            // names and reruns selection for the current tab so it shows the edited groups.
            if (marketDataTag == ViewModel.str_optPlateManage)//自选版块与管理菜单
            {
                Window sam = new CustomSel();
                sam.Owner = Application.Current.MainWindow;
                sam.ShowDialog();
                ViewModel.GetOptionalTabItems();

                //更改了菜单项，重新再默认选择自选菜单选中第一个自选版块
                MarketMenu_SelectionChanged(MarketMenu, null);

                return;
            }
            foreach (var item in MarketMenu.Items)
            {
                ListBoxItem menu = item as ListBoxItem;
                var menuTag = menu.Tag as ObservableCollection<string>;
                // Otherwise the chosen group name becomes the favourites tab's caption, which
                // MarketMenu_SelectionChanged then recognises as a group and loads.
                if (menuTag != null && menuTag.Contains(marketDataTag))
                {
                    menu.Content = splitBt.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem == menu)
                    {
                        MarketMenu_SelectionChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = menu;
                    }
                    break;
                }
            }
        }
        #endregion

        #region 生命周期相关
        private void QuotationPlugin_Loaded(object sender, RoutedEventArgs e)
        {
            UcfContext.LogInfo("加载行情主界面QuotationPlugin_Loaded");
            // Setup runs in this order: request data, build the context menu, wire the scroll bar,
            // set columns and grid events, build the tab menu (which selects the first tab and
            // loads it), load the displayed columns, then sort.
            InitialQuotationData(ViewModel.MenuId);//初始化数据请求 数据改变后重大通知界面现实

            #region 实例右键菜单
            // The right-menu table is copied, so dropping QuickBuy and QuickSell under menu 11113
            // leaves the global table intact. Iterating the global table while removing from the
            // copy also avoids changing a dictionary during its own enumeration.
            Dictionary<string, string> dic = new Dictionary<string, string>(XmlGlobal.GB_RightMenuCell);
            if (ViewModel.MenuId == 11113)//在指数主菜单中须去掉右键菜单中的快捷交易项
            {
                foreach (var item in XmlGlobal.GB_RightMenuCell)
                {
                    if(item.Key == "QuickBuy" || item.Key == "QuickSell")
                    {
                        dic.Remove(item.Key);
                    }
                }
            }
            quote_datagrid.InitialContextMenu(dic, datagridMenuItem_Click);
            #endregion

            InitialOutHorizontalScroll();//实例化水平滚动条

            // Detach-then-attach keeps one mouse-up handler if Loaded runs again.
            MarketMenu.MouseLeftButtonUp -= MarketMenu_MouseLeftButtonUp;
            MarketMenu.MouseLeftButtonUp += MarketMenu_MouseLeftButtonUp;
            quote_datagrid.SetAllColumns(ViewModel.QuotationCol.GetDatagrid("ssDataGrid").LstCols);
            quote_datagrid.InitialDatagrid();
            quote_datagrid.RegeditDataGridEvent();
            InitialMarketMenu();//加载菜单
            quote_datagrid.GetDisplayColumns();//加载当前所有列

            // Gives the menu's HeaderPanel, when its template has one, the pressed-tab background.
            StackPanel headerPanel = TreeHelper.FindChild<StackPanel>(MarketMenu, "HeaderPanel");
            if(headerPanel!=null)
            {
                headerPanel.Background = FindResource("MarketTabItemPressBackground") as Brush;
            }
            quote_datagrid.ViewModel.SortDataGridSource();//排序

        }

        /// <summary>
        /// 取消排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any left-button release on the tab strip cancels the grid's current sort.
            quote_datagrid.Cancel_Sorting();
        }
        #endregion

        #region 消息响应

        /// <summary>
        /// 响应自选更改，刷新显示自选菜单项
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        void IHandle<List<string>>.MsgHandle(List<string> value, string srcHandleID)
        {
            // Only the OptionStockList message is acted on; the group names are reloaded from the
            // view model first.
            if (srcHandleID.Equals("OptionStockList"))
            {
                ViewModel.GetOptionalTabItems();
                ObservableCollection<string> items = new ObservableCollection<string>(ViewModel.OptionalTabItems);
                foreach (var item in MarketMenu.Items)
                {
                    ListBoxItem menu = item as ListBoxItem;
                    // A favourites tab whose caption names a group that no longer exists is reset
                    // to the first group, as is a tab built when no group existed (no caption).
                    // items[0] requires OptionalTabItems to be non-empty.
                    if (menu.Tag is ObservableCollection<string> && !items.Contains(Convert.ToString(menu.Content)))
                    {
                        menu.Content = items[0];
                    }
                }
            }
        }

        /// <summary>
        /// 行情连接初始化成功后，刷新当前菜单的行情
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        void IHandle<bool>.MsgHandle(bool value, string srcHandleID)
        {
            // After H5InitSuccess, the current tab is reloaded so its rows get data from the new
            // connection.
            if (srcHandleID == "H5InitSuccess")
            {
                MarketMenu_SelectionChanged(MarketMenu, null);
            }
        }
        #endregion

        #region 快捷键响应
        /// <summary>
        /// 快捷键
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        void IHandle<MarketKey>.MsgHandle(MarketKey value, string srcHandleID)
        {
            // Only hotkeys aimed at QuotationPlugin are taken: they are marked handled and passed
            // to the grid, and Left or Right also scroll the columns.
            if (value.pluginName == "QuotationPlugin")
            {
                value.keyEvent.Handled = true;
                quote_datagrid.DataGridHotKeyOperate(value, srcHandleID);

                if (value.curKey == Key.Right)
                {
                    // rate is the scrolled fraction; for example an offset of 150 in a scrollable
                    // width of 600 gives 0.25, and a width of 0 with offset 0 gives NaN.
                    // MoveColumn returns the new offset, or null to stay put. SetCurrentValue
                    // moves the bar without removing its one-way binding.
                    double rate = DataGridScrollView.HorizontalOffset / DataGridScrollView.ScrollableWidth;
                    double? horOffset = quote_datagrid.MoveColumn(rate, Key.Right);
                    if (horOffset != null)
                    {
                        DataGridScrollView.ScrollToHorizontalOffset(Convert.ToDouble(horOffset));
                        QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(horOffset));
                    }
                }
                else if (value.curKey == Key.Left)
                {
                    // Same as the Right branch, moving one column the other way.
                    double rate = DataGridScrollView.HorizontalOffset / DataGridScrollView.ScrollableWidth;
                    double? horOffset = quote_datagrid.MoveColumn(rate, Key.Left);
                    if (horOffset != null)
                    {
                        DataGridScrollView.ScrollToHorizontalOffset(Convert.ToDouble(horOffset));
                        QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(horOffset));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 模块切走时调用函数，执行相应操作
        /// </summary>

        public override void HideGridEvent()
        {
            // Reverses ShowGridEvent: it drops grid events and aggregator messages, saves column
            // widths and unsubscribes the displayed rows. It does nothing when quote_datagrid is
            // null.
            if (quote_datagrid != null)
            {
                quote_datagrid.UnRegeditDatagridEvent();
                UnSubscribeIHandle();
                quote_datagrid.SaveDataGridColumnWidth();
                quote_datagrid.ViewModel.UnSubScribeDisplayStocks();
            }
        }

        /// <summary>
        /// 主图隐藏的时候
        /// </summary>
        public override void HideMainCtrlEvent()
        {
        }

        /// <summary>
        /// Subscribes messages, sets the current source data, then reselects the current stock and
        /// subscribes the rows through ShowQuotationPlugin.
        /// </summary>
        public override void ShowGridEvent()
        {
            SubscribeIHandle();
            SetCurrentSourceData();
            ShowQuotationPlugin();
        }

        public override void ShowMainCtrlEvent()
        {
            // Reselects the tab and row of the current quote stock whenever the main control is
            // shown.
            UpdateQuoteStock(Database.QuoteStock);
        }

        /// <summary>
        /// 根据商品typecode 查询对应的菜单id
        /// </summary>
        /// <param name="hqTypeCode">typecode</param>
        /// <returns>对应的菜单id</returns>
        private int GetMenuIdByTypeCode(string hqTypeCode)
        {
            // Matches the part before the first '.' ("M.X" gives "M") against MarketBelong entries
            // and returns the first entry's MenuID, or -1 when none matches.
            string item = hqTypeCode.Split('.').First();
            foreach (MarketBelong market in XmlGlobal.marketBelongList)
            {
                if (market.MarketCode == item)
                {
                    return market.MenuID;
                }
            }
            return -1;
        }
        #endregion

        #region 滚动条相关功能
        /// <summary>
        /// 横向滚动条滚动过程代码
        /// </summary>
        /// <param name="sender"></param><param name="e"></param>
        private void QuoteScrollTrack_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the bare track jumps the grid in proportion to the press position.
            // Presses on the thumb keep the normal drag, and if no thumb named Part_thumb exists
            // the track behaves as usual.
            double Value = 0;
            Thumb thumb = TreeHelper.FindChild<Thumb>(QuoteScroll, "Part_thumb");
            if (thumb == null)
            {
                return;
            }

            if (!thumb.IsMouseOver)
            {
                if (!thumb.IsMouseOver)
                {
                    Value = QuoteScroll.Maximum + QuoteScroll.ViewportSize;
                    // Offset per pixel is (Maximum + ViewportSize) over the track width without
                    // both end buttons. For example, Maximum 600, viewport 400, width 224 and
                    // button width 12 give 1000 / 200 = 5, so a press at X = 40 scrolls to 200.
                    Value = Value / (QuoteScroll.ActualWidth - HorizontalSmallBtnWidth * 2);
                    // X is measured relative to the track (the sender), whichever of its parts
                    // was clicked.
                    Value = Value * Mouse.GetPosition(sender as FrameworkElement).X;
                }
                DataGridScrollView.ScrollToHorizontalOffset(Value);
                // SetCurrentValue updates the bar without breaking its one-way binding to
                // HorizontalOffset.
                QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Value);
                e.Handled = true;//必须加上此句话，否则滑块自动增长、慢步增加事件仍触发
            }
        }
        #endregion


        #region 看盘与版块菜单滚动

        /// <summary>
        /// 窗体大小改变 重设可设置的最大宽度和最小宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuotationPlugin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The menu column may use the grid width minus the scroll-bar column's minimum width,
            // or the whole width when that is not positive. The tabs get that width less both
            // arrow buttons, floored at 0. For example, 800 - 200 = 600, and with 20-wide arrows
            // MenuMaxWidth is 560.
            double tWidth = quoteGrid.ActualWidth - cdef_scrollbar.MinWidth;
            cdef_marketMenu.MaxWidth = tWidth > 0 ? tWidth : quoteGrid.ActualWidth;

            double maxWidth = tWidth - bt_leftMarketmenu.Width - bt_rightMarketmenu.Width;

            MenuMaxWidth = maxWidth > 0 ? maxWidth : 0;

            SetVisibility(MenuMaxWidth, IndexShow);
        }

        /// <summary>
        /// 根据可显示的宽度，判断列表中显示的菜单项
        /// </summary>
        /// <param name="maxWidth"></param>
        /// <param name="indexShow"></param>
        private void SetVisibility(double maxWidth, int indexShow = 0)
        {
            // Compares against MenuMaxWidth and shows a window of tabs starting at indexShow.
            // Hidden tabs keep their layout space, so the measured widths stay valid.
            if (MarketMenu == null)
            {
                return;
            }
            double widthSum = 0;
            ListBoxItem lastItem = null;//当前显示最后一个
            List<ListBoxItem> listItem = new List<ListBoxItem>();
            List<double> widthItem = new List<double>();//点击之后再赋宽度值不显示

            // Every container is made visible first and its ActualWidth recorded; the rest of the
            // method works from these widths.
            foreach (var item in MarketMenu.Items)
            {
                ListBoxItem sitem = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                sitem.Visibility = Visibility.Visible;
                listItem.Add(sitem);
                widthItem.Add(sitem.ActualWidth);
            }

            double totalWidth = 0;//布局上显示的总宽度

            for (int i = 0; i < widthItem.Count; i++)
            {
                totalWidth += widthItem[i];
            }

            // The arrows appear when all tabs together are wider than the space, and are hidden
            // otherwise, unless they were collapsed.
            if (totalWidth > MenuMaxWidth)
            {
                if (bt_leftMarketmenu.Visibility != Visibility.Visible)
                {
                    bt_leftMarketmenu.Visibility = Visibility.Visible;
                    bt_rightMarketmenu.Visibility = Visibility.Visible;
                }

            }
            else
            {
                if (bt_leftMarketmenu.Visibility != Visibility.Collapsed)
                {
                    bt_leftMarketmenu.Visibility = Visibility.Hidden;
                    bt_rightMarketmenu.Visibility = Visibility.Hidden;
                }
            }

            // widthSum is the width of the tabs from indexShow to the end.
            for (int i = indexShow; i < widthItem.Count; i++)
            {
                widthSum += widthItem[i];
            }

            double subW = 0;

            // The tail overflows: tabs before indexShow are hidden, and from indexShow on tabs
            // stay visible until the running width passes the limit. That tab and every later one
            // are hidden. For example, with a limit of 300, five tabs of 100 and indexShow 1: tab
            // 0 hidden, tabs 1 to 3 visible (300 is not over 300), tab 4 hidden.
            if (widthSum > MenuMaxWidth)
            {
                for (int j = 0; j < widthItem.Count; j++)
                {
                    if (j < indexShow)
                    {
                        listItem[j].Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ListBoxItem item = listItem[j];
                        if (item != null)
                        {

                            if (item.ActualWidth == 0)//bug#16737
                            {
                                // A tab not yet measured counts at its MinWidth (100 for the tabs
                                // built above).
                                subW += item.MinWidth;
                            }
                            else
                            {
                                subW += item.ActualWidth;
                            }

                            if (subW > MenuMaxWidth)
                            {
                                if (item.Visibility != Visibility.Collapsed)
                                {
                                    item.Visibility = Visibility.Hidden;
                                }

                                lastItem = item;
                                break;
                            }

                            if (item.Visibility != Visibility.Visible)
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }

                if (lastItem != null)
                {
                    for (int j = listItem.IndexOf(lastItem); j < listItem.Count; j++)
                    {
                        listItem[j].Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                // The tail fits, so earlier tabs are walked back from indexShow - 1, adding to the
                // tail width, and stay visible while the total stays under the limit. For example,
                // with a limit of 500, a tail of 300 and tab 0 of 100, the total is 400 and tab 0
                // shows.
                for (int j = indexShow - 1; j >= 0; j--)
                {
                    widthSum += widthItem[j];
                    if (widthSum < MenuMaxWidth)
                    {
                        listItem[j].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        listItem[j].Visibility = Visibility.Hidden;
                    }
                }
            }
        }


        /// <summary>
        /// 向左移动 显示单元减1 改变设置会触发改变宽度代码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_leftMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            // When the first tab is already visible there is nothing to the left; otherwise the
            // window start moves back one tab, not below 0, and visibility is recomputed.
            if (((MarketMenu.ItemContainerGenerator.ContainerFromItem(MarketMenu.Items[0])) as ListBoxItem).Visibility == Visibility.Visible)
            {
                return;
            }
            if (IndexShow > 0)
            {
                IndexShow--;
            }
            SetVisibility(MenuMaxWidth, IndexShow);

        }


        /// <summary>
        /// 向右移动 显示单元加1 改变设置会触发改变宽度代码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void bt_rightMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            // When the last tab is already visible there is nothing to the right; otherwise the
            // window start moves forward one tab, up to the last index, and visibility is
            // recomputed.
            List<ListBoxItem> listItem = new List<ListBoxItem>();
            foreach (var item in MarketMenu.Items)
            {
                ListBoxItem sitem = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                listItem.Add(sitem);
            }

            if (listItem.Last().Visibility == Visibility.Visible)
            {
                return;
            }

            if (IndexShow < listItem.Count - 1)
            {
                IndexShow++;
            }
            SetVisibility(MenuMaxWidth, IndexShow);
        }
        #endregion
    }
}
