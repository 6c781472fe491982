/*
 * Code-behind for a quotation panel that pairs a market menu with a stock grid (quote_datagrid)
 * and a custom horizontal scrollbar (QuoteScroll). On load it asks the view model for quotation
 * data and builds the market menu from either plate dictionaries or block definitions. It also
 * wires the grid's context menu and the scroll bar. Selecting a menu item runs
 * ControlSelectChanged, which fills the grid's pre-sort source, rebuilds its data and resubscribes
 * the displayed stocks; most handlers branch on the menu item's Tag type (plate code string, plate
 * dictionary, block member list or bound optional names). Event-aggregator messages drive
 * optional-list refreshes, hot-key column moves and reloads, while ShowGridEvent and HideGridEvent
 * take and release handlers and subscriptions as the panel is shown or hidden.
 */
using COM.Layout;
using COM.Model;
using COM.Service;
using COM.XmlOperate;
using DB.Database;
using EIRT.Controls;
using EIRT.Controls.BizHelper;
using EIRT.Controls.Convertor;
using EIRT.Controls.CONST;
using EIRT.Controls.HotKeyProvider;
using EIRT.Controls.HSHelper;
using EIRT.Controls.Translation;
using EIRT.Controls.ExportExcel;
using EIRT.Controls.UIHelp;
using H5SDK.Connection;
using H5SDK.Connection.XML;
using H5SDK.QuotaModule.ViewModel;
using H5SDK.QuotaModule.Control.View;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Controls.HotKeyProvider;
using HSUCF.WPF.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using H5SDK.QuotaModule.Base;
using Hundsun.Framework.H5Service.Http;
using Hundsun.Framework.H5Service.Context;
using Hundsun.Framework.H5Service.Proxy;
using System.Timers;

namespace H5SDK.QuotaModule.View
{
    public partial class DelistDataGrid : QuotationBase, IHandle<List<String>>, IHandle<MarketKey>, IHandle<Boolean>
    {
        #region 业务逻辑处理

        /// <summary>
        /// Typed view of DataContext; it returns null if the context was replaced by anything other
        /// than a DelistDataGridViewModel.
        /// </summary>
        public DelistDataGridViewModel ViewModel
        {
            get { return this.DataContext as DelistDataGridViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Found inside quote_datagrid's template during the Loaded setup; QuoteScroll mirrors and
        /// drives its horizontal offset.
        /// </summary>
        private ScrollViewer scrollView;
        private Track track;
        /// <summary>
        /// Width reserved at each end of QuoteScroll for the arrow buttons, used when turning a
        /// track click into an offset; replaced by the left button's width plus 6 when that button
        /// is found.
        /// </summary>
        private double btnHorizonOffset = 24;
        /// <summary>
        /// Width left for market menu items after both paging buttons; recomputed on each size
        /// change and reused by the paging buttons.
        /// </summary>
        private double menuAvailableWidth;
        /// <summary>
        /// Index of the first market menu item to show; moved by the left and right paging buttons
        /// and kept across resizes.
        /// </summary>
        private int menuStartIndex;

        /// <summary>
        /// Raised with the computed order price by quick buy or sell; handlers are supplied through
        /// RegeditQuickBuySell.
        /// </summary>
        public event Action<decimal> OnBuyClick;
        public event Action<decimal> OnSellClick;
        
        /// <summary>
        /// The view model becomes DataContext before InitializeComponent so XAML bindings resolve
        /// against it, and MenuId is set before the Loaded handler reads it.
        /// </summary>
        public DelistDataGrid(string quotaTypeName,int menuId)
        {
            this.ViewModel = new DelistDataGridViewModel();
            this.ViewModel.MenuId = menuId;
            InitializeComponent();           
            this.ViewModel.ChangeColumnHeader(quotaTypeName);
        }

        /// <summary>
        /// Registers this control with the event aggregator so the three MsgHandle overloads
        /// receive messages; called from ShowGridEvent and undone in HideGridEvent.
        /// </summary>
        public void SubscribeIHandle()
        {
            UcfContext.EventAggregator.Subscribe(this);
        }

        public void UnSubscribeIHandle()
        {
            UcfContext.EventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a repeated registration from subscribing
        /// the same delegate twice, so one right-click order raises one callback.
        /// </summary>
        public override void RegeditQuickBuySell(Action<Decimal> quickBuy, Action<Decimal> quickSell)
        {
            OnBuyClick -= quickBuy;
            OnBuyClick += quickBuy;
            OnSellClick -= quickSell;
            OnSellClick += quickSell;
        }

        /// <summary>
        /// Rebuilds MarketMenu from scratch in a fixed order: the all-markets item first, then
        /// plate or block items, then the optional-stock item last; selecting index 0 at the end
        /// runs ControlSelectChanged for the all-markets item.
        /// </summary>
        public override void InitialMarketMenu()
        {
            MarketMenu.Items.Clear();
            //[全部市场]----全部市场的菜单
            ListBoxItem itemAllMarked = new ListBoxItem();
            itemAllMarked.Content = SdkConnection.Instance.m_MarketCodeName["Banner_AllMarketPlate"];
            itemAllMarked.Style = this.FindResource(HSParameter.PLUGIN_THEME_TWO) as Style;
            itemAllMarked.Margin = new Thickness(1, 0, 0, 0);
            MarketMenu.Items.Add(itemAllMarked);

            // 板块显示
            #region
            if (EirtConfig.UseBlock == false)
            {
                //[全部市场]
                if (this.ViewModel.plateDic.Count == 1)
                {
                    // With exactly one market, its plates are listed directly as flat items sorted
                    // by plate code, each Tag holding the plain code string.
                    var firstItem = this.ViewModel.plateDic.FirstOrDefault();
                    var plates = firstItem.Value;
                    List<string> platesCodeList = new List<string>(plates.Keys);
                    platesCodeList.Sort();
                    foreach (var plateCode in platesCodeList)
                    {
                        var plateName = plates[plateCode];
                        ListBoxItem itemQuoteSearch = new ListBoxItem();
                        itemQuoteSearch.Content = plateName;
                        itemQuoteSearch.Tag = plateCode;
                        itemQuoteSearch.Style = this.FindResource(HSParameter.PLUGIN_THEME_TWO) as Style;
                        itemQuoteSearch.MinWidth = 100;
                        itemQuoteSearch.Margin = new Thickness(1, 0, 0, 0);
                        MarketMenu.Items.Add(itemQuoteSearch);
                    }
                }
                else
                {
                    // With several markets, a market holding more than one plate gets one item
                    // whose Tag dictionary starts with the market code mapped to its name,
                    // followed by its plates; a market with exactly one plate gets an item tagged
                    // with the market code; a market with no plates gets no item.
                    foreach (var kv in this.ViewModel.plateDic)
                    {
                        ListBoxItem listitem = new ListBoxItem();
                        string merketName = SnapShotCaches.Instance.GetMarketName(kv.Key);
                        Dictionary<string, string> platesDic = kv.Value;
                        if (platesDic.Count > 1)
                        {
                            Dictionary<string, string> plates = new Dictionary<string, string>();
                            plates.Add(kv.Key, merketName);
                            foreach (var item in platesDic)
                            {
                                plates.Add(item.Key, item.Value);
                            }
                            listitem.Content = merketName;
                            listitem.MinWidth = 100;
                            listitem.Tag = plates;
                            listitem.Style = this.FindResource(HSParameter.PLUGIN_THEME_THREE) as Style;
                            listitem.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(listitem);
                        }
                        else if (platesDic.Count == 1)
                        {
                            ListBoxItem itemlittle = new ListBoxItem();
                            itemlittle.Content = merketName;
                            itemlittle.MinWidth = 100;
                            itemlittle.Tag = kv.Key;
                            itemlittle.Style = this.FindResource(HSParameter.PLUGIN_THEME_TWO) as Style;
                            itemlittle.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(itemlittle);
                        }
                    }
                }
            }
            else
            {
                // Block mode keeps the global blocks belonging to each market in the view model's
                // market list, ordered by that list, and each becomes a BlockItemCtrl that reports
                // selection through ControlSelectChanged.
                List<Tuple<string, BlockInfo>> listblocks = new List<Tuple<string, BlockInfo>>();
                foreach (var x in this.ViewModel.MarketList)
                {
                    foreach (Tuple<string, BlockInfo> tuple in XmlGrobal.GB_BlockDic)
                    {
                        if (tuple.Item1 == x)
                        {
                            listblocks.Add(tuple);
                        }
                    }
                }
                foreach (Tuple<string, BlockInfo> tuple in listblocks)
                {                 
                    BlockItemCtrl plateitemCtrl = new BlockItemCtrl(MarketMenu, ControlSelectChanged,tuple.Item2);
                    MarketMenu.Items.Add(plateitemCtrl);
                }              
            }

            #endregion

            // 板块ID
            #region

            //[自选股]---在配置文件中配置的自选股
            ListBoxItem itemOptionalMarked = new ListBoxItem();
            // The optional item shows the first configured optional list name and binds its Tag to
            // OptionalTabItems, which is how other handlers recognise it; First throws if no
            // optional list is configured.
            itemOptionalMarked.Content = Database.OptionStockList.Keys.First<string>();
            Binding bindingTag = new Binding("OptionalTabItems");
            itemOptionalMarked.SetBinding(ListBoxItem.TagProperty, bindingTag);
            itemOptionalMarked.Style = this.FindResource(HSParameter.PLUGIN_THEME_FORTH) as Style;
            itemOptionalMarked.Margin = new Thickness(1, 0, 0, 0);
            MarketMenu.Items.Add(itemOptionalMarked);

            #endregion

            // Detach-then-attach avoids a duplicate handler when the menu is rebuilt; setting
            // SelectedIndex afterwards fires that handler once for the first item.
            MarketMenu.SelectionChanged -= ControlSelectChanged;
            MarketMenu.SelectionChanged += ControlSelectChanged;
            MarketMenu.SelectedIndex = 0; //默认显示第一个
        }

        /// <summary>
        /// Delegates to the view model; the Loaded handler calls it with the menu id set in the
        /// constructor.
        /// </summary>
        public override void InitialQuotationData(int MenuId)
        {
            this.ViewModel.InitialQuotationData(MenuId);
        }

        /// <summary>
        /// Delegates to the view model; ShowGridEvent calls it before ShowQuotationPlugin reselects
        /// the current stock.
        /// </summary>
        public void SetCurrentSourceData()
        {
            this.ViewModel.SetCurrentSourceData();
        }

        #region 交易网关

        /// <summary>
        /// Exposes the view model's column configuration, the same one the header and column
        /// setting dialogs edit.
        /// </summary>
        public override ConfigGroup GetConfigGroup()
        {
            return this.ViewModel.QuotationCol;
        }


        #endregion

        #region 行情插件右键右击快捷下单

        /// <summary>
        /// 快速买卖下单
        /// </summary>
        /// <param name="e"></param>
        private void datagrid_RightKey_QuickBuySell(EntrustType e)
        {
            // Without a current quote stock no order can be prefilled, so a login message is shown
            // and no event is raised.
            if (Database.QuoteStock == null)
            {
                HsMessageBox.Show(Application.Current.MainWindow,
                                  XmlGrobal.GB_MessageBoxDic["TradeConfig_LoginMess"]);
                return;
            }
            Stock selectedStock = quote_datagrid.GetDatagridSelectItem();
            if (selectedStock == null)
            {
                return;
            }
            // Buy is priced from the offer group and sell from the bid group, with last price and
            // previous close also passed to PriceHelper; any other entrust type is priced and
            // raised as a buy.
            switch (e)
            {
                case EntrustType.Buy:
                    decimal price = PriceHelper.GetPrice(selectedStock.OfferGroup, EntrustType.Buy, selectedStock.LastPx, selectedStock.PreclosePrice);
                    // With no handler registered the price is computed and nothing is raised.
                    if (OnBuyClick != null)
                        OnBuyClick(price);
                    break;
                case EntrustType.Sell:
                    decimal sellPrice = PriceHelper.GetPrice(selectedStock.BidGroup, EntrustType.Sell, selectedStock.LastPx, selectedStock.PreclosePrice);
                    if (OnSellClick != null)
                        OnSellClick(sellPrice);
                    break;
                default:
                    decimal price2 = PriceHelper.GetPrice(selectedStock.OfferGroup, EntrustType.Buy, selectedStock.LastPx, selectedStock.PreclosePrice);
                    if (OnBuyClick != null)
                        OnBuyClick(price2);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// 刷新行情插件
        /// </summary>
        /// <param name="quoteStock"></param>
        public void UpdateQuoteStock(Stock quoteStock)
        {
            // A stock found in the full list moves the menu to its market and, only if that market
            // was found, selects it in the grid; a stock absent from the list, or a null stock,
            // selects the first grid row and makes it current instead.
            if (quoteStock != null)
            {
                // The match is by quote type code and product code, not by reference.
                Stock findStock = Database.AllStockList.FirstOrDefault(q => q.HqTypeCode == quoteStock.HqTypeCode && q.ProdCode == quoteStock.ProdCode);
                if (findStock != null)
                {
                    if (SetSelectMenuItem(quoteStock))
                    {
                        SetDatagridSelectItem(quoteStock);
                    }
                }
                else //不存在，则默认选择第一个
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

        public void SetDatagridSelectItem(Stock stock)
        {
            quote_datagrid.SetDatagridSelectItem(stock);
        }

        /// <summary>
        /// Finds which market's snapshot list holds the stock, selects the menu item for that
        /// market and returns whether a market was found; the grid row itself is left to the
        /// caller.
        /// </summary>
        public bool SetSelectMenuItem(Stock stock)
        {
            bool flag = false;
            string market = string.Empty;
            // Contains uses the list's own equality, so the stock must match an entry in
            // snapshotList; the first market holding it wins.
            foreach (var item in this.ViewModel.snapshotList)
            {
                if (item.Value.Contains(stock))
                {
                    market = item.Key;
                    break;
                }
            }

            if (market != string.Empty)
            {
                flag = true;
                bool flagSet = false;
                // Dictionary-tagged items are matched by key, so a plate inside a multi-plate item
                // is found; that item's text switches to the plate's name and it is selected.
                // String-tagged items must equal the market code exactly.
                foreach (ListBoxItem ele in MarketMenu.Items)
                {
                    if (ele.Tag != null)
                    {
                        Dictionary<string, string> sub1pro = ele.Tag as Dictionary<string, string>;
                        if (sub1pro != null)
                        {
                            if (sub1pro.ContainsKey(market))
                            {
                                foreach (ListBoxItem element in MarketMenu.Items)
                                {
                                    Dictionary<string, string> proDic = element.Tag as Dictionary<string, string>;
                                    if (proDic != null && proDic.ContainsKey(market))
                                    {
                                        element.Content = proDic[market];
                                        // Assigning the item that is already selected raises no
                                        // SelectionChanged, so the handler is called directly with
                                        // a null event argument to reload the grid for the new
                                        // plate.
                                        if (MarketMenu.SelectedItem == element)
                                        {
                                            ControlSelectChanged(MarketMenu, null);
                                        }
                                        else
                                        {
                                            MarketMenu.SelectedItem = element;
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        else
                        {
                            if (ele.Tag.ToString() == market)
                            {
                                MarketMenu.SelectedItem = ele;
                                break;
                            }
                        }
                    }
                }
                // When the now-selected item is tagged with a non-empty string collection, as the
                // optional item is, the selection falls back to index 0.
                if (!flagSet)
                {
                    if (MarketMenu.SelectedItem != null)
                    {
                        ICollection<string> lis = (MarketMenu.SelectedItem as ListBoxItem).Tag as ICollection<string>;
                        if (lis != null && lis.Count > 0)
                        {
                            MarketMenu.SelectedIndex = 0;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 展示行情插件
        /// </summary>
        public override void ShowMainCtrlEvent()
        {
            // Reapplies the global current quote stock to this panel when the main control is
            // shown.
            UpdateQuoteStock(Database.QuoteStock);
        }


        /// <summary>
        /// Grid events are registered before the stock is reselected, and displayed stocks are
        /// subscribed last.
        /// </summary>
        public void ShowQuotationPlugin()
        {
            quote_datagrid.RegeditDataGridEvent();
            UpdateQuoteStock(Database.QuoteStock);
            quote_datagrid.ViewModel.SubScribeDisplayStocks();
        }

        #region 行情插件滚动条相关
        /// <summary>
        /// 行情滚动相关
        /// </summary>
        private void InitialDataGridScrollViewer()
        {
            // The template's scroll viewer hides its own horizontal bar because QuoteScroll
            // replaces it; the DeleteV app setting equal to Hidden also hides the vertical bar,
            // while any other value or a missing key leaves it automatic.
            scrollView = UICommerHelp.GetChildObject<ScrollViewer>(quote_datagrid, "PART_QuotationScrollViewer");
            scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            if (ConfigurationManager.AppSettings["DeleteV"] == "Hidden")
            {
                scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            if (scrollView == null)
            {
                return;
            }
            // One-way bindings make QuoteScroll's maximum follow the viewer's scrollable width and
            // its value follow the viewer's offset; moving the viewer from the bar is done by
            // QuoteScroll_Scroll and the track click handler.
            Binding bingdingmax = new Binding();
            bingdingmax.Source = scrollView;
            bingdingmax.Path = new PropertyPath("ScrollableWidth");
            bingdingmax.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.QuoteScroll, ScrollBar.MaximumProperty, bingdingmax);
            Binding bingdingval = new Binding();
            bingdingval.Source = scrollView;
            bingdingval.Path = new PropertyPath("HorizontalOffset");
            bingdingval.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.QuoteScroll, ScrollBar.ValueProperty, bingdingval);

            // The measured arrow width plus 6 replaces the default 24 reserved at each end.
            RepeatButton repeateLeftButton = TreeHelper.FindChild<RepeatButton>(QuoteScroll, "PART_QuoteLeftButton");
            if (repeateLeftButton != null)
            {
                btnHorizonOffset = repeateLeftButton.ActualWidth + 6;
            }
            // Track clicks are intercepted in the preview phase so a click beside the thumb jumps
            // straight to that position instead of the track's own handling.
            track = TreeHelper.FindChild<Track>(QuoteScroll, "PART_QuoteTrack");
            if (track != null)
            {
                track.PreviewMouseDown -= Track_PreviewMouseDown;
                track.PreviewMouseDown += Track_PreviewMouseDown;
            }


        }



        /// <summary>
        /// Maps a click on the track to a proportional offset: content length (Maximum plus
        /// ViewportSize) over usable track width (bar width minus both arrow widths), times click
        /// x. Example: Maximum 600, viewport 400, bar width 548 and arrow offset 24 give 1000 / 500
        /// × 250 = 500 for a click at x 250. Clicks on the thumb fall through so it can still be
        /// dragged.
        /// </summary>
        void Track_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            double curValue = 0;
            Thumb thumb = TreeHelper.FindChild<Thumb>(QuoteScroll, "PART_QuoteThumb");
            if (thumb == null)
            {
                return;
            }
            if (!thumb.IsMouseOver)
            {
                double totalLength = QuoteScroll.Maximum + QuoteScroll.ViewportSize; //滚动条的总长度
                double ActualWidth = QuoteScroll.ActualWidth - btnHorizonOffset * 2; //纯轨道的长度
                //鼠标点击位置的长度 主要下面这一行计算获取当前鼠标点击代表的滚动条长度，推算出当前的滚动条值
                double perUnit = e.GetPosition(sender as FrameworkElement).X;
                curValue = totalLength / ActualWidth * perUnit;
                scrollView.ScrollToHorizontalOffset(curValue);
                // SetCurrentValue moves the bar without removing its one-way Value binding, which
                // a plain assignment would replace.
                QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, curValue);
                // Marking the event handled stops the track from also acting on the click.
                e.Handled = true;
            }
        }

        #endregion


        /// <summary>
        /// 设置表头
        /// </summary>
        private void OpenDatagridColumnHeadSetWindow()
        {
            // The dialog is modal; once it closes, the displayed columns are reloaded for the
            // current tab's flag through a dispatcher-queued call.
            WindowSample win = new EIRT.Controls.WindowSample(this.ViewModel.QuotationCol.GetDatagrid(HSParameter.CONFIG_QUOTE));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() => quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag)));
        }

        /// <summary>
        /// Clicks a repeat button in code through its UI automation invoke pattern.
        /// </summary>
        private void LineRepeatButton_Click(RepeatButton line)
        {
            RepeatButtonAutomationPeer peer = new RepeatButtonAutomationPeer(line);

            IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            provider.Invoke();
        }

        /// <summary>
        /// Pushes the dragged bar value into the scroll viewer, since the bindings only carry
        /// values from viewer to bar.
        /// </summary>
        private void QuoteScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (scrollView == null)
            {
                return;
            }
            scrollView.ScrollToHorizontalOffset(QuoteScroll.Value);
        }

        /// <summary>
        /// 设置显示表头
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void setColumn_Click(object sender, RoutedEventArgs e)
        {
            // Same modal dialog and deferred column reload as OpenDatagridColumnHeadSetWindow,
            // exposed as a click handler.
            WindowSample win = new EIRT.Controls.WindowSample(this.ViewModel.QuotationCol.GetDatagrid(HSParameter.CONFIG_QUOTE));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() => quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag)));
        }

        #region 行情插件右键菜单实现事件

        /// <summary>
        /// Dispatches the grid context menu on the clicked item's Tag string; the chart, detail and
        /// K-line entries only set the current layout's panel and plugin ids, the rest open dialogs
        /// or act on the grid, and an unknown tag does nothing.
        /// </summary>
        public void datagridMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem sendMenuItem = sender as MenuItem;
            if (sendMenuItem.Tag.ToString() == "chart_分析图")
            {
                LayoutOperation.CurLayout.CurPanelId = 1;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (sendMenuItem.Tag.ToString() == "detail_分时成交")
            {
                LayoutOperation.CurLayout.CurPanelId = 2;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (sendMenuItem.Tag.ToString() == "kDetail_K线图")
            {
                LayoutOperation.CurLayout.CurPanelId = 3;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (sendMenuItem.Tag.ToString() == "addOptional_加自选")
            {
                // After the add dialog closes, the optional stock list is saved and the optional
                // tab names are reloaded.
                AddStockWind newwind = new AddStockWind();
                newwind.ShowDialog();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                this.ViewModel.GetOptionalTabItems();
            }
            else if (sendMenuItem.Tag.ToString() == "exportExcel_导出至EXCEL")
            {
                // The suggested name is the selected menu item's text, or a fixed default when
                // empty; the exported rows are a new list built from the grid's current data
                // source, and SaveToExcel gets both the full path and the bare file name.
                SaveFileDialog fileDialog = new SaveFileDialog();
                string fileName = (MarketMenu.SelectedItem as ListBoxItem).Content.ToString();
                fileDialog.FileName = fileName == string.Empty ? "行情插件" : fileName;
                fileDialog.Filter = "CSV (*.csv)|*.csv|EXCEL Office 97-2003 (*.xls)|*.xls";
                bool? res = fileDialog.ShowDialog();
                if (res == true)
                {
                    string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileDialog.SafeFileName);
                    this.ViewModel.SaveToExcel(fileDialog.FileName, fileNameWithoutExtension, new List<Stock>(quote_datagrid.ViewModel.StockDataSource));
                }
            }
            else if (sendMenuItem.Tag.ToString() == "quickBuy_快速买入")
            {
                datagrid_RightKey_QuickBuySell(EntrustType.Buy);
            }
            else if (sendMenuItem.Tag.ToString() == "quickSell_快速卖出")
            {
                datagrid_RightKey_QuickBuySell(EntrustType.Sell);
            }
            else if (sendMenuItem.Tag.ToString() == "SetHeader_设置表头")
            {
                OpenDatagridColumnHeadSetWindow();
            }
            else if (sendMenuItem.Tag.ToString() == "DeleteOptional_删除自选")
            {
                quote_datagrid.DeleteOptionalStock();
            }
            else if (sendMenuItem.Tag.ToString() == "SetColumn_设置列宽")
            {
                OpenQuotationSettingWindow();
            }
        }

        /// <summary>
        /// Opens the quota setting dialog over the same column configuration and reloads the
        /// displayed columns afterwards, as the header dialog does.
        /// </summary>
        private void OpenQuotationSettingWindow()
        {
            Window win = new EIRT.Controls.QuotaSetting(this.ViewModel.QuotationCol.GetDatagrid(HSParameter.CONFIG_QUOTE));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() => quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag)));
        }
        #endregion

        //市场切换相关的响应
        private void ControlSelectChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also called directly with a null event argument to reload the current selection. The
            // item's text decides optional mode, and its Tag type picks the data source: block
            // members, the all-markets name, or a lookup by name and market.
            ListBoxItem selectItem = (sender as HsListBox).SelectedItem as ListBoxItem;
            if (selectItem == null)
            {
                return;
            }
            string curName = selectItem.Content.ToString();
            // An item whose text is an optional list name turns the grid's optional-stock handling
            // on; any other item turns it off.
            if (Database.OptionStockList.Keys.Contains(curName))
            {
                SetVisibility(true);
            }
            else
            {
                SetVisibility(false);
            }
            string market = string.Empty;

            // For multi-plate items the market code is the dictionary key whose value equals the
            // shown text; no match yields a null key.
            Dictionary<string, string> dic = selectItem.Tag as Dictionary<string, string>;
            if (dic != null)
            {
                market = dic.Where<KeyValuePair<string, string>>(q => q.Value == curName).FirstOrDefault().Key;
            }

            // Displayed stocks are cleared and unsubscribed before the new source is set, and
            // SetDisplayStocksAndSub at the end subscribes the new ones.
            quote_datagrid.ClearDisplayStockAndUnsub();
            #region showBlock
            List<BlockMber> codelist = selectItem.Tag as List<BlockMber>;
            if (codelist != null)
            {
                List<Stock> sourceStocks = new List<Stock>();
                foreach (BlockMber bmber in codelist)
                {
                    // Each member's market code is cut at the first dot to get the key into
                    // marketStockList; members whose product code is not found there are skipped.
                    string refHqType = bmber.marketCode.Split('.').First();
                    Stock item = this.ViewModel.marketStockList[refHqType].FirstOrDefault(q => q.ProdCode == bmber.code);
                    if (item != null)
                    {
                        sourceStocks.Add(item);
                    }
                }
                quote_datagrid.ViewModel.StockSourceBefSort = sourceStocks;
            }

            //全部市场
            else if (curName.Equals(SdkConnection.Instance.m_MarketCodeName["Banner_AllMarketPlate"]))
            {
                // The all-markets item selects every market and clears the grid's optional name.
                quote_datagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectStockCodeList(H5SDK.QuotaModule.Base.QuotationBase.QUOTATION_ALLMARKET, "");
                quote_datagrid.optionalName = string.Empty;
            }
            //是自选股
            else
            {
                // Otherwise the grid keeps the optional list name only when the text is one, and
                // the source is selected by that text with the market code resolved above, which
                // stays empty for items without a plate dictionary.
                if (Database.OptionStockList.ContainsKey(curName))
                {
                    quote_datagrid.optionalName = curName;
                }
                else
                {
                    quote_datagrid.optionalName = string.Empty;
                }
                quote_datagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectStockCodeList(curName, market);
            }
            #endregion

            // The data source is built from the pre-sort list; with no rows the grid is told to
            // change its quote stock, and the shown stocks are then subscribed.
            quote_datagrid.ViewModel.CreateSourceData();
            if (quote_datagrid.ViewModel.StockDataSource.Count == 0)
            {
                quote_datagrid.ChangeQuoteStock();
            }
            quote_datagrid.SetDisplayStocksAndSub();
        }

        /// <summary>
        /// 控制取消自选股显示
        /// </summary>
        /// <param name="flag"></param>
        private void SetVisibility(bool flag)
        {
            // Runs on every selection change, so optional handling is registered or unregistered
            // each time.
            if (flag)
            {
                quote_datagrid.RegeditOptional();
            }
            else
            {
                quote_datagrid.UnRegeditOptional();
            }
        }

        #region 市场菜单宽度适配

        /// <summary>
        /// Gives tab items half of the height left after the button panel, caps the menu at grid
        /// width minus the scrollbar column's minimum, or the whole width if that is not positive,
        /// and gives the items that width minus both paging buttons, floored at 0. Example: grid
        /// 800, scrollbar minimum 200 and 20-wide buttons give a menu cap of 600 and 560 for items.
        /// </summary>
        private void DelistQuotation_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = e.NewSize.Height;
            this.ViewModel.TabcontrolHeight = height;
            this.ViewModel.TabItemHeight = (height - btStackPanel.ActualHeight) / 2;
            double menuWidth = quoteGrid.ActualWidth - cdef_scrollbar.MinWidth;
            cdef_marketMenu.MaxWidth = menuWidth > 0 ? menuWidth : quoteGrid.ActualWidth;
            double itemsWidth = menuWidth - bt_leftMarketmenu.Width - bt_rightMarketmenu.Width;
            menuAvailableWidth = itemsWidth > 0 ? itemsWidth : 0;
            UpdateMarketMenuVisibility(menuAvailableWidth, menuStartIndex);
        }

        /// <summary>
        /// 根据可用宽度从起始位置开始显示市场菜单项
        /// </summary>
        /// <param name="availableWidth"></param>
        /// <param name="startIndex"></param>
        private void UpdateMarketMenuVisibility(double availableWidth, int startIndex = 0)
        {
            if (MarketMenu == null)
            {
                return;
            }
            double remainWidth = 0;
            ListBoxItem overflowItem = null;
            List<ListBoxItem> menuItems = new List<ListBoxItem>();
            List<double> itemWidths = new List<double>();
            foreach (object item in MarketMenu.Items)
            {
                // All containers are reset to visible and their last laid-out widths recorded; an
                // item never measured reports 0, which the fitting loop replaces with its
                // MinWidth.
                ListBoxItem container = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                container.Visibility = Visibility.Visible;
                menuItems.Add(container);
                itemWidths.Add(container.ActualWidth);
            }

            double totalWidth = 0;
            for (int i = 0; i < itemWidths.Count; i++)
            {
                totalWidth += itemWidths[i];
            }
            // Whether the paging buttons show depends on the total width only, not on startIndex.
            if (totalWidth > availableWidth)
            {
                if (bt_leftMarketmenu.Visibility != Visibility.Visible)
                {
                    bt_leftMarketmenu.Visibility = Visibility.Visible;
                    bt_rightMarketmenu.Visibility = Visibility.Visible;
                }
            }
            else if (bt_leftMarketmenu.Visibility != Visibility.Collapsed)
            {
                bt_leftMarketmenu.Visibility = Visibility.Collapsed;
                bt_rightMarketmenu.Visibility = Visibility.Collapsed;
            }

            for (int i = startIndex; i < itemWidths.Count; i++)
            {
                remainWidth += itemWidths[i];
            }

            double usedWidth = 0;
            // Example: widths 100, 120, 80, 150, available 250, start 1: the remaining 350 exceeds
            // 250, item 0 collapses, items 1 and 2 use 200, and item 3 would reach 350, so it and
            // everything after it collapse.
            if (remainWidth > availableWidth)
            {
                for (int i = 0; i < itemWidths.Count; i++)
                {
                    if (i < startIndex)
                    {
                        menuItems[i].Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ListBoxItem current = menuItems[i];
                        if (current != null)
                        {
                            // An item with zero actual width counts its MinWidth instead, 100 for
                            // plate and market items.
                            if (current.ActualWidth == 0)
                            {
                                usedWidth += current.MinWidth;
                            }
                            else
                            {
                                usedWidth += current.ActualWidth;
                            }
                            if (usedWidth > availableWidth)
                            {
                                if (current.Visibility != Visibility.Collapsed)
                                {
                                    current.Visibility = Visibility.Collapsed;
                                }
                                overflowItem = current;
                                break;
                            }
                            if (current.Visibility != Visibility.Visible)
                            {
                                current.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                if (overflowItem != null)
                {
                    for (int i = menuItems.IndexOf(overflowItem); i < menuItems.Count; i++)
                    {
                        menuItems[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // Everything from startIndex fits, so earlier items are added backwards. Example:
                // widths 100, 120, 80, available 300, start 2: the remaining 80 plus 120 gives
                // 200, which shows item 1; adding 100 gives 300, which is not below 300, so item 0
                // collapses.
                for (int i = startIndex - 1; i >= 0; i--)
                {
                    remainWidth += itemWidths[i];
                    if (remainWidth < availableWidth)
                    {
                        menuItems[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        menuItems[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        #endregion

        #region 市场下拉菜单选择

        /// <summary>
        /// The split button's Tag is its plate dictionary; the chosen plate name is mapped back to
        /// its key, and the menu item owning that key shows the name and is selected, or reloaded
        /// directly if already selected. Marking handled stops the event bubbling to MarketMenu's
        /// own SelectionChanged.
        /// </summary>
        private void PlateSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            HsSplitButton splitButton = sender as HsSplitButton;
            if (splitButton.SelectedItem == null)
            {
                return;
            }
            string market = (splitButton.Tag as Dictionary<string, string>).Where<KeyValuePair<string, string>>(q => q.Value == splitButton.SelectedItem.ToString()).FirstOrDefault().Key;
            foreach (object item in MarketMenu.Items)
            {
                ListBoxItem menuItem = item as ListBoxItem;
                Dictionary<string, string> plates = menuItem.Tag as Dictionary<string, string>;
                if (plates != null && plates.ContainsKey(market))
                {
                    menuItem.Content = splitButton.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem == menuItem)
                    {
                        ControlSelectChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = menuItem;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Works like the plate split button over the bound optional names, except that the
        /// plate-management entry opens the custom selection dialog, reloads optional names and
        /// reloads the current selection instead.
        /// </summary>
        private void OptionalSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            HsSplitButton splitButton = sender as HsSplitButton;
            if (splitButton.SelectedItem == null)
            {
                return;
            }
            string selectedName = splitButton.SelectedItem.ToString();
            //自选板块管理
            if (selectedName == this.ViewModel.str_optPlateManage)
            {
                Window win = new EIRT.Controls.CustomSel();
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
                this.ViewModel.GetOptionalTabItems();
                ControlSelectChanged(MarketMenu, null);
                return;
            }
            foreach (object item in MarketMenu.Items)
            {
                ListBoxItem menuItem = item as ListBoxItem;
                ObservableCollection<string> optionalNames = menuItem.Tag as ObservableCollection<string>;
                if (optionalNames != null && optionalNames.Contains(selectedName))
                {
                    menuItem.Content = splitButton.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem == menuItem)
                    {
                        ControlSelectChanged(MarketMenu, null);
                    }
                    else
                    {
                        MarketMenu.SelectedItem = menuItem;
                    }
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Any left click on the market menu cancels the grid's current sorting.
        /// </summary>
        private void MarketMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            quote_datagrid.Cancel_Sorting();
        }

        #region 注册事件


        /// <summary>
        /// One-time setup in order: data for the menu id, context menu, scroll bar wiring, then the
        /// market menu, whose initial selection already fills the grid, then the default tab flag
        /// and column setup, with a final sort of the grid source.
        /// </summary>
        private void DelistQuotation_Loaded(object sender, RoutedEventArgs e)
        {
            InitialQuotationData(this.ViewModel.MenuId);
            quote_datagrid.InitialContextMenu(XmlGrobal.GB_DelistRightMenuCell, datagridMenuItem_Click);
            InitialDataGridScrollViewer();
            InitialMarketMenu();
            MarketMenu.MouseLeftButtonUp -= MarketMenu_MouseLeftButtonUp;
            MarketMenu.MouseLeftButtonUp += MarketMenu_MouseLeftButtonUp;
            listBoxSimpleMenu.SelectionChanged -= listBoxSimpleMenu_SelectionChanged;
            listBoxSimpleMenu.SelectionChanged += listBoxSimpleMenu_SelectionChanged;

            //默认关注
            this.ViewModel.selectItemFlag = "concer_个股关注";
            // The default tab uses this buy/sell flag; listBoxSimpleMenu_SelectionChanged switches
            // it to Hidden for the other tabs.
            quote_datagrid.BuySellFlag = "外汇数据";

            quote_datagrid.SetAllColumns(this.ViewModel.QuotationCol.GetDatagrid(HSParameter.CONFIG_QUOTE).LstCols);
            quote_datagrid.InitialDatagrid();
            quote_datagrid.RegeditDataGridEvent();
            quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag);

            // Paints the first market-menu panel with a theme brush when the template provides
            // that panel.
            StackPanel panel = TreeHelper.FindChild<StackPanel>(MarketMenu, "PART_StackPanel_MarketMenu_0");
            if (panel != null)
            {
                panel.Background = this.FindResource(HSParameter.PLUGIN_THEME_TWO) as Brush;
            }
            quote_datagrid.ViewModel.SortDataGridSource();
        }

        /// <summary>
        /// Tab tags are the column flags: the default tab restores the buy/sell flag, any other tab
        /// hides it, and the columns are reloaded for the stored flag even when no tab is selected.
        /// </summary>
        private void listBoxSimpleMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem selectTabItem = (sender as HSUCF.WPF.Controls.HsTabControl).SelectedItem as TabItem;
            if (selectTabItem != null)
            {
                if (selectTabItem.Tag.ToString() == "concer_个股关注")
                {
                    quote_datagrid.BuySellFlag = "外汇数据";
                }
                else
                {
                    quote_datagrid.BuySellFlag = "Hidden";
                }
                this.ViewModel.selectItemFlag = selectTabItem.Tag.ToString();
            }
            quote_datagrid.GetDisplayColumns(this.ViewModel.selectItemFlag);
        }

        #endregion
        #region 实现等实例接口--其他插件照样修改以下
        /// <summary>
        /// 展现自选
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        public void MsgHandle(List<string> value, string srcHandleID)
        {
            // Only AddOptionalStock messages act: optional names are reloaded, and an
            // optional-tagged menu item whose text is no longer in the list is reset to the first
            // name.
            if (srcHandleID.Equals("AddOptionalStock"))
            {
                this.ViewModel.GetOptionalTabItems();
                ObservableCollection<string> values = new ObservableCollection<string>(this.ViewModel.OptionalTabItems);
                foreach (var ele in MarketMenu.Items)
                {
                    var elelstr = ele as ListBoxItem;
                    if (elelstr.Tag is ObservableCollection<string> && !values.Contains(elelstr.Content.ToString()))
                    {
                        elelstr.Content = values[0].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 展现行情插件
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        public void MsgHandle(MarketKey value, string srcHandleID)
        {
            // Hot keys act only when addressed to this plugin's name; the key is consumed and
            // passed to the grid, and Left or Right also move the horizontal view by a column.
            if (value.pluginName == "DelistDataGrid")
            {
                value.keyEvent.Handled = true;
                quote_datagrid.DataGridHotKeyOperate(value, srcHandleID);

                if (value.curKey == Key.Right)
                {
                    // The offset as a fraction of the scrollable width goes to MoveColumn, which
                    // returns a new absolute offset or null for no move; both the viewer and the
                    // bar are updated. Example: offset 150 of 600 passes 0.25.
                    double offset = scrollView.HorizontalOffset / scrollView.ScrollableWidth;
                    double? newoffset = quote_datagrid.MoveColumn(offset, Key.Right);
                    if (newoffset != null)
                    {
                        scrollView.ScrollToHorizontalOffset(Convert.ToDouble(newoffset));
                        QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(newoffset));
                    }
                }
                else if (value.curKey == Key.Left)
                {
                    double offset = scrollView.HorizontalOffset / scrollView.ScrollableWidth;
                    double? newoffset = quote_datagrid.MoveColumn(offset, Key.Left);
                    if (newoffset != null)
                    {
                        scrollView.ScrollToHorizontalOffset(Convert.ToDouble(newoffset));
                        QuoteScroll.SetCurrentValue(ScrollBar.ValueProperty, Convert.ToDouble(newoffset));
                    }
                }
            }
        }

        /// <summary>
        /// 刷新行情
        /// </summary>
        /// <param name="value"></param>
        /// <param name="srcHandleID"></param>
        public void MsgHandle(bool value, string srcHandleID)
        {
            // A BuySell message reloads the current menu selection and then reselects the global
            // quote stock.
            if (srcHandleID == "BuySell")
            {
                ControlSelectChanged(MarketMenu, null);
                UpdateQuoteStock(Database.QuoteStock);
            }
        }
        #endregion

        #region 控制行情插件资源的加载和卸载

        /// <summary>
        /// Undoes ShowGridEvent: grid events and aggregator handlers are released, column widths
        /// are saved, and displayed stocks are unsubscribed.
        /// </summary>
        public override void HideGridEvent()
        {
            if (quote_datagrid != null)
            {
                quote_datagrid.UnRegeditDatagridEvent();

                //行情插件总体资源相关清理
                UnSubscribeIHandle();
                quote_datagrid.SaveDataGridColumnWidth(); //保存表头顺序，便于下次加载
                quote_datagrid.ViewModel.UnSubScribeDisplayStocks();

            }
        }

        public override void HideMainCtrlEvent()
        {

        }

        /// <summary>
        /// Subscribes first so messages arriving while shown are handled; the source is refreshed
        /// before ShowQuotationPlugin reselects the quote stock and subscribes displayed stocks.
        /// </summary>
        public override void ShowGridEvent()
        {
            SubscribeIHandle();
            SetCurrentSourceData();
            ShowQuotationPlugin();
        }

        #endregion

        /// <summary>
        /// Left paging stops once the first item is visible; otherwise the start index drops by
        /// one, never below 0, and the menu layout is recomputed.
        /// </summary>
        private void Button_Left_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem firstItem = MarketMenu.ItemContainerGenerator.ContainerFromItem(MarketMenu.Items[0]) as ListBoxItem;
            if (firstItem.Visibility == Visibility.Visible)
            {
                return;
            }
            if (menuStartIndex > 0)
            {
                menuStartIndex--;
            }
            UpdateMarketMenuVisibility(menuAvailableWidth, menuStartIndex);
        }

        /// <summary>
        /// Right paging stops once the last item is visible; otherwise the start index grows by
        /// one, at most to the last index, and the layout is recomputed.
        /// </summary>
        private void Button_Right_Click(object sender, RoutedEventArgs e)
        {
            List<ListBoxItem> menuItems = new List<ListBoxItem>();
            foreach (object item in MarketMenu.Items)
            {
                ListBoxItem container = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                menuItems.Add(container);
            }
            if (menuItems.Last().Visibility == Visibility.Visible)
            {
                return;
            }
            if (menuStartIndex < menuItems.Count - 1)
            {
                menuStartIndex++;
            }
            UpdateMarketMenuVisibility(menuAvailableWidth, menuStartIndex);
        }

        #endregion
    }
}
