/*
 * Drives a quotation screen that lists products in a data grid, with a row of market, system-board
 * and custom-board tabs above it, filters for project type, area and a year range, and its own
 * horizontal scrollbar. On Loaded it builds the grid and the tab row. Tab changes, queries, clears
 * and several messages then go through MarketMenu_SelectionChanged. That method unsubscribes the
 * shown stocks, asks the view model for a new list using the filter fields held here, rebuilds the
 * grid source and subscribes again. ShowGridEvent and the two hide events pair up message and
 * display-stock subscriptions. Custom boards are changed on the server, then a CustomBoardList
 * message rebuilds their tabs.
 */
using CBGEX.Controls;
using CBGEX.Controls.BizHelper;
using CBGEX.Controls.Dialog.View;
using CBGEX.Controls.CONST;
using CBGEX.Controls.UIHelp;
using COM.Layout;
using COM.Model;
using COM.T2;
using COM.Util;
using COM.Utils;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using H5SDK.QuotaModule;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.View;
using H5SDK.QuotaModule.Control.ViewModel;
using H5SDK.QuotaModule.Controller;
using H5SDK.QuotaModule.ViewModel;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// DelistDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class DelistDataGrid : QuotationBase, IHandle<List<string>>, IHandle<MarketKey>, IHandle<bool>
    {
        /// <summary>
        /// Nested view model with a single Header property, stored through the ViewModelBase
        /// GetValue/SetValue pair rather than a backing field.
        /// </summary>
        public class ContextMenuItemModel : ViewModelBase
        {
            public string Header
            {
                get { return GetValue(() => Header); }
                set { SetValue(() => Header, value); }
            }
        }

        /// <summary>
        /// The view model is the DataContext itself. Reading returns null if the DataContext holds
        /// anything other than a DelistDataGridViewModel, and setting it changes the source of
        /// every binding on this control.
        /// </summary>
        public DelistDataGridViewModel ViewModel { get { return DataContext as DelistDataGridViewModel; } set { DataContext = value; } }

        /// <summary>
        /// Found by template name inside quote_datagrid in InitialOutHorizontalScroll. It stays
        /// null until the Loaded handler has run, which is why QuoteScroll_Scroll checks it first.
        /// </summary>
        private ScrollViewer DataGridScrollView;
        /// <summary>
        /// Width of one end arrow of QuoteScroll plus 6. It starts at 24 and is replaced by the
        /// measured arrow width once the template part is found. Two of these widths are subtracted
        /// from the bar width when a track click is turned into an offset.
        /// </summary>
        private double HorizontalSmallBtnWidth = 24;

        /// <summary>
        /// 滚动条点击变动值
        /// </summary>
        private Track track;

        /// <summary>
        /// Project type codes checked in cmbProjectType at the last query. Every tab change passes
        /// them to SelectStockCodeList, so a filter stays in force when the user switches tabs.
        /// </summary>
        private List<string> strProjectType = new List<string>();

        /// <summary>
        /// Area codes checked in cmbArea at the last query, passed on every tab change in the same
        /// way as the project types.
        /// </summary>
        private List<string> strAreaCode = new List<string>();

        /// <summary>
        /// Four-digit start year taken from dpStartDate at the last query, or empty when no start
        /// date was chosen.
        /// </summary>
        private string strCCERStartDate = string.Empty;

        /// <summary>
        /// Four-digit end year taken from dpEndDate at the last query, or empty when no end date
        /// was chosen.
        /// </summary>
        private string strCCEREndDate = string.Empty;

        /// <summary>
        /// Width left for tabs once the scrollbar column and both arrow buttons are taken off. It
        /// is recomputed on each size change and is never negative.
        /// </summary>
        private double MenuMaxWidth = 0;
        /// <summary>
        /// Index of the first tab the row tries to show. The arrow buttons move it by one, and
        /// SetVisibility collapses every tab before it when the row does not fit.
        /// </summary>
        private int IndexShow = 0;

        /// <summary>
        /// Private backing delegate. Outside code can only add or remove handlers through
        /// OnBuyClick, while ShowQuickEntrust raises it with a computed buy price.
        /// </summary>
        private event Action<decimal> onBuyClick;
        public event Action<decimal> OnBuyClick
        {
            add
            {
                this.onBuyClick += value;
            }
            remove
            {
                this.onBuyClick -= value;
            }
        }

        /// <summary>
        /// Backing delegate for OnSellClick, raised by ShowQuickEntrust with a computed sell price.
        /// </summary>
        private event Action<decimal> onSellClick;
        public event Action<decimal> OnSellClick
        {
            add
            {
                this.onSellClick += value;
            }
            remove
            {
                this.onSellClick -= value;
            }
        }

        /// <summary>
        /// Tracks whether the developer browser tool was last opened, so btnDevMode_Click
        /// alternates between publishing "1" and "0".
        /// </summary>
        bool isShowTool = false;

        /// <summary>
        /// The view model is assigned before InitializeComponent, so XAML bindings resolve against
        /// it from the start. The menu id is stored for the Loaded handler, which passes it to
        /// InitialQuotationData. ChangeColumnHeader runs last, once the view model is in place.
        /// </summary>
        public DelistDataGrid(string quotaTypeName, int menuId)
        {
            this.ViewModel = new DelistDataGridViewModel();
            this.ViewModel.MenuId = menuId;
            InitializeComponent();
            ViewModel.ChangeColumnHeader(quotaTypeName);
        }

        /// <summary>
        /// Registers this control for the List&lt;string&gt;, MarketKey and bool messages it
        /// handles. ShowGridEvent calls this, and both hide events undo it.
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
        /// Each handler is removed before it is added. Repeated calls with the same delegates
        /// therefore leave one subscription each, and a quick buy or sell fires its handler once
        /// per click. Removing a delegate that is not attached does nothing.
        /// </summary>
        public override void RegeditQuickBuySell(Action<decimal> quickBuy, Action<decimal> quickSell)
        {
            this.OnBuyClick -= quickBuy;
            this.OnBuyClick += quickBuy;

            this.OnSellClick -= quickSell;
            this.OnSellClick += quickSell;
        }

        /// <summary>
        /// Rebuilds the whole tab row from scratch in this order: an all-markets tab, then market
        /// tabs (from ViewModel.plateDic, or from block controls when CBGEXConfig.UseBlock is set),
        /// then one tab per system board group with a menu of its boards, then one tab per custom
        /// board. Selection is finally set to the first tab, which loads its list through
        /// MarketMenu_SelectionChanged.
        /// </summary>
        public override void InitialMarketMenu()
        {
            UcfContext.LogInfo("加载行情主界面DelistDataGrid InitialMarketMenu");

            // Clearing first lets the method run again without duplicating tabs from an earlier
            // call.
            MarketMenu.Items.Clear();

            ListBoxItem all = new ListBoxItem();
            // The all-markets tab has no Tag and no MarketMenuTag. MarketMenu_SelectionChanged
            // recognises it only by comparing the tab text with this same ALLMARKET name.
            all.Content = SdkConnection.Instance.m_MarketCodeName["ALLMARKET"];
            all.Style = this.FindResource("SystemItemStyle") as Style;
            all.Margin = new Thickness(1, 0, 0, 0);
            MarketMenu.Items.Add(all);

            if (!CBGEXConfig.UseBlock)
            {
                // With exactly one market, each of its plates becomes its own tab, in plate-code
                // order, with the code as a string Tag. For example, plates {B: Beta, A: Alpha}
                // give tab Alpha (Tag A) and then tab Beta (Tag B).
                if (ViewModel.plateDic.Count == 1)
                {
                    var plate = ViewModel.plateDic.FirstOrDefault();
                    Dictionary<string, string> plates = plate.Value;
                    List<string> keyList = new List<string>(plates.Keys);
                    keyList.Sort();
                    foreach (string key in keyList)
                    {
                        string value = plates[key];
                        ListBoxItem item = new ListBoxItem();
                        item.Content = value;
                        item.Tag = key;
                        item.Style = this.FindResource("simpleItemStyle") as Style;
                        item.MinWidth = 100;
                        item.Margin = new Thickness(1, 0, 0, 0);
                        MarketMenu.Items.Add(item);
                    }
                }
                else
                {
                    // With several markets, each market gets one tab. Its kind depends on how many
                    // plates the market has, and a market with no plates gets no tab.
                    foreach (var each in ViewModel.plateDic)
                    {
                        ListBoxItem item = new ListBoxItem();
                        string marketCodeName = SnapShotCaches.Instance.GetMarketName(each.Key);
                        Dictionary<string, string> plates = each.Value;

                        // A market with several plates gets one tab whose Tag is a dictionary
                        // holding the market and each of its plates, code to name.
                        // SetSelectMenuItem and HsSplitButton_SelectionChanged find the tab by a
                        // code among these keys. MarketMenu_SelectionChanged maps the tab's
                        // current text back to a code. A plate whose code equals the market code
                        // would make Add throw.
                        if (plates.Count > 1)
                        {
                            Dictionary<string, string> tag = new Dictionary<string, string>();
                            tag.Add(each.Key, marketCodeName);
                            foreach (var eachHq in plates)
                            {
                                tag.Add(eachHq.Key, eachHq.Value);
                            }

                            item.Content = marketCodeName;
                            item.MinWidth = 100;
                            item.Tag = tag;
                            item.Style = this.FindResource("richItemStyle") as Style;
                            item.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(item);
                        }
                        else if (plates.Count == 1)
                        {
                            // A market with a single plate gets a plain tab tagged with the market
                            // code as a string. SetSelectMenuItem matches it by comparing that
                            // text.
                            ListBoxItem item2 = new ListBoxItem();
                            item2.Content = marketCodeName;
                            item2.MinWidth = 100;
                            item2.Tag = each.Key;
                            item2.Style = this.FindResource("simpleItemStyle") as Style;
                            item2.Margin = new Thickness(1, 0, 0, 0);
                            MarketMenu.Items.Add(item2);
                        }
                    }
                }
            }
            else
            {
                // In block mode, the blocks in XmlGlobal.GB_BlockDic whose market is in
                // ViewModel.MarketList are collected in MarketList order. Each block becomes a
                // BlockItemCtrl that is handed the menu and the selection handler.
                List<Tuple<string, BlockInfo>> filterList = new List<Tuple<string, BlockInfo>>();
                foreach (string market in ViewModel.MarketList)
                {
                    foreach (Tuple<string, BlockInfo> block in XmlGlobal.GB_BlockDic)
                    {
                        if (block.Item1 == market)
                        {
                            filterList.Add(block);
                        }
                    }
                }

                foreach (Tuple<string, BlockInfo> blockInfo in filterList)
                {
                    BlockItemCtrl item = new BlockItemCtrl(this.MarketMenu, this.MarketMenu_SelectionChanged, blockInfo.Item2);
                    MarketMenu.Items.Add(item);
                }
            }

            //系统板块，板块内含板块
            GlobalData.AllSystemBoardItem.Clear();
            // Each system group key is split at its first dot by StringUtils.SplitFromFirstChar.
            // The first part serves as the group's market code and as the tab's initial Tag.
            foreach (var boardGroup in Database.AllBlockGroupList)
            {
                ListBoxItem item = new ListBoxItem();
                // The tab's Tag is first set to the market code and then bound to OptionalTabItems
                // on its DataContext, the MarketMenuTag. The binding replaces the plain value.
                // These system tags are given no OptionalTabItems here.
                var tagBinding = new System.Windows.Data.Binding("OptionalTabItems");
                var blockInfoEachId = StringUtils.SplitFromFirstChar(boardGroup.Key, '.');
                MarketMenuTag tag = new MarketMenuTag { MarketCode = blockInfoEachId[0], BoardType = "SG" };
                item.Tag = blockInfoEachId[0];
                item.DataContext = tag;
                item.Content = boardGroup.Value.BoardGroupName;
                item.SetBinding(ListBoxItem.TagProperty, tagBinding);
                item.Style = this.FindResource("SystemItemStyle") as Style;

                HsContextMenu contextMenu;
                List<MenuItem> boardItems = new List<MenuItem>();
                foreach (var board in boardGroup.Value.BoardList)
                {
                    //初始化数据
                    MarketMenuTag tag2 = new MarketMenuTag { BoardId = board.BoardId, MarketCode = blockInfoEachId[0] + "." + board.BoardId, BoardType = "SS" };

                    // Each board item carries the Board as CommandParameter and an "SS"
                    // MarketMenuTag whose MarketCode is the group's first key part, a dot and the
                    // board id. MenuItem_Click copies this tag onto the selected tab, which is how
                    // picking a board turns the tab into that board's view.
                    MenuItem check = new MenuItem() { Header = board.BoardName, CommandParameter = board, DataContext = tag2 };
                    check.Click += this.MenuItem_Click;
                    GlobalData.AllSystemBoardItem.Add(check);
                    boardItems.Add(check);
                }
                // Each group's menu lists its own boards; the shared GlobalData.AllSystemBoardItem
                // holds the boards of every group, made anew with the menu.
                contextMenu = new HsContextMenu { ItemsSource = boardItems };
                item.ContextMenu = contextMenu;
                item.Margin = new Thickness(1, 0, 0, 0);
                MarketMenu.Items.Add(item);
            }

            //初始化自定义板块菜单
            foreach (var keyValue in Database.OptionBoardList)
            {
                // Custom boards come from Database.OptionBoardList, keyed by board id. Each tab
                // gets a "CS" MarketMenuTag that shares the view model's OptionalTabItems, and its
                // Tag is bound to that collection. The CustomBoardList message builds identical
                // tabs for boards added later.
                ListBoxItem item = new ListBoxItem();
                Board board = keyValue.Value;

                item.Content = board.BoardName;
                var tagBinding = new System.Windows.Data.Binding("OptionalTabItems");
                MarketMenuTag tag = new MarketMenuTag
                {
                    MarketCode = board.MarketCode,
                    BoardId = board.BoardId,
                    BoardName = board.BoardName,
                    BoardType = "CS",
                    OptionalTabItems = ViewModel.OptionalTabItems
                };
                item.Tag = board.MarketCode;
                item.DataContext = tag;
                item.SetBinding(ListBoxItem.TagProperty, tagBinding);
                item.Style = this.FindResource("OptionalItemStyle") as Style;

                // The context menu offers rename, delete and add, each bound to this board.
                item.ContextMenu = InitOptionBoardContextMenu(keyValue.Key, keyValue.Value);
                item.Margin = new Thickness(1, 0, 0, 0);
                MarketMenu.Items.Add(item);
            }

            // Detaching before attaching keeps a single handler across repeated calls. Attaching
            // before SelectedIndex is set means the first selection loads data. Clearing the items
            // reset the selection, so setting index 0 raises SelectionChanged.
            this.MarketMenu.SelectionChanged -= this.MarketMenu_SelectionChanged;
            this.MarketMenu.SelectionChanged += this.MarketMenu_SelectionChanged;
            this.MarketMenu.SelectedIndex = 0;
        }
        public override void InitialQuotationData(int MenuId)
        {
            ViewModel.InitialQuotationData(MenuId);
        }

        public void SetCurrentSourceData()
        {
            ViewModel.SetCurrentSourceData();
        }

        /// <summary>
        /// Column configuration for the base class comes from the view model. The same QuotationCol
        /// supplies the "ssDataGrid" columns on load and to the settings dialogs.
        /// </summary>
        public override ConfigGroup GetConfigGroup()
        {
            return ViewModel.QuotationCol;
        }

        /// <summary>
        /// 快捷买卖委托
        /// </summary>
        /// <param name="entrustType"></param>
        private void ShowQuickEntrust(CBGEX.Controls.CONST.EntrustType entrustType)
        {
            // Nothing is raised without a current quote stock (a message box shows the NoCode
            // text) or without a selected grid row.
            if (Database.QuoteStock == null)
            {
                HsMessageBox.Show(Application.Current.MainWindow, XmlGlobal.GB_MessageBoxDic["NoCode"]);
                return;
            }

            Stock stock = this.quote_datagrid.GetDatagridSelectItem();
            if (stock == null)
            {
                return;
            }

            // Each side prices from the opposite book: a buy passes the offer group and a sell the
            // bid group to PriceHelper.GetPrice, along with last price and previous close in that
            // order. Any entrust type other than Sellout is handled as a buy.
            switch (entrustType)
            {
                case CBGEX.Controls.CONST.EntrustType.Buyin:
                    {
                        var price = PriceHelper.GetPrice(stock.OfferGroup, CBGEX.Controls.CONST.EntrustType.Buyin, new decimal[] { stock.LastPx, stock.PreclosePrice });
                        // If no handler is registered, the price is computed and nothing is
                        // raised.
                        if (this.onBuyClick != null)
                        {
                            this.onBuyClick(price);
                        }
                    }
                    break;
                case CBGEX.Controls.CONST.EntrustType.Sellout:

                    {
                        var price = PriceHelper.GetPrice(stock.BidGroup, CBGEX.Controls.CONST.EntrustType.Sellout, new decimal[] { stock.LastPx, stock.PreclosePrice });
                        if (this.onSellClick != null)
                        {
                            this.onSellClick(price);
                        }
                    }
                    break;
                default:
                    {
                        var price = PriceHelper.GetPrice(stock.OfferGroup, CBGEX.Controls.CONST.EntrustType.Buyin, new decimal[] { stock.LastPx, stock.PreclosePrice });
                        if (this.onBuyClick != null)
                        {
                            this.onBuyClick(price);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Tries to show the given stock. If it is in Database.AllStockList (matched on HqTypeCode
        /// and ProdCode), the tab holding it is selected, and the grid row is selected only when
        /// SetSelectMenuItem reports a market. A null stock, or one not in the list, puts the grid
        /// at row 0 and calls ChangeQuoteStock.
        /// </summary>
        public void UpdateQuoteStock(Stock quoteStock)
        {
            if (quoteStock != null)
            {
                var curStock = Database.AllStockList.FirstOrDefault(q => q.HqTypeCode == quoteStock.HqTypeCode && q.ProdCode == quoteStock.ProdCode);
                if (curStock != null)
                {
                    if (SetSelectMenuItem(quoteStock))
                    {
                        SetDatagridSelectItem(quoteStock);
                    }
                }
                else
                {
                    this.quote_datagrid.SetDataGridIndex(0);
                    this.quote_datagrid.ChangeQuoteStock();
                }
            }
            else
            {
                this.quote_datagrid.SetDataGridIndex(0);
                this.quote_datagrid.ChangeQuoteStock();
            }
        }
        public void SetDatagridSelectItem(Stock stock)
        {
            quote_datagrid.SetDatagridSelectItem(stock);
        }

        /// <summary>
        /// Finds the first market in ViewModel.snapshotList whose list contains the stock, and
        /// returns false if none does. Otherwise it selects a tab for that market and returns true,
        /// even when no tab matched.
        /// </summary>
        public bool SetSelectMenuItem(Stock stock)
        {
            bool res = false;
            string targetMarket = string.Empty;
            foreach (var each in ViewModel.snapshotList)
            {
                if (each.Value.Contains(stock))
                {
                    targetMarket = each.Key;
                    break;
                }
            }

            if (targetMarket != string.Empty)
            {
                res = true;
                bool isSelected = false;
                // A tab matches when its dictionary Tag contains the market code as a key, or when
                // its Tag text equals the market code.
                foreach (ListBoxItem item in this.MarketMenu.Items)
                {
                    if (item.Tag != null)
                    {
                        Dictionary<string, string> tag = item.Tag as Dictionary<string, string>;
                        if (tag != null && tag.ContainsKey(targetMarket))
                        {
                            // For a multi-plate tab, the text is set to the plate's name before
                            // selecting, because MarketMenu_SelectionChanged maps that name back
                            // to the plate code. If the tab is already selected, reassigning
                            // SelectedItem raises no SelectionChanged, so the handler is called
                            // directly.
                            foreach (var each in MarketMenu.Items)
                            {
                                var eachItem = each as ListBoxItem;
                                var eachTag = eachItem.Tag as Dictionary<string, string>;
                                if (eachTag != null && eachTag.ContainsKey(targetMarket))
                                {
                                    eachItem.Content = eachTag[targetMarket];
                                    if (MarketMenu.SelectedItem != eachItem)
                                        MarketMenu.SelectedItem = eachItem;
                                    else
                                        this.MarketMenu_SelectionChanged(MarketMenu, null);
                                    break;
                                }
                            }
                            break;
                        }
                        else if (item.Tag.ToString() == targetMarket)
                        {
                            this.MarketMenu.SelectedItem = item;
                            break;
                        }
                    }
                }
                // After matching, if the selected tab's Tag is a non-empty collection of strings,
                // selection goes back to the first tab.
                if (!isSelected && this.MarketMenu.SelectedItem != null && ((ListBoxItem)this.MarketMenu.SelectedItem).Tag is ICollection<string> && (((ListBoxItem)this.MarketMenu.SelectedItem).Tag as ICollection<string>).Count > 0)
                {
                    MarketMenu.SelectedIndex = 0;
                }
            }

            return res;

        }

        /// <summary>
        /// Reselects the current quote stock when the main control is shown again.
        /// </summary>
        public override void ShowMainCtrlEvent()
        {
            UpdateQuoteStock(Database.QuoteStock);
        }

        /// <summary>
        /// Grid events are registered first, then the quote stock is reselected (which may rebuild
        /// the grid source). The displayed stocks are subscribed only after that.
        /// </summary>
        public void ShowQuotationPlugin()
        {
            quote_datagrid.RegeditDataGridEvent();
            UpdateQuoteStock(Database.QuoteStock);

            quote_datagrid.ViewModel.SubScribeDisplayStocks();
        }

        /// <summary>
        /// 初始化水平方向滚动条
        /// </summary>
        private void InitialOutHorizontalScroll()
        {
            // The grid's own scroll viewer is found by template name. Its horizontal bar is
            // hidden, and QuoteScroll is shown in its place.
            DataGridScrollView = UICommerHelp.GetChildObject<ScrollViewer>(this.quote_datagrid, "DG_ScrollViewer");

            DataGridScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;  // 强制表格不出现横向的滚动条

            // An app setting DelistBtVisible equal to "1" also hides the vertical bar. Any other
            // value, including a missing key (which reads as null), leaves it on Auto.
            if (ConfigurationManager.AppSettings["DelistBtVisible"] == "1")
            {
                DataGridScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;  // 强制表格不出现纵向的滚动条
            }
            else
            {
                DataGridScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            if (DataGridScrollView == null) return;

            // QuoteScroll's Maximum and Value follow the viewer's ScrollableWidth and
            // HorizontalOffset one way. Changes on QuoteScroll reach the viewer only through
            // QuoteScroll_Scroll and the track click handler.
            Binding binding = new Binding();
            binding.Source = DataGridScrollView;
            binding.Path = new PropertyPath("ScrollableWidth");
            binding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.QuoteScroll, RangeBase.MaximumProperty, binding);
            Binding binding3 = new Binding();
            binding3.Source = DataGridScrollView;
            binding3.Path = new PropertyPath("HorizontalOffset");
            binding3.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.QuoteScroll, RangeBase.ValueProperty, binding3);

            // The measured arrow width replaces the default of 24 only if the template part named
            // HorizontalSmallIncrease is found.
            RepeatButton button = TreeHelper.FindChild<RepeatButton>(QuoteScroll, "HorizontalSmallIncrease");
            if (button != null)
            {
                HorizontalSmallBtnWidth = button.ActualWidth + 6;
            }

            // The track's handler is detached and re-attached, so repeated Loaded events leave one
            // handler.
            this.track = TreeHelper.FindChild<Track>(QuoteScroll, "PART_Track");
            if (this.track != null)
            {
                this.track.PreviewMouseDown -= QuoteScrollTrack_PreviewMouseDown;
                this.track.PreviewMouseDown += QuoteScrollTrack_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Clicking the track away from the thumb jumps straight to the clicked position instead of
        /// paging by a viewport. Clicks on the thumb are left to the thumb's normal drag.
        /// </summary>
        private void QuoteScrollTrack_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The target offset scales the click's X by (Maximum + ViewportSize) over (track width
            // less two arrow widths). For example, Maximum 600, ViewportSize 200, ActualWidth 448
            // and arrow width 24 give 800 / 400 = 2, so a click at X 150 scrolls to 300.
            double newOffset = 0;
            // 横向滚动条的Thumb 
            var thumb = TreeHelper.FindChild<Thumb>(this.QuoteScroll, "Part_thumb");

            if (thumb == null)
            {
                return;
            }

            // 鼠标落在Thumb上的话，不响应此处的鼠标滚动 
            if (!thumb.IsMouseOver)
            {
                // 计算出跳转的目标位置 
                newOffset = (QuoteScroll.Maximum + QuoteScroll.ViewportSize) / (QuoteScroll.ActualWidth - HorizontalSmallBtnWidth * 2)
                        * Mouse.GetPosition(sender as FrameworkElement).X;

                // 跳转到目标位置 
                this.DataGridScrollView.ScrollToHorizontalOffset(newOffset);
                // SetCurrentValue moves the bar at once and keeps its one-way binding to
                // HorizontalOffset. A plain assignment would replace that binding.
                this.QuoteScroll.SetCurrentValue(RangeBase.ValueProperty, newOffset);

                // Marking the event handled stops the track from also paging on this click.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 显示单元格设置窗口
        /// </summary>
        private void ShowWinSample()
        {
            // The column settings dialog is modal. The column refresh is queued on the dispatcher,
            // so it runs on a later pass after the dialog has returned.
            Window win = new WindowSample(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() => { quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag); }));
        }

        /// <summary>
        /// Presses a repeat button through its UI Automation Invoke pattern, which raises its Click
        /// as a user press would.
        /// </summary>
        private void DoButtonClick(RepeatButton targetBt)
        {
            var peer = new RepeatButtonAutomationPeer(targetBt);
            var invokeProv =
                peer.GetPattern(PatternInterface.Invoke)
                as System.Windows.Automation.Provider.IInvokeProvider;
            invokeProv.Invoke();
        }

        #region 滚动事件

        /// <summary>
        /// Copies a drag or arrow change on QuoteScroll into the grid's scroll viewer. Before the
        /// Loaded handler has found the viewer, it does nothing.
        /// </summary>
        private void QuoteScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (DataGridScrollView == null) return;

            this.DataGridScrollView.ScrollToHorizontalOffset(QuoteScroll.Value);
        }
        #endregion

        /// <summary>
        /// Does the same work as ShowWinSample behind a routed-event signature: modal column
        /// dialog, then a queued column refresh for the current selectItemFlag.
        /// </summary>
        public void setColumn_Click(object sender, RoutedEventArgs e)
        {
            Window win = new WindowSample(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();

            this.Dispatcher.BeginInvoke(new Action(() => { quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag); }));
        }

        /// <summary>
        /// 表格右键菜单点击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void datagridMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked item's Tag text. The items are built from
            // XmlGlobal.GB_DelistRightMenuCell when the Loaded handler calls InitialContextMenu. A
            // null Tag makes ToString throw a NullReferenceException.
            MenuItem item = sender as MenuItem;
            if (item.Tag.ToString() == "ChartTime")
            {
                // The three chart entries only set the current layout's ids: "ChartTime", "KLine"
                // and "BasicData" give panels 1, 2 and 3, each with plugin 1003.
                LayoutOperation.CurLayout.CurPanelId = 1;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }

            else if (item.Tag.ToString() == "KLine")
            {
                LayoutOperation.CurLayout.CurPanelId = 2;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }

            else if (item.Tag.ToString() == "BasicData")
            {
                LayoutOperation.CurLayout.CurPanelId = 3;
                LayoutOperation.CurLayout.CurPluginId = 1003;
            }
            else if (item.Tag.ToString() == "MyOption")
            {
                // After the add-stock dialog closes, the optional stocks are saved and the tab
                // items reread. If a custom board tab ("CS") is selected, its list is reloaded so
                // changes show at once.
                AddStockWind win = new AddStockWind();
                win.ShowDialog();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                ViewModel.GetOptionalTabItems();

                var sItem = MarketMenu.SelectedItem as ListBoxItem;
                var sTag = sItem?.DataContext as MarketMenuTag;
                if (sTag != null && "CS".Equals(sTag.BoardType))
                {
                    MarketMenu_SelectionChanged(MarketMenu, null);
                }
            }
            else if (item.Tag.ToString() == "ExportFile")
            {
                // The suggested file name is the selected tab's text, or "HS" when that text is
                // empty.
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                var content = (MarketMenu.SelectedItem as ListBoxItem).Content.ToString();
                content = content == string.Empty ? "HS" : content;
                dialog.FileName = content;
                dialog.Filter = "Excel文件 | *.xlsx; *.xls | Excel_xlsx格式文件(*.xlsx) | *.xlsx | Excel_xls格式文件(*.xls) | *.xls";

                var dialogResult = dialog.ShowDialog();
                if (dialogResult == true)
                {
                    // The second argument to SaveToExcel is the chosen file name without folder or
                    // extension. The rows passed are a new list built from the grid's current
                    // StockDataSource.
                    string dataFileName = System.IO.Path.GetFileNameWithoutExtension(dialog.SafeFileName);
                    ViewModel.SaveToExcel(dialog.FileName, dataFileName, new List<Stock>(quote_datagrid.ViewModel.StockDataSource));
                }
            }
            else if (item.Tag.ToString() == "QuickBuy")
            {
                ShowQuickEntrust(EntrustType.Buyin);
            }
            else if (item.Tag.ToString() == "QuickSell")
            {
                ShowQuickEntrust(EntrustType.Sellout);
            }
            else if (item.Tag.ToString() == "CellSetting")
            {
                ShowWinSample();
            }
            else if (item.Tag.ToString() == "DeleteOption")
            {
                quote_datagrid.DeleteOptionalStock();
            }
            else if (item.Tag.ToString() == "QuoteSet")
            {
                ShowQuotaSet();
            }
        }

        /// <summary>
        /// 报价设置
        /// </summary>
        private void ShowQuotaSet()
        {
            // Same pattern as ShowWinSample, with the QuotaSetting dialog: modal on the main
            // window, then a queued column refresh.
            Window win = new QuotaSetting(ViewModel.QuotationCol.GetDatagrid("ssDataGrid"));
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() => { quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag); }));
        }

        /// <summary>
        /// Reloads the grid for the selected tab and returns at once if no ListBoxItem is selected.
        /// Direct calls in this class pass MarketMenu as sender with null event args, and nothing
        /// here reads e. Board type, id and market code come from the tab's MarketMenuTag; without
        /// one they default to type "SS" with an empty id and code.
        /// </summary>
        private void MarketMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UcfContext.LogInfo("加载行情主界面DelistDataGrid MarketMenu_SelectionChanged");
            var selectItem = (sender as HsListBox).SelectedItem as ListBoxItem;
            if (selectItem == null) return;
            MarketMenuTag marketTag = selectItem.DataContext as MarketMenuTag;
            // The tab's menu is shifted left by the tab's width less twice each side border. For
            // example, a 100-wide tab with borders of 1 gets an offset of -96.
            if (selectItem.ContextMenu is HsContextMenu)
            { ((HsContextMenu)selectItem.ContextMenu).HorizontalOffset = -selectItem.ActualWidth + selectItem.BorderThickness.Right + selectItem.BorderThickness.Right + selectItem.BorderThickness.Left + selectItem.BorderThickness.Left; }
            string type = "SS";
            string boardId = "";
            string marketCode = "";
            if (marketTag != null)
            {
                type = marketTag.BoardType;
                boardId = marketTag.BoardId;
                marketCode = marketTag.MarketCode;
            }
            var header = selectItem.Content.ToString();

            if ("CS".Equals(type))
            {
                OptionalOperate(true);
            }
            else
            {
                OptionalOperate(false);
            }

            // A dictionary Tag marks a multi-plate tab; the key whose name equals the tab's
            // current text becomes the market. If no name matches, FirstOrDefault returns a
            // default pair whose Key is null, so market stays empty.
            string market = string.Empty;
            if (selectItem.Tag != null)
            {
                var tag = selectItem.Tag as Dictionary<string, string>;
                if (tag != null)
                {
                    market = tag.Where(q => q.Value == header).FirstOrDefault().Key;
                }
            }

            // Otherwise a board tab builds its key as type, market code and board id joined by
            // dots. For example, "SS", "M.7" and "7" give "SS.M.7.7". The all-markets tab has no
            // board id, so its market stays empty.
            if (string.IsNullOrEmpty(market) && !string.IsNullOrEmpty(boardId))
            {
                market = type + "." + marketCode + "." + boardId;
            }


            // The old display set is unsubscribed before the source is replaced, and the new set
            // is subscribed only at the end, after CreateSourceData has built it.
            this.quote_datagrid.ClearDisplayStockAndUnsub();
            // A List<BlockMber> Tag is resolved here. Each member's market code up to the first
            // dot picks a list in ViewModel.marketStockList, and the member's code picks the
            // product in it. Members not found are skipped.
            List<BlockMber> blockList = selectItem.Tag as List<BlockMber>;
            if (blockList != null)
            {
                List<CCERStock> stockList = new List<CCERStock>();
                foreach (var item in blockList)
                {
                    string marketItem = item.marketCode.Split('.').First();
                    CCERStock curStock = this.ViewModel.marketStockList[marketItem].FirstOrDefault(q => q.ProdCode == item.code);
                    if (curStock != null)
                        stockList.Add(curStock);
                }
                this.quote_datagrid.ViewModel.StockSourceBefSort = stockList;
            }
            else if (header.Equals(SdkConnection.Instance.m_MarketCodeName["ALLMARKET"]))
            {
                // The all-markets tab queries with "ALL" and an empty market, and clears the
                // grid's optional board name.
                quote_datagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectStockCodeList("ALL", "", strAreaCode, strProjectType, strCCERStartDate, strCCEREndDate);
                quote_datagrid.optionalName = string.Empty;
            }
            else
            {
                // Only custom board tabs pass their text to the grid as optionalName; every other
                // tab clears it.
                if ("CS".Equals(type))
                {
                    quote_datagrid.optionalName = header;
                }
                else
                {
                    quote_datagrid.optionalName = string.Empty;
                }
                quote_datagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectStockCodeList(header, market, strAreaCode, strProjectType, strCCERStartDate, strCCEREndDate);
            }

            UcfContext.LogInfo("DelistDataGrid主行情版块商品个数：" + quote_datagrid.ViewModel.StockSourceBefSort.Count + "个商品");
            // CreateSourceData builds StockDataSource from StockSourceBefSort. When the result is
            // empty, ChangeQuoteStock runs before the empty set is subscribed.
            quote_datagrid.ViewModel.CreateSourceData();

            if (quote_datagrid.ViewModel.StockDataSource.Count == 0)
            {
                quote_datagrid.ChangeQuoteStock();
            }
            quote_datagrid.SetDisplayStocksAndSub();
        }
        private void OptionalOperate(bool is_optional)
        {
            this.quote_datagrid.UnRegeditOptional();
        }

        #region 是否显示两侧按钮事件

        /// <summary>
        /// Recomputes the space for tabs. The menu column may use the grid width less the scrollbar
        /// column's minimum, falling back to the full width when that is not positive; the tabs get
        /// that width less both arrow buttons, floored at 0. For example, grid 800, minimum 200 and
        /// 20-wide buttons give 600 and 560.
        /// </summary>
        private void DelistQuotation_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newHeight = e.NewSize.Height;
            this.ViewModel.TabcontrolHeight = newHeight;

            // Each tab item gets half the height left after btStackPanel. For example, 300 tall
            // with a 40-high panel gives 130.
            this.ViewModel.TabItemHeight = (newHeight - this.btStackPanel.ActualHeight) / 2;

            var maxWidth = quoteGrid.ActualWidth - cdef_scrollbar.MinWidth;
            cdef_marketMenu.MaxWidth = maxWidth > 0 ? maxWidth : quoteGrid.ActualWidth;

            var totalWidth = maxWidth - bt_leftMarketmenu.Width - bt_rightMarketmenu.Width;
            MenuMaxWidth = totalWidth > 0 ? totalWidth : 0;

            SetVisibility(MenuMaxWidth, IndexShow);
        }

        /// <summary>
        /// Shows the arrow buttons only when all tabs together are wider than MenuMaxWidth, then
        /// decides which tabs are visible starting at indexShow. Widths are compared with the
        /// MenuMaxWidth field; every caller passes that field as maxWidth. A container not yet
        /// generated would be null when it is read.
        /// </summary>
        private void SetVisibility(double maxWidth, int indexShow = 0)
        {
            if (MarketMenu == null)
                return;

            double totalWidth = 0;
            ListBoxItem lapItem = null;

            List<ListBoxItem> itemList = new List<ListBoxItem>();
            List<double> widthList = new List<double>();

            foreach (var item in MarketMenu.Items)
            {
                // Each container is made visible before its ActualWidth is recorded, so a tab
                // hidden on an earlier pass is not left hidden.
                var itemCard = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                itemCard.Visibility = Visibility.Visible;
                itemList.Add(itemCard);
                widthList.Add(itemCard.ActualWidth);
            }
            double width = 0;
            for (int i = 0; i < widthList.Count; i++)
            {
                width = width + widthList[i];
            }
            // The arrows depend on the total width of all tabs, not just those from indexShow. For
            // example, three 100-wide tabs against 250 show them.
            if (width > MenuMaxWidth)//显示左右按钮
            {
                if (bt_leftMarketmenu.Visibility != Visibility.Visible)
                {
                    bt_leftMarketmenu.Visibility = Visibility.Visible;
                    bt_rightMarketmenu.Visibility = Visibility.Visible;
                }
            }
            else//隐藏左右按钮
            {
                if (bt_leftMarketmenu.Visibility != Visibility.Collapsed)
                {
                    bt_leftMarketmenu.Visibility = Visibility.Collapsed;
                    bt_rightMarketmenu.Visibility = Visibility.Collapsed;
                }
            }

            // totalWidth sums only the tabs from indexShow onward.
            for (int i = indexShow; i < widthList.Count; i++)
            {
                totalWidth = totalWidth + widthList[i];
            }

            double oneWidth = 0;
            // When those tabs do not fit, tabs before indexShow are collapsed and tabs from
            // indexShow are added until the running width passes MenuMaxWidth; that tab and all
            // after it are collapsed. For example, MenuMaxWidth 250, indexShow 1 and four 100-wide
            // tabs hide tab 0, show tabs 1 and 2, and hide tab 3.
            if (totalWidth > MenuMaxWidth)
            {
                for (int i = 0; i < widthList.Count; i++)
                {
                    if (i < indexShow)
                    {
                        itemList[i].Visibility = Visibility.Collapsed;
                        continue;
                    }

                    var item = itemList[i];
                    if (item != null)
                    {
                        // A tab whose ActualWidth is still 0, such as one collapsed on an earlier
                        // pass and not laid out again yet, counts its MinWidth instead.
                        if (item.ActualWidth == 0)
                        {
                            oneWidth = oneWidth + item.MinWidth;
                        }
                        else
                        {
                            oneWidth = oneWidth + item.ActualWidth;
                        }
                        if (oneWidth > MenuMaxWidth)
                        {
                            if (item.Visibility != Visibility.Collapsed)
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            lapItem = item;
                            break;
                        }
                        else if (item.Visibility != Visibility.Visible)
                            item.Visibility = Visibility.Visible;
                    }
                }
                if (lapItem != null)
                {
                    for (int i = itemList.IndexOf(lapItem); i < itemList.Count; i++)
                    {
                        itemList[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // When the tabs from indexShow fit, earlier tabs are walked back toward index 0
                // and shown while the running total stays below MenuMaxWidth. For example,
                // MenuMaxWidth 250, indexShow 2 and four 100-wide tabs start at 200; adding tab 1
                // gives 300, so tabs 1 and 0 are collapsed.
                for (int i = indexShow - 1; i >= 0; i--)
                {
                    totalWidth += widthList[i];
                    if (totalWidth < MenuMaxWidth)
                        itemList[i].Visibility = Visibility.Visible;
                    else
                        itemList[i].Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        /// <summary>
        /// 自定义，板块内嵌版块
        /// </summary>

        #region 自定义版块内嵌入版块代码
        // Boards Menu Panel
        private void HsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handled stops this routed SelectionChanged from bubbling on to outer selection
            // handlers. The chosen plate is applied to its tab here instead.
            e.Handled = true;
            var splitBt = sender as HsSplitButton;
            if (splitBt.SelectedItem == null)
                return;

            // The split button's Tag is the code-to-name dictionary of a multi-plate tab. The code
            // whose name equals the selected text is used to find that tab in the menu.
            string market = (splitBt.Tag as Dictionary<string, string>).Where(q => q.Value == splitBt.SelectedItem.ToString()).FirstOrDefault().Key;

            //初始化板块选中焦点
            foreach (ListBoxItem item in this.MarketMenu.Items)
            {
                Dictionary<string, string> tag = item.Tag as Dictionary<string, string>;
                if (tag != null && tag.ContainsKey(market))
                {
                    // The tab's text becomes the plate name, which MarketMenu_SelectionChanged
                    // reads to find the plate code. An already selected tab gets the handler
                    // called directly, because reselecting it raises nothing.
                    item.Content = splitBt.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem != item)
                        MarketMenu.SelectedItem = item;
                    else
                        this.MarketMenu_SelectionChanged(MarketMenu, null);

                    break;
                }
            }
        }

        /// <summary>
        /// Either opens the custom board manager when its special entry
        /// (ViewModel.str_optPlateManage) is chosen, or switches a custom board tab to the chosen
        /// name.
        /// </summary>
        private void OptionalHsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)//选择自定义板块分类查看
        {
           
            e.Handled = true;
            var splitBt = sender as HsSplitButton;
            if (splitBt.SelectedItem == null)
                return;

            string market = splitBt.SelectedItem.ToString();

            if (market == this.ViewModel.str_optPlateManage)
            {
                Window win = new CustomSel();
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();

                // After the manager closes, the tab items are reread and the current tab reloaded;
                // the selection itself does not move.
                this.ViewModel.GetOptionalTabItems();
                this.MarketMenu_SelectionChanged(MarketMenu, null);
                return;
            }

            //初始化板块选中焦点
            foreach (ListBoxItem item in this.MarketMenu.Items)
            {
                // Custom tabs are found through a Tag that is an ObservableCollection<string>
                // containing the chosen name.
                var tag = item.Tag as ObservableCollection<string>;
                if (tag != null && tag.Contains(market))
                {
                    item.Content = splitBt.SelectedItem.ToString();
                    if (MarketMenu.SelectedItem != item)
                        MarketMenu.SelectedItem = item;
                    else
                        this.MarketMenu_SelectionChanged(MarketMenu, null);

                    break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Turns rows with areaCode and areaName columns into CodeName items, in row order. A null
        /// or empty table gives an empty collection. A missing column makes the DataRow indexer
        /// throw an ArgumentException.
        /// </summary>
        private ObservableCollection<CodeName> GetAreaCodeCallback(DataTable dataTable)
        {
            var areaNameList = new ObservableCollection<CodeName>();
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string code = row["areaCode"].ToString();
                    string name = row["areaName"].ToString();

                    areaNameList.Add(new CodeName() { Code = code, ShowName = name });
                }
            }

            return areaNameList;
        }

        /// <summary>
        /// Same conversion as the area callback, reading the projectCode and projectName columns.
        /// </summary>
        private ObservableCollection<CodeName> GetProjectTypeCallback(DataTable dataTable)
        {
            var projectTypeList = new ObservableCollection<CodeName>();
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string code = row["projectCode"].ToString();
                    string name = row["projectName"].ToString();

                    projectTypeList.Add(new CodeName() { Code = code, ShowName = name });
                }
            }

            return projectTypeList;
        }

        /// <summary>
        /// InitialQuotationData runs before InitialMarketMenu, which reads ViewModel.plateDic and
        /// MarketList. The scroll viewer is found before QuoteScroll binds to it. Columns are set
        /// and the grid initialised before display columns are chosen. The closing clear call
        /// resets the filters and reloads. Handlers are detached before being attached, so a
        /// repeated Loaded does not double them.
        /// </summary>
        private void DelistQuotation_Loaded(object sender, RoutedEventArgs e)
        {
            UcfContext.LogInfo("加载行情主界面DelistDataGrid DelistQuotation_Loaded");

            this.InitialQuotationData(this.ViewModel.MenuId);
            quote_datagrid.InitialContextMenu(XmlGlobal.GB_DelistRightMenuCell, datagridMenuItem_Click);
            this.InitialOutHorizontalScroll();
            this.InitialMarketMenu();

            this.MarketMenu.MouseLeftButtonUp -= MarketMenu_MouseLeftButtonUp;
            this.MarketMenu.MouseLeftButtonUp += MarketMenu_MouseLeftButtonUp;

            this.listBoxSimpleMenu.SelectionChanged -= this.listBoxSimpleMenu_SelectionChanged;
            this.listBoxSimpleMenu.SelectionChanged += this.listBoxSimpleMenu_SelectionChanged;

            // "Delist" with BuySellFlag "0" is the starting state.
            // listBoxSimpleMenu_SelectionChanged later sets the flag from the selected tab's tag
            // and sets BuySellFlag to "2" or "1".
            ViewModel.selectItemFlag = "Delist";
            quote_datagrid.BuySellFlag = "0";
            quote_datagrid.SetAllColumns(this.ViewModel.QuotationCol.GetDatagrid("ssDataGrid").LstCols);
            quote_datagrid.InitialDatagrid();
            quote_datagrid.RegeditDataGridEvent();

            // The area and project lists are assigned only when GlobalData.AllCDList has entries,
            // and then the CCERArea and CCERProject keys must both be present.
            if (GlobalData.AllCDList.Count > 0)
            {
                this.cmbArea.ItemsSource = GlobalData.AllCDList["CCERArea"];
                this.cmbProjectType.ItemsSource = GlobalData.AllCDList["CCERProject"];
            }

            if (CBGEXConfig.IsDevelopMode)
            {
                btnDevMode.Visibility = Visibility.Visible;
            }
            else
            {
                btnDevMode.Visibility = Visibility.Hidden;
            }

            quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag);
            var headerPanel = TreeHelper.FindChild<StackPanel>(this.MarketMenu, "HeaderPanel");
            if (headerPanel != null)
            {
                headerPanel.Background = this.FindResource("MarketTabItemPressBackground") as Brush;
            }

            quote_datagrid.ViewModel.SortDataGridSource();

            // This resets the filter fields and controls and reloads the selected tab. It then
            // runs the query handler, which rereads the emptied controls and reloads again.
            btnClearQueryDelist_Click(null, null);
        }

        /// <summary>
        /// 摘牌方向切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBoxSimpleMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A "BuyDelist" tab sets BuySellFlag to "2" and any other tab tag sets "1". The tag
            // text also becomes selectItemFlag, which picks the grid's display columns. With no
            // TabItem selected, columns are still refreshed for the current flag.
            var tabItem = this.listBoxSimpleMenu.SelectedItem as TabItem;
            if (tabItem != null)
            {
                if (tabItem.Tag.ToString() == "BuyDelist")
                {
                    quote_datagrid.BuySellFlag = "2";
                }
                else
                {
                    quote_datagrid.BuySellFlag = "1";
                }
                ViewModel.selectItemFlag = tabItem.Tag.ToString();
            }
            quote_datagrid.GetDisplayColumns(ViewModel.selectItemFlag);
        }

        /// <summary>
        /// 鼠标左键单击右侧列表触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left click anywhere on the tab row calls Cancel_Sorting on the grid before any new
            // list is shown.
            quote_datagrid.Cancel_Sorting();
        }


        #region 接口注册

        /// <summary>
        /// For OptionStockList, the tab items are reread, and any custom tab whose text is no
        /// longer among them shows the first entry instead. An empty list makes that index throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        void IHandle<List<string>>.MsgHandle(List<string> value, string srcHandleID)
        {
            switch (srcHandleID)
            {
                case "OptionStockList":
                    {
                        #region
                        this.ViewModel.GetOptionalTabItems();
                        var optionalTabItems = new ObservableCollection<string>(this.ViewModel.OptionalTabItems);
                        foreach (ListBoxItem item in this.MarketMenu.Items)
                        {
                            if (item.Tag is ObservableCollection<string>)
                            {
                                if (!optionalTabItems.Contains(item.Content.ToString()))
                                {
                                    item.Content = optionalTabItems[0];
                                }
                            }
                        }
                        #endregion
                    }
                    break;
                // For CustomBoardList, custom tabs are synced with Database.OptionBoardList.
                // Existing tabs are renamed, tabs whose board is gone are removed, and boards
                // without a tab are appended; visibility is then recomputed because tab widths
                // changed.
                case "CustomBoardList":
                    {
                        #region
                        // Indexes are gathered during the loop and removed afterwards from highest
                        // to lowest. Removing inside the foreach would break enumeration, and
                        // removing low indexes first would shift the later ones. For example,
                        // indexes 3 and 5 are removed as 5, then 3.
                        List<int> deleteIndex = new List<int>();
                        List<string> boardList = new List<string>(Database.OptionBoardList.Keys);
                        int i = 0;
                        foreach (ListBoxItem item in MarketMenu.Items)
                        {
                            MarketMenuTag tag = item.DataContext as MarketMenuTag;
                            if (tag != null && tag.BoardType.Equals("CS"))
                            {
                                if (boardList.Contains(tag.BoardId))
                                {
                                    item.Content = Database.OptionBoardList[tag.BoardId].BoardName;
                                    // Each matched id is removed from boardList, so only boards
                                    // that still need a tab remain for the append loop.
                                    boardList.Remove(tag.BoardId);
                                }
                                else
                                {
                                    deleteIndex.Add(i);
                                }
                            }
                            i++;
                        }

                        for (int q = deleteIndex.Count - 1; q >= 0; q--)
                        {
                            int index = deleteIndex[q];
                            this.MarketMenu.Items.RemoveAt(index);
                        }

                        foreach (var boardId in boardList)
                        {
                            ListBoxItem item = new ListBoxItem();
                            Board board = Database.OptionBoardList[boardId];

                            item.Content = board.BoardName;
                            var tagBinding = new System.Windows.Data.Binding("OptionalTabItems");
                            MarketMenuTag tag = new MarketMenuTag
                            {
                                MarketCode = board.MarketCode,
                                BoardId = board.BoardId,
                                BoardName = board.BoardName,
                                BoardType = "CS",
                                OptionalTabItems = ViewModel.OptionalTabItems
                            };
                            item.Tag = board.MarketCode;
                            item.DataContext = tag;
                            item.SetBinding(ListBoxItem.TagProperty, tagBinding);
                            item.Style = this.FindResource("OptionalItemStyle") as Style;
                            item.ContextMenu = InitOptionBoardContextMenu(boardId, board);
                            item.Margin = new Thickness(1, 0, 0, 0);
                            this.MarketMenu.Items.Add(item);
                        }
                        SetVisibility(MenuMaxWidth, IndexShow);
                        #endregion
                    }
                    break;
            }
        }
        /// <summary>
        /// Only keys addressed to "QuotationPlugin" are taken; the key event is marked handled and
        /// the grid applies the key. Left and right arrows also move by one column: the scroll
        /// position as a fraction of ScrollableWidth goes to MoveColumn. For example, offset 150 of
        /// 600 gives 0.25. With nothing to scroll, 0/0 gives NaN.
        /// </summary>
        void IHandle<MarketKey>.MsgHandle(MarketKey value, string srcHandleID)
        {
            if (value.pluginName == "QuotationPlugin")
            {
                value.keyEvent.Handled = true;
                quote_datagrid.DataGridHotKeyOperate(value, srcHandleID);
                if (value.curKey == Key.Right)
                {
                    var rate = DataGridScrollView.HorizontalOffset / DataGridScrollView.ScrollableWidth;
                    double? offset = quote_datagrid.MoveColumn(rate, Key.Right);
                    if (offset != null)
                    {
                        // The returned offset moves both the viewer and QuoteScroll;
                        // SetCurrentValue keeps the bar's binding intact.
                        DataGridScrollView.ScrollToHorizontalOffset(Convert.ToDouble(offset));
                        QuoteScroll.SetCurrentValue(RangeBase.ValueProperty, Convert.ToDouble(offset));
                    }
                }
                else if (value.curKey == Key.Left)
                {
                    var rate = DataGridScrollView.HorizontalOffset / DataGridScrollView.ScrollableWidth;
                    double? offset = quote_datagrid.MoveColumn(rate, Key.Left);
                    if (offset != null)
                    {
                        DataGridScrollView.ScrollToHorizontalOffset(Convert.ToDouble(offset));
                        QuoteScroll.SetCurrentValue(RangeBase.ValueProperty, Convert.ToDouble(offset));
                    }
                }
            }
        }

        /// <summary>
        /// On "H5InitSuccess", the current tab is reloaded and the current quote stock reselected
        /// once the connection reports it is ready.
        /// </summary>
        void IHandle<bool>.MsgHandle(bool value, string srcHandleID)
        {
            if (srcHandleID == "H5InitSuccess")
            {
                this.MarketMenu_SelectionChanged(MarketMenu, null);
                UpdateQuoteStock(Database.QuoteStock);
            }
        }

        #endregion
        /// <summary>
        /// Undoes ShowGridEvent: grid events off, messages unsubscribed, column widths saved, and
        /// displayed stocks unsubscribed. Nothing happens before the grid exists.
        /// </summary>
        public override void HideGridEvent()
        {
            if (quote_datagrid != null)
            {
                quote_datagrid.UnRegeditDatagridEvent();
                this.UnSubscribeIHandle();
                quote_datagrid.SaveDataGridColumnWidth();

                quote_datagrid.ViewModel.UnSubScribeDisplayStocks();
            }
        }

        /// <summary>
        /// Same as HideGridEvent, except that the grid's own events stay registered.
        /// </summary>
        public override void ReLoginHideGridEvent()
        {
            if (quote_datagrid != null)
            {
                this.UnSubscribeIHandle();
                quote_datagrid.SaveDataGridColumnWidth();

                quote_datagrid.ViewModel.UnSubScribeDisplayStocks();
            }
        }

        public override void HideMainCtrlEvent()
        {
        }

        /// <summary>
        /// Order: subscribe to messages, restore the view model's current source, then register
        /// grid events, reselect the quote stock and subscribe the displayed stocks.
        /// </summary>
        public override void ShowGridEvent()
        {
            this.SubscribeIHandle();
            this.SetCurrentSourceData();
            this.ShowQuotationPlugin();
        }
        #region 自定义板块
        /// <summary>
        /// Choosing a board from a system group's menu turns the selected tab into that board. Its
        /// text becomes the board name and its DataContext the board's "SS" tag, then the grid
        /// reloads. It acts on MarketMenu's selected tab, not on whichever tab owns the menu.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            var selectedItem = (this.MarketMenu.SelectedItem as ListBoxItem);

            selectedItem.Content = item.Header;
            selectedItem.DataContext = item.DataContext;

            // All items in the tab's menu are unchecked first, so only the chosen board keeps a
            // check mark.
            foreach (MenuItem menu in selectedItem.ContextMenu.Items)
            {
                menu.IsChecked = false;
            }

            item.IsChecked = true;

            this.MarketMenu_SelectionChanged(MarketMenu, null);
        }
        #endregion


        #region 左右按钮
        /// <summary>
        /// Does nothing while the first tab is visible. Otherwise it steps IndexShow back by one,
        /// never below 0, and lays the row out again.
        /// </summary>
        private void bt_leftMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            var itemBegin = MarketMenu.ItemContainerGenerator.ContainerFromItem(MarketMenu.Items[0]) as ListBoxItem;
            if (itemBegin.Visibility == Visibility.Visible)
                return;

            if (IndexShow > 0)
            {
                IndexShow -= 1;
            }
            SetVisibility(MenuMaxWidth, IndexShow);
        }

        /// <summary>
        /// Does nothing once the last tab is visible. Otherwise it advances IndexShow, capped at
        /// the last index, and lays the row out again.
        /// </summary>
        private void bt_rightMarketmenu_Click(object sender, RoutedEventArgs e)
        {
            List<ListBoxItem> itemList = new List<ListBoxItem>();
            foreach (var item in MarketMenu.Items)
            {
                var itemCard = MarketMenu.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                itemList.Add(itemCard);
            }

            if (itemList.Last().Visibility == Visibility.Visible)
                return;

            if (IndexShow < itemList.Count - 1)
            {
                IndexShow += 1;
            }
            SetVisibility(MenuMaxWidth, IndexShow);
        }
        #endregion



        #region 源代码
        /// <summary>
        /// 点击查询按钮，更新数据源
        /// 更新依据规则，如果界面选择有条件，就按条件查，如果界面没选择条件，就按原来的规则查
        /// 也就是说，市场分类那边是作为一个主条件被传入查询的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQueryDelist_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds all four filter fields from the controls, then reloads the selected tab
            // with them. Combos with nothing checked give empty lists, and empty date pickers give
            // empty years.
            this.strProjectType = new List<string>();
            this.strAreaCode = new List<string>();
            this.strCCERStartDate = string.Empty;
            this.strCCEREndDate = string.Empty;
            var checkedItems = this.cmbProjectType.CheckedItems;
            if (checkedItems != null)
            {
                var codeNames = checkedItems.OfType<CodeName>().ToList();
                codeNames.ForEach(q => { strProjectType.Add(q.Code); });
            }


            checkedItems = this.cmbArea.CheckedItems;
            if (checkedItems != null)
            {
                var codeNames = checkedItems.OfType<CodeName>().ToList();
                codeNames.ForEach(q => { strAreaCode.Add(q.Code); });
            }

            if (this.dpEndDate.Value != null)
            {
                // Only the four-digit year of DisplayDate is kept as the bound, not the full date.
                this.strCCEREndDate = dpEndDate.DisplayDate.ToString("yyyy") + string.Empty;
            }

            if (this.dpStartDate.Value != null)
            {
                this.strCCERStartDate = dpStartDate.DisplayDate.ToString("yyyy") + string.Empty;
            }
            MarketMenu_SelectionChanged(MarketMenu, null);
        }

        /// <summary>
        /// Resets the fields and the combo texts and checks, and reloads. It then empties both date
        /// pickers and runs the query, which rereads the now-empty controls and reloads once more.
        /// </summary>
        private void btnClearQueryDelist_Click(object sender, RoutedEventArgs e)
        {
            strProjectType = new List<string>();
            strAreaCode = new List<string>();
            strCCERStartDate = string.Empty;
            strCCEREndDate = string.Empty;

            this.cmbArea.CheckedItems = null;
            this.cmbArea.Text = string.Empty;
            this.cmbArea.InnerText = string.Empty;

            this.cmbProjectType.InnerText = string.Empty;
            this.cmbProjectType.CheckedItems = null;
            this.cmbProjectType.Text = string.Empty;
            MarketMenu_SelectionChanged(MarketMenu, null);
            this.dpEndDate.Value = null;
            this.dpStartDate.Value = null;
            this.btnQueryDelist_Click(null, null);
        }

        /// <summary>
        /// 下拉框获取焦点事件，获取焦点停止按键精灵处理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_GotFocus(object sender, RoutedEventArgs e)
        {
            this.disableKeyboardWizardHandle();
            Console.WriteLine(DateTime.Now.ToString() + " cmbProjectType_GotFocus " + GlobalData.IsStopHandleKeyboardWizard.ToString());
        }

        /// <summary>
        /// 下拉框失去焦点，开启按键精灵处理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
            Console.WriteLine(DateTime.Now.ToString() + " cmbProjectType_LostFocus " + GlobalData.IsStopHandleKeyboardWizard.ToString());
        }

        private void cmbProjectType_Checked(object sender, HsCheckedEventArgs e)
        {
        }

        /// <summary>
        /// Alternate clicks publish "1" and "0" on the BrowserConfig channel, and isShowTool flips
        /// to match.
        /// </summary>
        private void btnDevMode_Click(object sender, RoutedEventArgs e)
        {
            if (!isShowTool)
            {
                UcfContext.EventAggregator.Publish<string>("1", false, "BrowserConfig");
                isShowTool = !isShowTool;
            }
            else
            {
                UcfContext.EventAggregator.Publish<string>("0", false, "BrowserConfig");
                isShowTool = !isShowTool;
            }
        }

        /// <summary>
        /// 将控件搜夹精灵失去焦点
        /// </summary>
        private void disableKeyboardWizardHandle()
        {
            GlobalData.IsStopHandleKeyboardWizard = true;
        }

        /// <summary>
        /// 启用搜夹精灵焦点
        /// </summary>
        private void enableKeyboardWizardHandle()
        {
            GlobalData.IsStopHandleKeyboardWizard = false;
        }

        /// <summary>
        /// 下拉框收到按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each key press sets the stop flag again, so it holds for as long as keys arrive in
            // this control.
            this.disableKeyboardWizardHandle();
        }

        private void cmbArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        private void dpStartDate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        private void dpEndDate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        private void cmbArea_GotFocus(object sender, RoutedEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        private void cmbArea_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
        }

        private void dpStartDate_GotFocus(object sender, RoutedEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        private void dpStartDate_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
        }

        private void dpEndDate_GotFocus(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToString() + " dpEndDate_GotFocus " + GlobalData.IsStopHandleKeyboardWizard.ToString());
            this.disableKeyboardWizardHandle();
        }

        private void dpEndDate_LostFocus(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToString() + " dpEndDate_LostFocus " + GlobalData.IsStopHandleKeyboardWizard.ToString());
            this.enableKeyboardWizardHandle();
        }

        /// <summary>
        /// 创建自定义板块的右键菜单
        /// </summary>
        /// <param name="eachId"></param>
        /// <returns></returns>
        private HsContextMenu InitOptionBoardContextMenu(string eachId, Board board)
        {
            // All three items carry the same Board as CommandParameter and an equal "CS" tag built
            // from the board id. Rename and delete read the Board; add reads neither.
            var blockInfoEachId = StringUtils.SplitFromFirstChar(eachId, '.');
            List<MenuItem> menuItems = new List<MenuItem>();

            MenuItem rename = new MenuItem() { Header = "板块改名", CommandParameter = board, DataContext = new MarketMenuTag { BoardId = eachId, MarketCode = blockInfoEachId[0] + "." + eachId, BoardType = "CS" } };
            rename.Click += renameMenu_Click;
            menuItems.Add(rename);

            MenuItem delete = new MenuItem() { Header = "删除板块", CommandParameter = board, DataContext = new MarketMenuTag { BoardId = eachId, MarketCode = blockInfoEachId[0] + "." + eachId, BoardType = "CS" } };
            delete.Click += deleteMenu_Click;
            menuItems.Add(delete);

            MenuItem newBoard = new MenuItem() { Header = "新增板块", CommandParameter = board, DataContext = new MarketMenuTag { BoardId = eachId, MarketCode = blockInfoEachId[0] + "." + eachId, BoardType = "CS" } };
            newBoard.Click += addMenu_Click;
            menuItems.Add(newBoard);

            return new HsContextMenu
            {
                ItemsSource = menuItems,
                Padding = new Thickness(0, 0, 0, 0),
                ItemMargin = new Thickness(40, 0, 0, 0),
                IsPolygonVisible = Visibility.Hidden
            };
        }

        /// <summary>
        /// Records where the old name sits in the name list, then lets the dialog check the new
        /// name against that list. The board is renamed on the server first; only on success is the
        /// local board updated, its stock list re-keyed under the new name, and CustomBoardList
        /// published so the tabs refresh.
        /// </summary>
        private void renameMenu_Click(object sender, RoutedEventArgs e)
        {
            var selectItem = (sender as MenuItem).CommandParameter as Board;
            int originalIndex = 0;
            var existsNameList = Database.OptionBoardList.Values.Select(o => o.BoardName).ToList();
            var originalName = selectItem.BoardName;
            for (int i = 0; i < existsNameList.Count; i++)
            {
                if (existsNameList[i] == originalName)
                {
                    originalIndex = i;
                    break;
                }
            }
            SetPlateNameWnd wnd = new SetPlateNameWnd();
            wnd.Owner = Application.Current.MainWindow;
            wnd.TemplateName = selectItem.BoardName;
            wnd.ExistsNameList = existsNameList;
            wnd.ShowDialog();
            if (wnd.DialogResult == true)
            {
                string outMsg = "";
                // The board is found again by its name. If two boards share a name, the first is
                // used.
                var curBoard = Database.OptionBoardList.Values.Where(q => q.BoardName.Equals(selectItem.BoardName)).FirstOrDefault();
                if (T2Operate.RenameUserCustomBoard(GlobalData.UserId, curBoard.BoardId, wnd.TemplateName, ref outMsg))
                {
                    existsNameList[originalIndex] = wnd.TemplateName;

                    curBoard.BoardName = wnd.TemplateName;

                    // Database.OptionStockList is keyed by board name, so each entry is copied
                    // into a fresh dictionary, the renamed one under its new key, and that
                    // dictionary replaces the old one.
                    var dic = new Dictionary<string, ObservableCollection<CCERStock>>();

                    foreach (var each in Database.OptionStockList)
                    {
                        if (each.Key == originalName)
                        {
                            dic.Add(wnd.TemplateName, each.Value);
                        }
                        else
                        {
                            dic.Add(each.Key, each.Value);
                        }
                    }
                    Database.OptionStockList = dic;
                    UcfContext.EventAggregator.Publish<List<string>>(new List<string>(Database.OptionStockList.Keys), false, "CustomBoardList");
                }
                else
                {
                    HsMessageBox.Show("重命名自定义板块失败！" + outMsg);
                }
            }
        }

        /// <summary>
        /// The board named by the StrOptional app setting cannot be deleted. After confirmation,
        /// the board is removed on the server, then from both local lists (one keyed by id, one by
        /// name), and CustomBoardList is published.
        /// </summary>
        private void deleteMenu_Click(object sender, RoutedEventArgs e)
        {
            var boardName = ((sender as MenuItem).CommandParameter as Board).BoardName;
            if (boardName == System.Configuration.ConfigurationManager.AppSettings["StrOptional"])
            {
                return;
            }
            string msg = XmlGlobal.GB_MessageBoxDic["ConfirmDeleteTemplete"];

            if (HsMessageBox.Show(Application.Current.MainWindow, msg, CBGEXConfig.MsgInfo, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                string outMsg = "";
                var curBoard = Database.OptionBoardList.Values.Where(q => q.BoardName.Equals(boardName)).FirstOrDefault();
                if (T2Operate.RemoveUserCustomBoard(GlobalData.UserId, curBoard.BoardId, ref outMsg))
                {
                    Database.OptionBoardList.Remove(curBoard.BoardId);

                    if (Database.OptionStockList.ContainsKey(boardName))
                        Database.OptionStockList.Remove(boardName);
                    UcfContext.EventAggregator.Publish<List<string>>(new List<string>(Database.OptionStockList.Keys), false, "CustomBoardList");
                }
                else
                {
                    HsMessageBox.Show("删除自定义板块失败！");
                }
            }
        }

        private void addMenu_Click(object sender, RoutedEventArgs e)
        {
            // At most 10 custom boards may exist; at 10 or more a message is shown instead of the
            // dialog.
            if (Database.OptionBoardList.Count < 10)
            {
                var existsNameList = Database.OptionBoardList.Values.Select(o => o.BoardName).ToList();
                CustomTempAdd wnd = new CustomTempAdd();
                wnd.Owner = Application.Current.MainWindow;
                wnd.ExistsNameList = existsNameList;
                wnd.ShowDialog();
                if (wnd.DialogResult == true)
                {
                    var outMsg = string.Empty;
                    // The sort value is one more than the highest OptionStockList key parsed as an
                    // integer. Keys are ordered as strings, and TryParse writes 0 when parsing
                    // fails, including when there are no keys, so the result is then 1. For
                    // example, keys "3" and "12" order "3" first, giving 4.
                    int boardSort = 90;
                    int.TryParse(Database.OptionStockList.Keys.OrderByDescending(q => q).Select(q => q).FirstOrDefault(), out boardSort);
                    boardSort++;
                    string addBoardId = T2Operate.AddUserCustomBoard(GlobalData.UserId, GlobalData.RootUserId, wnd.NewName, boardSort, ref outMsg);
                    if (!string.IsNullOrEmpty(addBoardId))
                    {
                        // The new board's market code is the first market in
                        // SnapShotCaches.Instance.AllmarketList. Its HqTypeCode appends ".OTH" to
                        // that code.
                        Board newBoard = new Board()
                        {
                            BoardId = addBoardId,
                            BoardName = wnd.NewName,
                            BoardSort = boardSort,
                            BoardType = "CS",
                            MarketCode = SnapShotCaches.Instance.AllmarketList.FirstOrDefault().FinanceMic,
                            HqTypeCode = SnapShotCaches.Instance.AllmarketList.FirstOrDefault().FinanceMic + ".OTH",
                            StockList = new ObservableCollection<CCERStock>()
                        };

                        // The board is added to both lists, by id and by name, before publishing,
                        // because the CustomBoardList handler builds new tabs from
                        // Database.OptionBoardList.
                        Database.OptionBoardList.Add(addBoardId, newBoard);
                        Database.OptionStockList.Add(wnd.NewName, new ObservableCollection<CCERStock>());

                        UcfContext.EventAggregator.Publish<List<string>>(new List<string>(Database.OptionStockList.Keys), false, "CustomBoardList");
                    }
                    else
                    {
                        HsMessageBox.Show("添加自定义板块失败！");
                    }
                }
            }
            else
            {
                HsMessageBox.Show("添加自定义板块数量超限！");
            }
        }

        /// <summary>
        /// 右键菜单点击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Opens the tab's own menu at the mouse pointer and marks the event handled, so the
            // default opening does not run as well. Tabs without a menu are left alone.
            var item = sender as ListBoxItem;
            if (item == null || item.ContextMenu == null)
            {
                return;
            }
            item.ContextMenu.PlacementTarget = item;
            item.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            item.ContextMenu.IsOpen = true;
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Raised by the refresh button with no arguments; the refresh itself is whatever the
        /// subscribers do.
        /// </summary>
        public event Action RequestParentMethod;
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RequestParentMethod?.Invoke();
        }
    }
}
