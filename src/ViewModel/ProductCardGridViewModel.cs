/*
 * Builds one product card per stock in the snapshot cache and keeps each card's buy and sell quote
 * levels current. A DispatcherTimer started in the constructor ticks every five seconds into
 * RefreshAllCards, which runs RefreshCardData on a task. That method sends a quote query through
 * T2Service, converts the returned table with DealDt on another task, matches rows to cards by
 * product code and writes prices and quantities onto the card objects. IsLoading makes ticks skip
 * while a refresh is marked as running. Optional and selected flags are worked out separately from
 * Database's optional lists and current quote stock, on the UI thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using Eirt.Continuous.T2;
using H5SDK.Connection;
using H5SDK.QuotaModule.Model;
using HSUCF.Communication;
using HSUCF.WPF.Core;

namespace H5SDK.QuotaModule.ViewModel
{
    /// <summary>
    /// 商品卡片列表ViewModel
    /// </summary>
    public class ProductCardGridViewModel : ViewModelBase
    {
        // 商品卡片集合
        private ObservableCollection<ProductCardModel> productCards;

        // 是否正在加载
        private bool isLoading;

        // 自动刷新间隔（秒）
        private int refreshInterval = 5;

        // 自动刷新定时器
        private DispatcherTimer refreshTimer;

        /// <summary>
        /// 商品卡片集合
        /// </summary>
        public ObservableCollection<ProductCardModel> ProductCards
        {
            get { return productCards; }
            set
            {
                productCards = value;
                // Raising the change matters because RefreshCardData replaces the whole collection
                // instead of editing it.
                OnPropertyChanged(nameof(ProductCards));
            }
        }

        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                // LoadingVisibility has no setter of its own, so this setter also announces it,
                // and every IsLoading change shows or hides the indicator.
                OnPropertyChanged(nameof(LoadingVisibility));
            }
        }

        /// <summary>
        /// 加载状态显示可见性
        /// </summary>
        public Visibility LoadingVisibility
        {
            get { return IsLoading ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ProductCardGridViewModel()
        {
            ProductCards = new ObservableCollection<ProductCardModel>();
            // The constructor starts the timer before the first load, so auto refresh runs even if
            // StartAutoRefresh is never called.
            IsLoading = false;

            // 初始化定时器
            InitializeTimer();

            // 加载商品数据
            LoadProductCards();
        }

        /// <summary>
        /// 析构函数：清理定时器
        /// </summary>
        ~ProductCardGridViewModel()
        {
            // Stops the timer if it is still enabled when the object is finalized.
            StopAutoRefresh();
        }

        /// <summary>
        /// 初始化自动刷新定时器
        /// </summary>
        private void InitializeTimer()
        {
            refreshTimer = new DispatcherTimer();
            // The interval is read once here, so changing refreshInterval afterwards does not
            // alter the running timer.
            refreshTimer.Interval = TimeSpan.FromSeconds(refreshInterval);
            refreshTimer.Tick += RefreshTimer_Tick;
            refreshTimer.Start(); // 启动定时刷新
        }

        /// <summary>
        /// 定时器触发事件
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // A tick that lands while IsLoading is true is dropped, not queued; the next tick five
            // seconds later tries again.
            if (IsLoading)
            {
                return;
            }
            RefreshAllCards();
        }

        /// <summary>
        /// 启动自动刷新
        /// </summary>
        public void StartAutoRefresh()
        {
            // Both methods check IsEnabled first, so repeated calls change nothing.
            if (refreshTimer != null && !refreshTimer.IsEnabled)
            {
                refreshTimer.Start();
            }
        }

        /// <summary>
        /// 停止自动刷新
        /// </summary>
        public void StopAutoRefresh()
        {
            if (refreshTimer != null && refreshTimer.IsEnabled)
            {
                refreshTimer.Stop();
            }
        }

        /// <summary>
        /// 加载商品卡片列表
        /// </summary>
        public void LoadProductCards()
        {
            try
            {
                IsLoading = true;

                // 从快照缓存获取所有商品
                ObservableCollection<Stock> stocks = SnapShotCaches.Instance?.AllstockInfoList;

                // A missing cache instance counts as an empty list; either way the existing cards
                // stay untouched and IsLoading is cleared.
                if (stocks == null || stocks.Count == 0)
                {
                    IsLoading = false;
                    return;
                }

                // 初始化商品卡片集合
                List<ProductCardModel> cards = new List<ProductCardModel>();
                // Each card only wraps its Stock; no quote values are set until the first refresh.
                foreach (Stock stock in stocks)
                {
                    // 直接使用 ProductCardModel 的 Stock 属性界面绑定
                    ProductCardModel newCard = new ProductCardModel
                    {
                        Stock = stock
                    };
                    cards.Add(newCard);
                }

                // 更新 UI 集合
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Invoke waits for the UI thread, so the collection is filled and optional
                    // flags set before RefreshAllCards reads the count.
                    ProductCards.Clear();
                    foreach (var card in cards)
                    {
                        ProductCards.Add(card);
                        CheckCardOptionalStatus(card);
                    }
                }));

                // 刷新所有卡片的行情数据
                RefreshAllCards();
            }
            catch (Exception ex)
            {
                // IsLoading is cleared on failure so timer ticks are not blocked.
                UcfContext.LogError($"加载商品卡片失败: {ex.Message}");
                IsLoading = false;
            }
        }

        /// <summary>
        /// 刷新所有卡片的行情数据
        /// </summary>
        public void RefreshAllCards()
        {
            // With no cards there is nothing to match, so the query is not sent at all.
            if (ProductCards == null || ProductCards.Count == 0)
            {
                return;
            }

            // IsLoading is set before the task starts so a tick arriving meanwhile is skipped.
            IsLoading = true;

            Task task = new Task(() =>
            {
                // 批量查询所有商品的行情（推送结果从Database更新）
                RefreshCardData();

                // IsLoading is cleared once RefreshCardData returns; when the query was sent, the
                // card updates run on the task started in QueryEntrustData and may still be
                // running.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsLoading = false;
                }));
            });

            task.Start();
        }

        /// <summary>
        /// 刷新卡片数据
        /// </summary>
        private void RefreshCardData()
        {
            // When the query is sent, the matching below runs on the task started in
            // QueryEntrustData, outside this try; only an unsent query runs it inline here.
            try
            {
                //查询商品的行情
                QueryEntrustData((List<QuotoInfoModel> BuyData) =>
                {
                    // Copy the current cards on the UI thread, which fills the bound collection, so
                    // the callback thread enumerates a snapshot instead of the bound collection.
                    ObservableCollection<ProductCardModel> ProductCardList = Application.Current.Dispatcher.Invoke(() => new ObservableCollection<ProductCardModel>(ProductCards));
                    if (ProductCardList != null && ProductCardList.Count > 0)
                    {
                        QuotoInfoModel infoModel = new QuotoInfoModel();
                        foreach (ProductCardModel card in ProductCardList)
                        {
                            // An empty reply leaves every card's values as they were, and only a
                            // non-empty reply zeroes cards with no matching row; for example, an
                            // unsent query yields an empty list, so no card changes.
                            if (BuyData != null && BuyData.Count > 0)
                            {
                                // If the reply repeats a code, only the first row with that
                                // product code is used.
                                infoModel = BuyData.Where(p => p.ProductCode == card.ProductCode).FirstOrDefault();
                                // Prices are divided by 100 and quantities are copied as they are;
                                // for example, a raw 12345 becomes 123.45 on the card.
                                if (infoModel != null)
                                {
                                    // 更新买价档位
                                    card.BuyMinPrice = infoModel.BuyMinPrice / 100;
                                    card.BuyMaxPrice = infoModel.BuyMaxPrice / 100;
                                    card.BuyMinQuantity = infoModel.BuyMinQuantity;
                                    card.BuyMaxQuantity = infoModel.BuyMaxQuantity;
                                    card.BuyTotalQuantity = infoModel.BuyTotalQuantity;

                                    // 更新卖价档位
                                    card.SellMinPrice = infoModel.SellMinPrice / 100;
                                    card.SellMaxPrice = infoModel.SellMaxPrice / 100;
                                    card.SellMinQuantity = infoModel.SellMinQuantity;
                                    card.SellMaxQuantity = infoModel.SellMaxQuantity;
                                    card.SellTotalQuantity = infoModel.SellTotalQuantity;
                                }
                                else
                                {
                                    // 如果没有找到对应的行情数据，清零
                                    card.BuyMinPrice = 0;
                                    card.BuyMaxPrice = 0;
                                    card.BuyMinQuantity = 0;
                                    card.BuyMaxQuantity = 0;
                                    card.BuyTotalQuantity = 0;
                                    card.SellMinPrice = 0;
                                    card.SellMaxPrice = 0;
                                    card.SellMinQuantity = 0;
                                    card.SellMaxQuantity = 0;
                                    card.SellTotalQuantity = 0;
                                }

                            }
                        }
                    }
                    // 更新 UI 集合
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The new collection holds the same card objects, and the assignment
                        // raises the ProductCards change so bindings rebind to the snapshot.
                        ProductCards = ProductCardList;
                    }));
                });
            }
            catch (Exception ex)
            {
                UcfContext.LogError($"刷新卡片数据失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 查询产品买卖委托量统计
        /// </summary>
        /// <param name="callback">查询完成后的回调</param>
        private void QueryEntrustData(Action<List<QuotoInfoModel>> callback)
        {
            // Conversion and the callback are moved onto a new task instead of running inside the
            // reply handler.
            bool isSent = T2Service.QueryQuotaInfo(delegate (IT2ESBMessage esbmsg, DataTable dataTable)
        {
            // 管理委托统计表
            COM.T2.T2Helper.ChangeCMDDateTable(313742, dataTable);
            Task.Factory.StartNew(() =>
            {
                // 处理买委托统计数据
                var mergedList = DealDt(dataTable);

                // 调用回调返回买数量
                callback?.Invoke(mergedList);
            });
        });
            // When the request could not be sent, the callback still runs at once on the caller's
            // thread, with an empty list.
            if (!isSent)
            {
                callback?.Invoke(new List<QuotoInfoModel>());
            }

        }

        /// <summary>
        /// 处理DataTable数据并转换为List<QuotoInfoModel>
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <returns>转换后的交易信息模型列表</returns>
        private List<QuotoInfoModel> DealDt(DataTable dt)
        {
            // 初始化报价信息列表
            List<QuotoInfoModel> quotoInfo = new List<QuotoInfoModel>();
            // A null or empty table yields an empty list, which leaves cards unchanged in
            // RefreshCardData.
            if (dt == null || dt.Rows.Count == 0)
            {
                return quotoInfo;
            }
            foreach (DataRow row in dt.Rows)
            {
                // A row whose conversion throws is logged and skipped; the remaining rows are
                // still returned.
                try
                {
                    QuotoInfoModel conditionInfoModel = new QuotoInfoModel();
                    // 买价位
                    conditionInfoModel.ProductCode = FormatterHelper.GetColStringValue(dt, row, "goods_code");
                    conditionInfoModel.BuyMinPrice = FormatterHelper.GetColDecimalValue(dt, row, "buy_bot_quota_price");
                    conditionInfoModel.BuyMinQuantity = FormatterHelper.GetColDecimalValue(dt, row, "buy_bot_quota_amount");
                    conditionInfoModel.BuyMaxPrice = FormatterHelper.GetColDecimalValue(dt, row, "buy_top_quota_price");
                    conditionInfoModel.BuyMaxQuantity = FormatterHelper.GetColDecimalValue(dt, row, "buy_top_quota_amount");
                    conditionInfoModel.BuyTotalQuantity = FormatterHelper.GetColDecimalValue(dt, row, "buy_quota_amount");

                    // 卖价位
                    conditionInfoModel.SellMinPrice = FormatterHelper.GetColDecimalValue(dt, row, "sell_bot_quota_price");
                    conditionInfoModel.SellMinQuantity = FormatterHelper.GetColDecimalValue(dt, row, "sell_bot_quota_amount");
                    conditionInfoModel.SellMaxPrice = FormatterHelper.GetColDecimalValue(dt, row, "sell_top_quota_price");
                    conditionInfoModel.SellMaxQuantity = FormatterHelper.GetColDecimalValue(dt, row, "sell_top_quota_amount");
                    conditionInfoModel.SellTotalQuantity = FormatterHelper.GetColDecimalValue(dt, row, "sell_quota_amount");
                    quotoInfo.Add(conditionInfoModel);
                }
                catch (Exception ex)
                {
                    UcfContext.LogError($"处理委托数据异常: {ex.Message}");
                }
            }
            return quotoInfo;
        }

        /// <summary>
        /// 检查卡片是否在自选状态中
        /// </summary>
        private void CheckCardOptionalStatus(ProductCardModel card)
        {
            if (card?.Stock == null)
            {
                return;
            }

            try
            {
                // 菜单ID为11116时使用BrowserMarketID，否则使用CurMainMenuID
                int marketId = 11116 == Database.CurMainMenuID ? Database.BrowserMarketID : Database.CurMainMenuID;
                MarketBelong market = GlobalData.GetMarketBelongInfo(XmlGlobal.marketBelongList, marketId);
                // Without a market entry, or below without a plate name present in
                // Database.OptionStockList, the card is marked not optional.
                if (market == null)
                {
                    card.IsInOptional = false;
                    return;
                }

                // 使用市场对应的自选板块名称
                string plateName = market.PlateName;
                if (string.IsNullOrEmpty(plateName) || !Database.OptionStockList.ContainsKey(plateName))
                {
                    card.IsInOptional = false;
                    return;
                }

                // Matching compares the card stock's ProdCode with each optional entry, so
                // duplicate entries make no difference.
                ObservableCollection<CCERStock> optionStocks = Database.OptionStockList[plateName];
                // 通过ProductCode判断商品是否在自选状态中
                card.IsInOptional = optionStocks.Any(s => s.ProdCode == card.Stock.ProdCode);
            }
            catch (Exception ex)
            {
                // On an exception IsInOptional keeps its previous value.
                UcfContext.LogError($"检查卡片自选状态失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 公共刷新自选状态：遍历所有卡片，基于现有自选数据判断并更新IsInOptional
        /// 窗口激活时调用，不重新加载自选数据
        /// </summary>
        public void RefreshOptionalStatus()
        {
            if (ProductCards == null)
            {
                return;
            }

            // The whole pass runs on the UI thread and Invoke blocks until it finishes, so callers
            // see the updated flags on return.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (ProductCardModel card in ProductCards)
                {
                    CheckCardOptionalStatus(card);
                }
            }));
        }

        /// <summary>
        /// 刷新选择状态高亮
        /// </summary>
        public void RefreshSelectStatus()
        {
            if (ProductCards == null || ProductCards.Count == 0)
                return;

            // Without a current quote stock the method returns early and leaves the previous
            // highlight in place.
            Stock currentQuoteStock = Database.QuoteStock;
            if (currentQuoteStock == null)
                return;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (ProductCardModel card in ProductCards)
                {
                    // Exactly the cards whose ProductCode equals the quote stock's ProdCode are
                    // selected; every other card, and any card without a Stock, is cleared.
                    if (card.Stock != null && card.ProductCode == currentQuoteStock.ProdCode)
                        card.IsSelected = true;
                    else
                        card.IsSelected = false;
                }
            }));
        }
    }

    /// <summary>
    /// 行情显示数据模型
    /// </summary>
    public class QuotoInfoModel
    {
        /// <summary>
        /// DealDt fills one instance per reply row; prices here are raw values, before the division
        /// by 100 applied when they are copied onto cards.
        /// </summary>
        public string ProductCode { get; set; }

        // 买侧数据
        public decimal BuyMinPrice { get; set; }
        public decimal BuyMaxPrice { get; set; }
        public decimal BuyMinQuantity { get; set; }
        public decimal BuyMaxQuantity { get; set; }
        public decimal BuyTotalQuantity { get; set; }

        // 卖侧数据
        public decimal SellMinPrice { get; set; }
        public decimal SellMaxPrice { get; set; }
        public decimal SellMinQuantity { get; set; }
        public decimal SellMaxQuantity { get; set; }
        public decimal SellTotalQuantity { get; set; }
    }
}
