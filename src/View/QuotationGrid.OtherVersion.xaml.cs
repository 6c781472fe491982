/*
 * Hosts a stock quotation grid with a tab bar of markets, plates, blocks or optional-stock groups
 * above it and its own horizontal scroll bar. InitialMarketMenu builds the tabs; each selection
 * change unsubscribes the grid's current stocks, picks a new stock list from the view model
 * according to the selected tab's Tag and content, rebuilds the data source and subscribes again.
 * The Loaded handler runs setup in a fixed order, while ShowGridEvent and HideGridEvent pair
 * event-aggregator and stock-feed subscription. The tab bar shows a run of tabs starting at
 * curIndex that fits in dWidth, and QuoteScroll both mirrors and drives the grid's inner
 * ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using DB.Database;
using COM.Model;
using COM.XmlOperate;
using COM.Layout;
using HSUCF.WPF.Core;
using HSUCF.WPF.Controls;
using EIRT.Controls;
using H5SDK.QuotaModule.Control;
using H5SDK.QuotaModule.Control.View;
using H5SDK.Connection;
using EIRT.Controls.UIHelp;
using EIRT.Controls.BizHelper;
using EIRT.Controls.CONST;
using H5SDK.QuotaModule.Base;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// QuotationGrid.xaml 的交互逻辑
    /// </summary>
    public partial class QuotationGrid : QuotationBase, IHandle<List<string>>, IHandle<MarketKey>, IHandle<bool>
    {
        /// <summary>
        /// The view model is assigned as DataContext before InitializeComponent so XAML bindings
        /// resolve against it at creation. quote_datagrid only exists after InitializeComponent, so
        /// the column header change and the QuotaTypeName assignment must come after it.
        /// </summary>
        public QuotationGrid(string quotaTypeName,int menuId)
        {
            this.lineButtonWidth = 24;
            ViewModel = new QuotationGridViewModel();
            ViewModel.MenuId = menuId;        
            InitializeComponent();
            ViewModel.ChangeColumnHeader(quotaTypeName);
            quote_datagrid.QuotaTypeName = quotaTypeName;         
        }

        /// <summary>
        /// Backed by DataContext rather than a field, so it returns null if DataContext is replaced
        /// with an object of another type.
        /// </summary>
        public QuotationGridViewModel ViewModel
        {
            get { return this.DataContext as QuotationGridViewModel; }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Found inside quote_datagrid's template by GetScrollViewer; stays null until Loaded has
        /// run, and handlers that use it check for null first.
        /// </summary>
        ScrollViewer innerScrollViewer;
        /// <summary>
        /// The track of QuoteScroll, hooked so that clicks on it jump straight to the clicked
        /// position.
        /// </summary>
        Track scrollTrack;

        /// <summary>
        /// Starts at 24 from the constructor and is replaced in GetScrollViewer by the right line
        /// button's width plus 6; Block_PreviewMouseDown subtracts it twice from the scroll bar
        /// width to get the usable track length.
        /// </summary>
        double lineButtonWidth = 0d;

        /// <summary>
        /// 标签栏可用宽度
        /// </summary>
        double dWidth = 0d;

        /// <summary>
        /// 标签栏当前起始项
        /// </summary>
        int curIndex = 0;

        /// <summary>
        /// Raised by SelectDatagridCurrentItem with a price from PriceHelper; subscribers are
        /// attached through RegeditQuickBuySell.
        /// </summary>
        public event Action<decimal> OnBuyClick;        
        public event Action<decimal> OnSellClick;        

        public override void RegeditQuickBuySell(Action<decimal> quickBuy, Action<decimal> quickSell)
        {
            // Removing before adding keeps one copy of each handler, so calling this method
            // repeatedly with the same delegates does not make a single click fire twice.
            this.OnBuyClick -= quickBuy;
            this.OnBuyClick += quickBuy;
            this.OnSellClick -= quickSell;
            this.OnSellClick += quickSell;
        }

        /// <summary>
        /// 订阅ihandle
        /// </summary>
        public void SubscribeIHandle()
        {
            // Registers this control with the shared event aggregator so the three MsgHandle
            // implementations at the end of the class receive messages; ShowGridEvent subscribes
            // and HideGridEvent unsubscribes.
            UcfContext.EventAggregator.Subscribe(this, null);
        }

        /// <summary>
        /// 取消订阅ihandle
        /// </summary>
        public void UnSubscribeIHandle()
        {
            UcfContext.EventAggregator.Unsubscribe(this);
        }

        public override void InitialMarketMenu()
        {
            // Rebuilds the tab bar from scratch; the first tab is always the all-stocks tab, whose
            // text is later compared in MarketMenu_SelectionChanged to pick the all-stocks source.
            MarketMenu.Items.Clear();
            //全部A股
            ListBoxItem allStock = new ListBoxItem();
            allStock.Content = SdkConnection.Instance.m_MarketCodeName["Allstocks"];
            // Style resource looked up by key; FindResource throws if the key is absent, and the
            // 'as Style' cast gives null for a resource of another type.
            allStock.Style = this.FindResource("UAb6z4ymze4hAbC7XEz") as Style;
            allStock.Margin = new Thickness(0,0,0,0);
            MarketMenu.Items.Add(allStock);
            // Two layouts: plate tabs built from plateDic when blocks are off, or one
            // BlockItemCtrl per configured block of each market when they are on.
            if (EirtConfig.UseBlock == false)
            {
                // 增加子菜单
                if (this.ViewModel.plateDic.Count == 1)
                {
                    // With exactly one plate group, its children become top-level tabs instead of
                    // the group itself; the group's own key is not used.
                    Dictionary<string, Dictionary<string, string>>.Enumerator f_first = this.ViewModel.plateDic.GetEnumerator();
                    f_first.MoveNext();
                    KeyValuePair<string, Dictionary<string, string>> first = f_first.Current;
                    Dictionary<string, string> tabItemKeyToNameDic = first.Value;
                    List<string> keyList = new List<string>(tabItemKeyToNameDic.Keys);
                    // Sorting by key gives a stable tab order, since Dictionary key order is not
                    // something to rely on; e.g. keys "B2", "A1" become tabs A1, B2.
                    keyList.Sort();
                    foreach (string key in keyList)
                    {
                        string name = tabItemKeyToNameDic[key];
                        ListBoxItem item = new ListBoxItem();
                        item.Content = name;
                        item.MinWidth = 100;
                        // A plain string key in Tag marks a single-level tab;
                        // MarketMenu_SelectionChanged and SetSelectMenuItem both read it back with
                        // ToString().
                        item.Tag = key;
                        item.Style = this.FindResource("UAb6z4ymze4hAbC7XEz") as Style;
                        item.Margin = new Thickness(1, 0, 0, 0);
                        MarketMenu.Items.Add(item);
                    }
                }
                else
                {
                    foreach (var tab in this.ViewModel.plateDic)
                    {                        
                        ListBoxItem item = new ListBoxItem();
                        string tabName = SnapShotCaches.Instance.GetMarketName(tab.Key);

                        Dictionary<string, string> itemValue = tab.Value;
                        // A group with several children becomes one split-button tab whose Tag
                        // maps every key (the group key first, then each child key) to its display
                        // name; a group with one child becomes a plain tab; a group with no
                        // children adds no tab.
                        if (itemValue.Count > 1)
                        {
                            Dictionary<string, string> childNameCodeDic = new Dictionary<string, string>();
                            childNameCodeDic.Add(tab.Key, tabName);
                            foreach (var tabItem in itemValue)
                            {
                                // Dictionary.Add throws on a repeated key, so a child key equal to
                                // the group key would fail here.
                                childNameCodeDic.Add(tabItem.Key, tabItem.Value);
                            }

                            item.Content = tabName;
                            item.MinWidth = 100;
                            //为更改当前头部做准备
                            item.Tag = childNameCodeDic;                            
                            item.Style = this.FindResource("P1u7aELonCnAJzNhTZw") as Style;
                            item.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(item);
                        }
                        else if (itemValue.Count == 1)
                        {
                            ListBoxItem itemChild = new ListBoxItem();
                            itemChild.Content = tabName;
                            itemChild.MinWidth = 100;
                            itemChild.Tag = tab.Key;
                            itemChild.Style = this.FindResource("UAb6z4ymze4hAbC7XEz") as Style;
                            itemChild.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(itemChild);
                        }
                    }
                }
            }
            else
            {
                List<Tuple<string, BlockInfo>> Blockitems = new List<Tuple<string, BlockInfo>>();

                // Blocks are gathered market by market in MarketList order, so tabs appear grouped
                // by market rather than in GB_BlockDic order.
                foreach (string market in this.ViewModel.MarketList)
                {
                    foreach (Tuple<string, BlockInfo> item in XmlGrobal.GB_BlockDic)
                    {
                        if (item.Item1 == market)
                        {
                            Blockitems.Add(item);
                        }
                    }
                }

                foreach (Tuple<string, BlockInfo> key in Blockitems)
                {
                    // Each block control gets the menu and the selection handler so it can change
                    // the menu's selection itself; its BlockInfo supplies the members.
                    BlockItemCtrl item = new BlockItemCtrl(MarketMenu, new SelectionChangedEventHandler(MarketMenu_SelectionChanged), key.Item2);
                    MarketMenu.Items.Add(item);
                }
            }

            //自选股
            ListBoxItem quote = new ListBoxItem();
            // The optional-stock tab shows the first group name in OptionStockList; First() throws
            // if that dictionary is empty.
            quote.Content = Database.OptionStockList.Keys.First();
            Binding bd = new Binding("CurrentUserName");
            // The tab's Tag is bound to CurrentUserName on the DataContext instead of a fixed
            // value.
            quote.SetBinding(ListBoxItem.TagProperty, bd);
            quote.Style = this.FindResource("UbLZrMXaEKz") as Style;
            quote.Margin = new Thickness(1, 0, 0, 0);
            MarketMenu.Items.Add(quote);

            // 自动触发选中
            
            MarketMenu.SelectionChanged -= MarketMenu_SelectionChanged;
            // Unsubscribing first keeps a single handler when the menu is rebuilt more than once.
            MarketMenu.SelectionChanged += MarketMenu_SelectionChanged;
            // The Clear at the top reset the selection, so selecting index 0 raises
            // SelectionChanged and loads the all-stocks list into the grid.
            MarketMenu.SelectedIndex = 0;
            

        }

        public override void InitialQuotationData(int MenuId)
        {
            // Called first in the Loaded handler, before columns and tabs are built from the view
            // model.
            ViewModel.InitialQuotationData(MenuId);
        }

        public void SetCurrentSourceData()
        {
            // Called from ShowGridEvent before ShowQuotationPlugin re-selects the quote stock.
            ViewModel.SetCurrentSourceData();
        }

        /// <summary>
        /// 设置快速下单选中股票
        /// </summary>
        private void SelectDatagridCurrentItem(CONST.EntrustType entPropType)
        {
            // Without a current quote stock nothing can be ordered, so a configured message is
            // shown and no event is raised.
            if (Database.QuoteStock == null)
            {
                HsMessageBox.Show(Application.Current.MainWindow, XmlGrobal.GB_MessageBoxDic["message.add.stock"]);
                return;
            }
            // Nothing is raised when the grid has no selected row.
            Stock stock = quote_datagrid.GetDatagridSelectItem();
            if (stock == null)
            {
                return;
            }
            switch (entPropType)
            {
                case CONST.EntrustType.Sell:

                  // PriceHelper.GetPrice takes the quote group, the direction, the last price and
                  // the previous close, and the resulting price is passed to the subscribers of
                  // the event raised in this branch.
                  decimal sellPrice = PriceHelper.GetPrice(stock.OfferGroup, CONST.EntrustType.Sell, stock.LastPx, stock.PreclosePrice);
                   
                    if (OnBuyClick != null)
                    {
                        OnBuyClick(sellPrice);
                        
                    }
                    break;
                case CONST.EntrustType.Buy:
                  
                    decimal buyPrice = PriceHelper.GetPrice(stock.BidGroup, CONST.EntrustType.Buy, stock.LastPx, stock.PreclosePrice);
                    if (OnSellClick != null)
                    {
                        OnSellClick(buyPrice);
                    }
                    break;
                // Any other entrust type is priced the same way as the Sell branch.
                default:
                    
                    decimal price = PriceHelper.GetPrice(stock.OfferGroup, CONST.EntrustType.Sell, stock.LastPx, stock.PreclosePrice);
                        
                    if (OnBuyClick != null)
                    {
                        OnBuyClick(price);
                    }
                    break;
            }

        }

        /// <summary>
        /// 切换Stock
        /// </summary>
        /// <param name="quoteStock"></param>
        public void UpdateQuoteStock(Stock quoteStock)
        {
            if (quoteStock != null)
            {
                // The stock is matched against the full list by both HqTypeCode and ProdCode,
                // since a product code alone may repeat across quote types.
                if (Database.AllStockList.FirstOrDefault(q => q.HqTypeCode == quoteStock.HqTypeCode && q.ProdCode == quoteStock.ProdCode) != null)
                {
                    // The row is selected only when SetSelectMenuItem found the stock in one of
                    // the snapshot lists, so the row selection applies to the tab it just picked.
                    if (SetSelectMenuItem(quoteStock))
                    {
                        SetDatagridSelectItem(quoteStock);
                    }
                }
                else
                {
                    // An unknown or null stock falls back to the first row of the current list,
                    // and the grid then updates the quote stock from it.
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


        public void SetDatagridSelectItem(Stock stock)
        {
            quote_datagrid.SetDatagridSelectItem(stock);
        }

        /// <summary>
        /// Finds the first snapshot list that contains the stock and selects the tab whose Tag key
        /// or key dictionary matches that list's key. Returns true when the stock is in any
        /// snapshot list, even if no tab matched, and false when it is in none.
        /// </summary>
        public bool SetSelectMenuItem(Stock stock)
        {
            bool findDownMenu = false;
            string key = string.Empty;
            // 找到 tabitem对应的key
            foreach (KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<Stock>> kvp in this.ViewModel.snapshotList)
            {
                // Contains uses the collection's equality check on Stock, so the stock must be an
                // item of that collection or compare equal to one.
                if (kvp.Value.Contains(stock))
                {
                    key = kvp.Key;
                    break;
                }
            }
            // 找到 key对应的标签
            if (key != string.Empty)
            {
                findDownMenu = true;
                bool hasSameTab = false;
                foreach (ListBoxItem item in MarketMenu.Items)
                {
                    if (item.Tag != null)
                    {
                        Dictionary<string, string> dic = item.Tag as Dictionary<string, string>;
                        if (dic != null)
                        {
                            // 多级菜单
                            if (dic.ContainsKey(key))
                            {
                                // A second pass finds the split-button tab that owns the key,
                                // switches its shown child to the matching name and selects it.
                                foreach (ListBoxItem childItem in MarketMenu.Items)
                                {
                                    Dictionary<string, string> childDic = childItem.Tag as Dictionary<string, string>;
                                    if (childDic != null && childDic.ContainsKey(key))
                                    {
                                        childItem.Content = childDic[key];
                                        // Setting SelectedItem to the item already selected raises
                                        // no SelectionChanged, so the handler is called directly
                                        // to reload the changed child.
                                        if (MarketMenu.SelectedItem == childItem)
                                        {
                                            MarketMenu_SelectionChanged(MarketMenu, null);
                                        }
                                        else
                                        {
                                            MarketMenu.SelectedItem = childItem;
                                            hasSameTab = true;
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        // 单一菜单项
                        else if (item.Tag.ToString() == key)
                        {
                            MarketMenu.SelectedItem = item;                            
                            break;
                        }
                    }                    
                }
                // 当前子菜单里面找不到需求的股票，则跳转到第一子菜单
                if (!hasSameTab && MarketMenu.SelectedItem != null)
                {
                    ICollection<string> icItem = (MarketMenu.SelectedItem as ListBoxItem).Tag as ICollection<string>;
                    if (icItem != null && icItem.Count > 0)
                    {
                        MarketMenu.SelectedIndex = 0;
                    }
                }
            }
            return findDownMenu;
        }

        public void ShowQuotationPlugin()
        {
            // Order matters: grid events are registered first, then the quote stock is
            // re-selected, then the displayed stocks are subscribed.
            quote_datagrid.RegeditDataGridEvent();
            UpdateQuoteStock(Database.QuoteStock);
            quote_datagrid.ViewModel.SubScribeDisplayStocks();
        }

        #region 右键菜单按钮Click

        public override ConfigGroup GetConfigGroup()
        {
            // The column configuration group of the view model, replaced by SetConfigGroupByMenuId
            // on some tab changes.
            return ViewModel.QuotationCol;
        }

        /// <summary>
        /// 获取内部scrollviewr和滚动条
        /// </summary>
        private void GetScrollViewer()
        {
            // Looks up the grid's internal ScrollViewer by template part name; if it is not found,
            // nothing is bound and the scroll handlers keep returning early.
            innerScrollViewer = UICommerHelp.GetChildObject<ScrollViewer>(quote_datagrid, "_scrollViewer");

            if (innerScrollViewer == null)
            {
                return;
            }
            // The inner horizontal bar is hidden and replaced by QuoteScroll, which is bound one
            // way: maximum from ScrollableWidth and value from HorizontalOffset.
            // QuoteScroll_Scroll pushes changes back the other way.
            innerScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            //绑定
            var maxBinding = new Binding();
            maxBinding.Source = innerScrollViewer;
            maxBinding.Path = new PropertyPath(ScrollViewer.ScrollableWidthProperty);
            maxBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(QuoteScroll, ScrollBar.MaximumProperty, maxBinding);

            var valBinding = new Binding();
            valBinding.Source = innerScrollViewer;
            valBinding.Path = new PropertyPath(ScrollViewer.HorizontalOffsetProperty);
            valBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(QuoteScroll, ScrollBar.ValueProperty, valBinding);


            RepeatButton rBut = TreeHelper.FindChild<RepeatButton>(QuoteScroll, "PART_LineRightButton");
            if (rBut != null)
            {
                // The extra 6 on top of the button width is kept in lineButtonWidth for the track
                // length computed in Block_PreviewMouseDown.
                lineButtonWidth = rBut.ActualWidth + 6;
            }
            scrollTrack = TreeHelper.FindChild<Track>(QuoteScroll, "PART_Track");
            if (scrollTrack != null)
            {
                // Remove then add so repeated Loaded events leave one handler on the track.
                scrollTrack.PreviewMouseDown -= Block_PreviewMouseDown;
                scrollTrack.PreviewMouseDown += Block_PreviewMouseDown;
            }

        }

        /// <summary>
        /// 打开列设置窗口，关闭后刷新显示列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setFastInput_Click(object sender, RoutedEventArgs e)
        {
            Window window = new WindowSample(ViewModel.QuotationCol.GetDatagrid("Column"));
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            // The column refresh is queued on the dispatcher so it runs after the modal dialog has
            // closed and the current input has been processed.
            this.Dispatcher.BeginInvoke(new Action(GetSortCol), null);            
        }

        /// <summary>
        /// 打开行情设置窗口，关闭后刷新显示列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setQuickOption_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the column window: modal dialog on the column configuration, then a
            // queued refresh of display columns.
            Window window = new QuotaSetting(ViewModel.QuotationCol.GetDatagrid("Column"));
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(GetColorCol), null);
        }

        private void RepeatButton_PX(RepeatButton b)
        {
            // Clicks the button programmatically through its UI Automation invoke pattern.
            AutomationPeer peer = new RepeatButtonAutomationPeer(b);
            IInvokeProvider ip = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            ip.Invoke();
        }

        private void QuoteScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (innerScrollViewer == null)
            {
                return;
            }
            // Pushes the external bar's value to the inner viewer; the reverse direction is
            // handled by the one-way binding set in GetScrollViewer.
            innerScrollViewer.ScrollToHorizontalOffset(QuoteScroll.Value);
        }

        /// <summary>
        /// 表头右键菜单Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void setColumn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the column window from the header context menu and refreshes the display
            // columns afterwards through the dispatcher.
            Window window = new WindowSample(ViewModel.QuotationCol.GetDatagrid("Column"));
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(GetCurrentCol), null);
        }

        /// <summary>
        /// 股票数据右键菜单Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void datagridMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem clickMenuItem = sender as MenuItem;
            // Each menu item is dispatched on its Tag string; the checks are independent ifs, so
            // only the branches whose text matches run.
            if (clickMenuItem.Tag.ToString() == "level1")
            {
                // The three level tags set panel ids 1 to 3 on the current layout, each with
                // plugin id 1003.
                LayoutOperation.CurLayout.CurPanelId = 1;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            if (clickMenuItem.Tag.ToString() == "level2")
            {
                LayoutOperation.CurLayout.CurPanelId = 2;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            if (clickMenuItem.Tag.ToString() == "level3")
            {
                LayoutOperation.CurLayout.CurPanelId = 3;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            if (clickMenuItem.Tag.ToString() == "Add")
            {
                // "Add" toggles the selected stock in the optional group and then writes the
                // optional lists out; "batchJoinOptionalQuotation" below toggles without saving.
                addToCustomQuotation();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
            }
            if (clickMenuItem.Tag.ToString() == "SaveExcel")
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                // The export file name defaults to the selected tab's text, or "Default.xlsx" when
                // that text is empty; the sheet name is the chosen file name without extension,
                // e.g. "Allstocks.xlsx" gives sheet "Allstocks".
                var tabName = (((ListBox)this.MarketMenu).SelectedItem as ListBoxItem).Content.ToString();
                sfd.FileName = tabName == string.Empty ? "Default.xlsx" : tabName;
                sfd.Filter = "Excel文件(*.xlsx)|*.xlsx";
                if (sfd.ShowDialog() == true)
                {
                    string sheetName = System.IO.Path.GetFileNameWithoutExtension(sfd.SafeFileName);
                    // A new list copies the current data source so the export works on a snapshot
                    // of the rows.
                    ViewModel.SaveToExcel(sfd.FileName, sheetName, new List<Stock>(quote_datagrid.ViewModel.StockDataSource));
                }
            }
            if (clickMenuItem.Tag.ToString() == "sellMenu")
            {
                SelectDatagridCurrentItem(CONST.EntrustType.Sell);
            }

            if (clickMenuItem.Tag.ToString() == "buyMenu")
            {
                SelectDatagridCurrentItem(CONST.EntrustType.Buy);
            }
            if (clickMenuItem.Tag.ToString() == "blockBuilding")
            {
                // "blockBuilding" and "Multi_Setting" reuse the click handlers of the column and
                // quotation setting windows.
                setFastInput_Click(sender, e);
            }
            if (clickMenuItem.Tag.ToString() == "batchJoinOptionalQuotation")
            {
                addToCustomQuotation();
            }
            if (clickMenuItem.Tag.ToString() == "Multi_Setting")
            {
                setQuickOption_Click(sender, e);
            }
            
        }

        public void addToCustomQuotation()
        {
            // The selected row is deep-copied through XML serialization so the optional list holds
            // its own Stock object, not the one shown in the grid; a null selection ends here.
            var stock = GlobalData.DeepCopyByXml(quote_datagrid.GetDatagridSelectItem()) as Stock;
            if (stock == null)
            {
                return;
            }
            // The optional group name comes from the CusOption app setting; if no group has that
            // name, nothing changes.
            var optionalName = System.Configuration.ConfigurationManager.AppSettings["CusOption"];
            if (Database.OptionStockList.ContainsKey(optionalName))
            {
                // 找到自选股的代码一样就移除，不用提示
                foreach (var s in Database.OptionStockList[optionalName])
                {
                    // Acts as a toggle: a stock with the same ProdCode is removed, otherwise the
                    // copy is added. Returning right after Remove stops the foreach before it
                    // continues over the modified list.
                    if (s.ProdCode == stock.ProdCode)
                    {
                        Database.OptionStockList[optionalName].Remove(s);
                        return;
                    }
                }
                Database.OptionStockList[optionalName].Add(stock);
            }
        }

        #endregion

        /// <summary>
        /// 行情列表标签切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判断是否为自选股
            ListBoxItem item = (sender as HsListBox).SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }
            if (item.Content == null)
            {
                return;
            }
            string strContent = item.Content.ToString();
            // Optional-stock hotkeys are registered only while an optional group tab is shown, and
            // unregistered for every other tab.
            if (Database.OptionStockList.Keys.Contains(strContent))
            {
                RegeditOptional(true);
            }
            else
            {
                RegeditOptional(false);
            }

            string _parentTabKey = string.Empty;
            // 二级标签
            // 二级标签的Tag是代表父标签的key，child的Tag则存储同级的tab
            if (item.Tag != null)
            {
                Dictionary<string, string> parentDic = item.Tag as Dictionary<string, string>;
                if (parentDic != null)
                {
                    // For a split-button tab, the parent key is the key whose display name equals
                    // the tab's current text; if none matches, FirstOrDefault yields a default
                    // pair whose Key is null.
                    _parentTabKey = parentDic.Where(q => q.Value == strContent).FirstOrDefault().Key;
                }
                else if (!(item.Tag is System.Collections.ObjectModel.ObservableCollection<string>))
                {
                    _parentTabKey = item.Tag.ToString();
                }
                // 当菜单为行情时应该重新改变头部            
                if (Database.CurMainMenuID == 11116)
                {
                    // The column reconfiguration is queued on the dispatcher so it runs after the
                    // data source below has been rebuilt.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A parent key whose part before '.' has no MarketBelong entry yields -1
                        // and leaves the columns unchanged.
                        int _menuId = GetMenuIdByStockCode(_parentTabKey);
                        if (_menuId != -1)
                        {
                            ViewModel.SetConfigGroupByMenuId(_menuId);
                            quote_datagrid.SetAllColumns(ViewModel.QuotationCol.GetDatagrid("Column").LstCols);
                            quote_datagrid.GetDisplayColumns();
                        }
                    }));
                }
            }

            //移除datagrid的订阅的stock
            this.quote_datagrid.ClearDisplayStockAndUnsub();

            // Block tabs carry their members as a BlockMber list; each member's market code before
            // '.' picks the market's stock list, e.g. "ABC.X" uses key "ABC". Members without a
            // matching ProdCode are skipped.
            List<BlockMber> blocks = item.Tag as List<BlockMber>;
            if (blocks != null)
            {
                List<Stock> stocks = new List<Stock>();

                foreach (BlockMber block in blocks)
                {
                    string key = block.marketCode.Split('.').First();
                    // The indexer throws KeyNotFoundException if marketStockList has no entry for
                    // that market key.
                    Stock s = ViewModel.marketStockList[key].FirstOrDefault(q => q.ProdCode == block.code);
                    if (s != null)
                    {
                        stocks.Add(s);
                    }
                }
                this.quote_datagrid.ViewModel.StockSourceBefSort = stocks;
            }
            else if (strContent.Equals(SdkConnection.Instance.m_MarketCodeName["Allstocks"]))
            {
                //将相对应的列表数据赋值到 列表数据源
                quote_datagrid.ViewModel.StockSourceBefSort = ViewModel.SelectStockCodeList("Allstocks", "");
                quote_datagrid.optionalName = string.Empty;
            }
            else
            {
                // optionalName tells the grid which optional group it is showing; it is empty for
                // every other tab.
                if (Database.OptionStockList.ContainsKey(strContent))
                {
                    quote_datagrid.optionalName = strContent;
                }
                else
                {
                    quote_datagrid.optionalName = string.Empty;
                }
                quote_datagrid.ViewModel.StockSourceBefSort = ViewModel.SelectStockCodeList(strContent, _parentTabKey);
            }

            quote_datagrid.ViewModel.CreateSourceData();
            
            // With an empty list the grid is asked to update the quote stock itself, since no row
            // can be selected.
            if (quote_datagrid.ViewModel.StockDataSource.Count == 0)
            {
                quote_datagrid.ChangeQuoteStock();
            }
            //启动数据源对stock的订阅
            quote_datagrid.SetDisplayStocksAndSub();
        }
        /// <summary>
        /// 注册/注销自选快捷键
        /// </summary>
        /// <param name="isReg"></param>
        void RegeditOptional(bool isReg)
        {
            if (isReg)
            {
                quote_datagrid.RegeditOptional();
            }
            else
            {
                quote_datagrid.UnRegeditOptional();
            }
        }


        /// <summary>
        /// 多级市场菜单子项切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuickSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //阻止触发上一层MarketMenu的selectionchanged事件
            e.Handled = true;
            HsSplitButton splitButton = sender as HsSplitButton;
            if (splitButton.SelectedItem == null)
            {
                return;
            }
            // The split button's Tag maps child keys to display names; the key whose name equals
            // the chosen text is used to find the owning tab. If no name matches, k is null and
            // the ContainsKey call below throws.
            string k = (splitButton.Tag as Dictionary<string, string>).Where(q => q.Value == (splitButton.SelectedItem).ToString()).FirstOrDefault().Key;
            foreach (object itemObj in MarketMenu.Items)
            {
                ListBoxItem item = itemObj as ListBoxItem;
                // Every item in MarketMenu is cast to ListBoxItem here, so a non-ListBoxItem entry
                // would make item null before its Tag is read.
                Dictionary<string, string> dic = item.Tag as Dictionary<string, string>;
                if (dic != null && dic.ContainsKey(k))
                {
                    item.Content = (splitButton.SelectedItem).ToString();
                    // Reselecting the already selected item raises no SelectionChanged, so the
                    // handler is called directly to load the new child.
                    if (MarketMenu.SelectedItem == item)
                    {
                        MarketMenu_SelectionChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = item;
                    }
                    break;
                }

            }
        }

        /// <summary>
        /// 自选股分组切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void optionalSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //阻止触发上一层MarketMenu的selectionchanged事件
            e.Handled = true;
            HsSplitButton splitButton = sender as HsSplitButton;
            if (splitButton.SelectedItem == null)
            {
                return;
            }
            string k = (splitButton.SelectedItem).ToString();
            // The management entry opens the optional-group window modally, then reloads the group
            // list and the current tab.
            if (k == ViewModel.str_optPlateManage)
            {
                Window window = new CustomSel();
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
                ViewModel.GetOptionalTabItems();
                MarketMenu_SelectionChanged(MarketMenu, null);
                return;
            }
            foreach (object obj in MarketMenu.Items)
            {
                ListBoxItem item = obj as ListBoxItem;
                // Optional group tabs carry the group names as a string collection; the tab whose
                // collection contains the chosen name takes it as its text.
                ObservableCollection<string> dic = item.Tag as ObservableCollection<string>;
                if (dic != null && dic.Contains(k))
                {
                    item.Content = (splitButton.SelectedItem).ToString();
                    if (MarketMenu.SelectedItem == item)
                    {
                        MarketMenu_SelectionChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = item;
                    }
                    break;
                }
            }
        }

        private void QuotationPlugin_Loaded(object sender, RoutedEventArgs e)
        {
            InitialQuotationData(ViewModel.MenuId);
            // Works on a copy so the shared GB_RightMenuCell dictionary is left unchanged;
            // iterating the original while removing from the copy avoids changing the collection
            // being enumerated.
            Dictionary<string, string> headerMenuList = new Dictionary<string, string>(XmlGrobal.GB_RightMenuCell);
            // 如果是行情菜单则移除快速左键快速下单
            if (ViewModel.MenuId == 11113)
            {
                foreach (KeyValuePair<string, string> item in XmlGrobal.GB_RightMenuCell)
                {
                    if (item.Key == "sellMenu" || item.Key == "buyMenu" )
                    {
                        headerMenuList.Remove(item.Key);
                    }
                }
            }
            quote_datagrid.InitialContextMenu(headerMenuList, datagridMenuItem_Click);

            // Done in Loaded because the grid's template, and so its inner ScrollViewer, has to
            // exist before it can be searched.
            GetScrollViewer();

            this.MarketMenu.MouseLeftButtonUp -= MarketMenu_MouseLeftButtonUp;
            this.MarketMenu.MouseLeftButtonUp += MarketMenu_MouseLeftButtonUp;

            this.quote_datagrid.SetAllColumns(this.ViewModel.QuotationCol.GetDatagrid("Column").LstCols);

            this.quote_datagrid.InitialDatagrid();

            quote_datagrid.RegeditDataGridEvent();
            // InitialMarketMenu selects the first tab, which fills the grid; the columns are set
            // and the grid initialized before that, and display columns and sorting are applied
            // after.
            InitialMarketMenu();

            this.quote_datagrid.GetDisplayColumns();

            //为适应不同的皮肤，重设置stackpanel体的背景            
            StackPanel s = TreeHelper.FindChild<StackPanel>(this.MarketMenu, "sp");
            if (s != null)
            {
                // The "sp" StackPanel in the menu template gets the PubListColor brush resource.
                s.Background = this.FindResource("PubListColor") as Brush;
            }

            quote_datagrid.ViewModel.SortDataGridSource();
        }

        /// <summary>
        /// 左键单击MarketMenu空白的地方，恢复datagrid的排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // MouseLeftButtonUp is a bubbling event, so this also runs for clicks on tabs that do
            // not mark it handled, not only on empty space.
            quote_datagrid.Cancel_Sorting();
        }
        /// <summary>
        /// IHandle&lt;List&lt;string&gt;&gt;MsgHandle
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>

        void IHandle<List<string>>.MsgHandle(List<string> value, string srcHandleID)
        {
            //当自选股修改后，刷新显示
            if (srcHandleID.Equals("QuotationGrid"))
            {
                this.ViewModel.GetOptionalTabItems();
                ObservableCollection<string> ItemsSource = new ObservableCollection<string>(this.ViewModel.OptionalTabItems);

                foreach (object key in this.MarketMenu.Items)
                {
                    ListBoxItem item = key as ListBoxItem;
                    // Optional group tabs whose shown group no longer exists switch to the first
                    // remaining group name; ItemsSource[0] throws if no group is left.
                    if (item.Tag is System.Collections.ObjectModel.ObservableCollection<string> && !ItemsSource.Contains(item.Content.ToString()))
                    {
                        item.Content = ItemsSource[0];
                    }
                }

            }
        }
        void IHandle<MarketKey>.MsgHandle(MarketKey value, string srcHandleID)
        {
            if (value.pluginName == "QuotationGrid")
            {
                // The key is marked handled before the grid processes it so no other handler acts
                // on the same key press.
                value.keyEvent.Handled = true;
                quote_datagrid.DataGridHotKeyOperate(value, srcHandleID);
                if (value.curKey == System.Windows.Input.Key.Right)
                {
                    //如果右侧有覆盖的列，则滑一个单位
                    //首先得到当前滚动条的位置
                    var currentValue = this.innerScrollViewer.HorizontalOffset / this.innerScrollViewer.ScrollableWidth;

                    double? nextValue = quote_datagrid.MoveColumn(currentValue, Key.Right);
                    if (nextValue != null)
                    {
                        this.innerScrollViewer.ScrollToHorizontalOffset(Convert.ToDouble(nextValue));
                        // SetCurrentValue moves the bar without replacing the one-way binding on
                        // its Value property.
                        this.QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(nextValue));
                    }
                }
                if (value.curKey == System.Windows.Input.Key.Left)
                {
                    //如果左侧有覆盖的列，则滑一个单位
                    //首先得到当前滚动条的位置
                    var currentValue = this.innerScrollViewer.HorizontalOffset / this.innerScrollViewer.ScrollableWidth;

                    double? nextValue = quote_datagrid.MoveColumn(currentValue, System.Windows.Input.Key.Left);
                    if (nextValue != null)
                    {
                        this.innerScrollViewer.ScrollToHorizontalOffset(Convert.ToDouble(nextValue));
                        this.QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(nextValue));
                    }
                }
            }

        }

        void IHandle<bool>.MsgHandle(bool value, string srcHandleID)
        {
            // "syncRefresh" reloads the current tab's stocks by re-running the selection handler.
            if (srcHandleID == "syncRefresh")
            {
                // 同步行情版块行情股票
                this.MarketMenu_SelectionChanged(this.MarketMenu, null);
            }
        }
        public override void HideGridEvent()
        {
            // Teardown order: grid events, aggregator subscription, saved column widths, then the
            // stock feed subscription.
            if (quote_datagrid != null)
            {
                quote_datagrid.UnRegeditDatagridEvent();
                UnSubscribeIHandle();
                quote_datagrid.SaveDataGridColumnWidth();
                quote_datagrid.ViewModel.UnSubScribeDisplayStocks(null);
            }
        }

        public override void HideMainCtrlEvent()
        {
        }
        public override void ShowGridEvent()
        {
            // Subscribes to the aggregator again before reloading data, matching the unsubscribe
            // in HideGridEvent.
            SubscribeIHandle();
            SetCurrentSourceData();
            ShowQuotationPlugin();
        }

        public override void ShowMainCtrlEvent()
        {
            UpdateQuoteStock(Database.QuoteStock);
        }

        /// <summary>
        /// 根据代码中'.'之前的市场代码获取对应的菜单编号
        /// </summary>
        /// <param name="stockCode"></param>
        /// <returns></returns>
        private int GetMenuIdByStockCode(string stockCode)
        {
            // Only the part before the first '.' is compared with each MarketCode, e.g. "ABC.DEF"
            // gives "ABC"; a key with no '.' is compared whole. The first match wins and -1 means
            // no match; a null key throws.
            string key = stockCode.Split('.').First();
            foreach (MarketBelong mb  in XmlGrobal.marketBelongList)
            {
                if(mb.MarketCode == key)
                {
                    return mb.MenuID;
                }
            } 
            return -1;
        }

        #region 点击进度条

        void Block_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            double nowX = 0;
            // If the thumb is not found, the click is left to the default track behaviour.
            Thumb obj = TreeHelper.FindChild<Thumb>(QuoteScroll, "HsScrollViewer_Thumb");
            if (obj == null)
            {
                return;
            }

            // A click on the thumb is left alone so dragging works; a click elsewhere on the track
            // jumps to the position under the mouse.
            if (!obj.IsMouseOver)
            {
                // Maps the mouse X to an offset by scaling the whole content range over the track
                // length. Example: Maximum 600, ViewportSize 400, ActualWidth 548, lineButtonWidth
                // 24 gives 1000 / 500 = 2 per pixel, so a click at X 100 scrolls to 200.
                nowX = (QuoteScroll.Maximum + QuoteScroll.ViewportSize) / (QuoteScroll.ActualWidth - lineButtonWidth * 2) * Mouse.GetPosition(sender as FrameworkElement).X;

                //新代码把值赋给scollviewer
                innerScrollViewer.ScrollToHorizontalOffset(nowX);

                //把滚动值设置到滚动条上
                this.QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, nowX);

                // Handled so the track does not also apply its own page step after the jump.
                e.Handled = true;
            }
        }
#endregion

        private void QuotationPlugin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //上次得到宽度
            var lastWidth = quoteGrid.ActualWidth - cdef_scrollbar.MinWidth;

            //设置最大宽度

            this.cdef_marketMenu.MaxWidth = lastWidth > 0 ? lastWidth : quoteGrid.ActualWidth;

            // The tab bar width is what is left after the scroll bar column and both arrow
            // buttons, clamped at zero. Example: grid 900 and scroll column 200 give 700; with
            // buttons of 20 each, dWidth becomes 660.
            double dw = lastWidth - bt_leftMarketmenu.Width - bt_rightMarketmenu.Width;
            //设置标签栏宽度            
            this.dWidth = dw > 0 ? dw : 0;

            // The layout is redone at the current start index so the same first tab stays in view
            // after a resize.
            ActionMarkMenuWidth(this.dWidth,this.curIndex);   
        }

        /// <summary>
        /// Shows the tabs from index on that fit in dWidth and hides the rest, and shows the arrow
        /// buttons when all tabs together are wider than dWidth. It reads this.dWidth, and each
        /// item's container must already be generated, since a null container throws.
        /// </summary>
        private void ActionMarkMenuWidth(double dw, int index = 0)
        {
            if (MarketMenu == null)
            {
                return;
            }

            //记录二级菜单的所有子项
            List<ListBoxItem> allItems = new List<ListBoxItem>();

            //当前容器中子项的总长度
            double curWidth = 0;            

            //第一个放不下的子项
            ListBoxItem tempItem = null;

            //保存当前列表容器中，二级表头的宽度
            List<double> lbwList = new List<double>();

            //所有的列表容器
            foreach (Object it in MarketMenu.Items)
            {
                ListBoxItem lbitem = (ListBoxItem)MarketMenu.ItemContainerGenerator.ContainerFromItem(it) as ListBoxItem;
                // Every tab is made visible first so that widths can be measured and the hiding
                // below starts from a known state.
                lbitem.Visibility = Visibility.Visible;
                allItems.Add(lbitem);
                lbwList.Add(lbitem.ActualWidth);
            }

            double lWidth = 0;

            for (int i = 0; i < lbwList.Count; i++)
            {
                lWidth += lbwList[i];
            }

            // The arrow buttons depend on the total width of all tabs, not on the tabs from the
            // start index.
            if (lWidth > this.dWidth)
            {
                //如果超过当前行情列表的宽度
                if (this.bt_leftMarketmenu.Visibility != Visibility.Visible)
                {
                    //并且左右按钮不可见，将其显示
                    this.bt_leftMarketmenu.Visibility = Visibility.Visible;
                    this.bt_rightMarketmenu.Visibility = Visibility.Visible;
                }            
            }
            else
            {
                if (this.bt_leftMarketmenu.Visibility != Visibility.Collapsed)
                {
                    this.bt_leftMarketmenu.Visibility = Visibility.Hidden;
                    this.bt_rightMarketmenu.Visibility = Visibility.Hidden;
                }
            }

           

            //统计当前所有项宽度的总和
            for (int i = index; i < lbwList.Count; i++)
            {
                curWidth += lbwList[i];
            }

            //自动控制二级菜单布局
            double sumWidth = 0;
            // Example: widths 100, 120, 150, 200 with dWidth 300 and index 1. From the index the
            // sum is 470, over 300, so tab 0 is hidden, tabs 1 and 2 stay visible (sums 120 and
            // 270), and tab 3 pushes the sum to 470 and is hidden along with every tab after it.
            if (curWidth > this.dWidth)
            {
                for (int i = 0; i < lbwList.Count; i++)
                {                    
                    if (i < index)
                    {
                        //将之前的控件隐藏
                        allItems[i].Visibility = Visibility.Hidden;
                        continue;
                    }                   
                    ListBoxItem lbItem = allItems[i];
                    if (lbItem != null)
                    {
                        // A tab not yet measured has ActualWidth 0, so its MinWidth is used as its
                        // width.
                        if (lbItem.ActualWidth == 0)
                        {
                            sumWidth += lbItem.MinWidth;
                        }
                        else
                        {
                            sumWidth += lbItem.ActualWidth;
                        }                       

                        if (sumWidth > this.dWidth)
                        {
                            if (lbItem.Visibility != System.Windows.Visibility.Collapsed)
                            {
                                lbItem.Visibility = Visibility.Hidden;
                            }
                           
                            tempItem = lbItem;
                            break;
                        }

                        if (lbItem.Visibility != Visibility.Visible)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                }

                //当超过当前行情列表的宽度时，按照阐述顺序依次将其隐藏                
                if (tempItem != null)
                {

                    for (int i = allItems.IndexOf(tempItem); i < allItems.Count; i++)
                    {                                               
                        allItems[i].Visibility = Visibility.Hidden;
                    }
                }                
            }
            else
            {
                // When the tabs from the index fit, earlier tabs are walked backwards and shown
                // while the running total stays under dWidth. Example: widths 100, 120, 150,
                // dWidth 400, index 2: 150 + 120 = 270 and + 100 = 370, so both are shown.
                for (int i = index - 1; i >= 0; i--)
                {
                    curWidth += lbwList[i];
                    if (curWidth < this.dWidth)
                    {
                        allItems[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        allItems[i].Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// 标签栏向左移动一项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_leftMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the first tab is already visible; otherwise the start index
            // moves one tab left, not below zero.
            ListBoxItem firstItem = MarketMenu.ItemContainerGenerator.ContainerFromItem(MarketMenu.Items[0]) as ListBoxItem;
            if (firstItem.Visibility == Visibility.Visible)
            {
                return;
            }
            if (curIndex > 0)
            {
                curIndex--;
            }
            ActionMarkMenuWidth(this.dWidth, this.curIndex);
        }

        /// <summary>
        /// 标签栏向右移动一项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_rightMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            List<ListBoxItem> allItems = new List<ListBoxItem>();
            foreach (object it in MarketMenu.Items)
            {
                ListBoxItem lbitem = MarketMenu.ItemContainerGenerator.ContainerFromItem(it) as ListBoxItem;
                allItems.Add(lbitem);
            }
            // Nothing happens when the last tab is already visible; otherwise the start index
            // moves one tab right, up to the last tab.
            if (allItems.Last().Visibility == Visibility.Visible)
            {
                return;
            }
            if (curIndex < allItems.Count - 1)
            {
                curIndex++;
            }
            ActionMarkMenuWidth(this.dWidth, this.curIndex);
        }

        /// <summary>
        /// Queued after the column window closes to re-read the display columns.
        /// </summary>
        private void GetSortCol()
        {
            quote_datagrid.GetDisplayColumns();
        }

        /// <summary>
        /// Queued after the quotation setting window closes to re-read the display columns.
        /// </summary>
        private void GetColorCol()
        {
            quote_datagrid.GetDisplayColumns();
        }

        /// <summary>
        /// Queued after the header column window closes to re-read the display columns.
        /// </summary>
        private void GetCurrentCol()
        {
            quote_datagrid.GetDisplayColumns();
        }
    }
}
