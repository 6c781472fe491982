/*
 * Queries today's pending orders for the currently selected product on one side of the book, turns
 * the returned table into EntrustInfoModel items, sorts them by price and exposes one page at a
 * time for binding. Title picks the side: it sets the query direction, the sort order and the
 * direction passed to the delisting window. RefreshEntrustData sets IsLoading and sends the query,
 * and TotalCallback parses the result off the UI thread. It then assigns EntrustDataSource and
 * clears IsLoading on the dispatcher. Each assignment of EntrustDataSource recomputes TotalCount
 * and the visible page, which reuses existing row objects when the order numbers are unchanged. A
 * DispatcherTimer started in the constructor repeats the query every RefreshInterval seconds until
 * Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HSUCF.Communication;
using HSUCF.WPF.Core;
using COM.Model;
using COM.T2;
using CBGEX.Controls.Dialog.View;
using COM.XmlOperate;
using System.Windows.Threading;
using Eirt.Continuous.T2;

namespace H5SDK.QuotaModule.Control.ViewModel
{
    /// <summary>
    /// Disposal only stops and detaches the refresh timer; a view model that is dropped without
    /// Dispose leaves the running DispatcherTimer ticking and querying.
    /// </summary>
    public class EntrustMatchCtrlViewModel : ViewModelBase, IDisposable
    {
        #region 常量定义
        /// <summary>
        /// Title must equal one of these exact strings: the query maps BUYHEADER to direction 1 and
        /// anything else to 2, while TotalCallback only assigns new data when Title matches one of
        /// the two.
        /// </summary>
        public const string BUYHEADER = "买挂单";
        public const string SELLHEADER = "卖挂单";
        #endregion

        #region 私有成员变量
        private bool isBrowseMarket;
        private List<EntrustInfoModel> entrustDataSource;
        private string title = BUYHEADER;
        private DispatcherTimer refreshTimer;
        /// <summary>
        /// Read in seconds when the timer is created and whenever StartAutoRefresh starts it again.
        /// </summary>
        private int refreshInterval = 5; // 默认5秒刷新一次
        #endregion

        #region PUBLIC PROPERTYS

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// When true, DealDt marks every parsed order as takeable and TotalCallback skips picking a
        /// single best order.
        /// </summary>
        public bool CanCrossDelist { get; set; }

        /// <summary>
        /// 浏览市场模式（用于控制摘单按钮的可用性）
        /// </summary>
        public bool IsBrowseMarket
        {
            get { return isBrowseMarket; }
            // While true, TotalCallback does not flag the best-priced earliest order as takeable.
            set
            {
                if (value != isBrowseMarket)
                {
                    this.isBrowseMarket = value;
                }
            }
        }

        /// <summary>
        /// 完整的挂单数据源（从数据库获取的全部数据）
        /// </summary>
        public List<EntrustInfoModel> EntrustDataSource
        {
            get { return this.entrustDataSource; }
            set
            {
                // Every assignment, null included, rebuilds the count and page; edits made inside
                // the list afterwards need an explicit UpdatePaginationInfo call, as TotalCallback
                // makes.
                entrustDataSource = value;
                UpdatePaginationInfo();
            }
        }

        /// <summary>
        /// Holds the same item objects as EntrustDataSource, so a property change on an item shows
        /// on both.
        /// </summary>
        public ObservableCollection<EntrustInfoModel> PagedEntrustDataSource
        {
            get => GetValue(() => PagedEntrustDataSource);
            set => SetValue(() => PagedEntrustDataSource, value);
        }

        public EntrustInfoModel DataGridSelectItem
        {
            get => GetValue(() => DataGridSelectItem);
            set => SetValue(() => DataGridSelectItem, value);
        }

        /// <summary>
        /// 刷新间隔（秒）
        /// </summary>
        public int RefreshInterval
        {
            get { return refreshInterval; }
            set
            {
                // Zero or negative values are ignored and the old interval stays.
                if (value > 0)
                {
                    refreshInterval = value;
                    OnPropertyChanged("RefreshInterval");

                    // 如果定时器正在运行，重新启动定时器以应用新的间隔
                    if (refreshTimer != null && refreshTimer.IsEnabled)
                    {
                        // Stop then Start makes StartAutoRefresh reassign the interval; a stopped
                        // timer keeps its old interval until StartAutoRefresh runs.
                        StopAutoRefresh();
                        StartAutoRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// 每页显示数量
        /// </summary>
        public int PageSize
        {
            get => GetValue(() => PageSize);
            set
            {
                // Only the slice is rebuilt and CurrentPageIndex is not clamped here: with 60
                // orders on page 3, a new size of 50 gives skip 100 and an empty page until
                // UpdatePaginationInfo runs.
                SetValue(() => PageSize, value);
                UpdatePagedData();
            }
        }

        /// <summary>
        /// 总记录数
        /// </summary>
        public int TotalCount
        {
            get => GetValue(() => TotalCount);
            set => SetValue(() => TotalCount, value);
        }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int CurrentPageIndex
        {
            get => GetValue(() => CurrentPageIndex);
            set
            {
                // Pages are 1-based; the slice begins at (CurrentPageIndex - 1) * PageSize.
                SetValue(() => CurrentPageIndex, value);
                UpdatePagedData();
            }
        }
        #endregion

        #region DELEGATE COMMAND

        /// <summary>
        /// 是否正在加载挂单数据
        /// </summary>
        public bool IsLoading
        {
            get => GetValue(() => IsLoading);
            set
            {
                SetValue(() => IsLoading, value);
                // LoadingVisibility is computed from IsLoading, so its change has to be announced
                // here.
                OnPropertyChanged("LoadingVisibility");
            }
        }

        /// <summary>
        /// 加载提示显示
        /// </summary>
        public Visibility LoadingVisibility => IsLoading ? Visibility.Visible : Visibility.Hidden;

        #endregion

        #region CONSTRUCTOR
        public EntrustMatchCtrlViewModel()
        {
            // 初始化数据源
            EntrustDataSource = new List<EntrustInfoModel>();
            // The empty list assigned above already ran UpdatePaginationInfo before PageSize was
            // set; the null checks there cover the paged collection not existing yet.
            PagedEntrustDataSource = new ObservableCollection<EntrustInfoModel>();

            // 初始化分页设置
            PageSize = 20; // 默认每页20条记录
            // With an empty list this only clears the page.
            CurrentPageIndex = 1;

            // 初始化加载状态
            IsLoading = false;

            // No query is sent here; the first automatic query comes one interval after
            // construction.
            InitializeTimer();
        }
        #endregion

        #region 清理方法
        /// <summary>
        /// 清理资源，实现IDisposable接口
        /// </summary>
        public void Dispose()
        {
            try
            {
                // 释放定时器
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Tick -= RefreshTimer_Tick;
                    // With the field null, StartAutoRefresh, StopAutoRefresh and RestartTimer do
                    // nothing afterwards.
                    refreshTimer = null;
                }
            }
            catch (Exception ex)
            {
                // 记录清理过程中的异常，但不抛出异常
                UcfContext.LogError($"EntrustMatchCtrlViewModel.Dispose: {ex.ToString()}");
            }
            GC.SuppressFinalize(this);
        }
        #endregion


        #region 定时器
        private void InitializeTimer()
        {
            refreshTimer = new DispatcherTimer();
            // Later interval changes reach the timer only through StartAutoRefresh.
            refreshTimer.Interval = TimeSpan.FromSeconds(RefreshInterval);
            refreshTimer.Tick += RefreshTimer_Tick;
            refreshTimer.Start();
        }
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // A tick is skipped while a query is outstanding, so queries do not overlap; IsLoading
            // is cleared by the callback, a failed send or a missing product.
            if (!IsLoading)
            {
                RefreshEntrustData();
            }
        }
        public void StartAutoRefresh()
        {
            // Does nothing when the timer is already running, so the interval is not reapplied in
            // that case.
            if (refreshTimer != null && !refreshTimer.IsEnabled)
            {
                refreshTimer.Interval = TimeSpan.FromSeconds(RefreshInterval);
                refreshTimer.Start();

            }
        }
        public void StopAutoRefresh()
        {
            if (refreshTimer != null && refreshTimer.IsEnabled)
            {
                refreshTimer.Stop();

            }
        }
        public void RestartTimer()
        {
            // Stopping and starting resets the countdown, so after a manual refresh the next
            // automatic one comes a full interval later; a stopped timer stays stopped.
            if (refreshTimer != null && refreshTimer.IsEnabled)
            {
                refreshTimer.Stop();
                refreshTimer.Start();
            }
        }

        #endregion

        #region 委托数据查询

        /// <summary>
        /// 手动刷新委托数据（点击刷新按钮时调用）
        /// </summary>
        public void RefreshEntrustData()
        {
            // 标记为正在加载
            IsLoading = true;
            // Returns once the request is sent; the data arrives later in TotalCallback.
            EntrustTotalQuery();
            // 重启定时器
            RestartTimer();
        }


        /// <summary>
        /// 执行挂单查询
        /// </summary>
        private void EntrustTotalQuery()
        {
            // 1 for the buy list, 2 for every other Title.
            int entrustDirection = this.Title == BUYHEADER ? 1 : 2;
            // With no selected commodity nothing is sent, which ends the loading state as a failed
            // send does.
            if (DB.Database.Database.QuoteStock != null)
            {
                // A false return means nothing was sent and no callback will clear IsLoading.
                bool isSend = Eirt.Continuous.T2.T2Service.QueryTodayOrder(TotalCallback, 1, entrustDirection, DB.Database.Database.QuoteStock.ProdCode);
                if (!isSend)
                {
                    IsLoading = false;
                }
            }
            else
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// 挂单查询回调
        /// </summary>
        private void TotalCallback(IT2ESBMessage esbmsg, DataTable dataTable)
        {
            T2Helper.ChangeCMDDateTable(305633, dataTable);
            // 在后台处理数据，再通过Dispatcher回到UI线程更新绑定，避免跨线程访问UI控件
            Task.Factory.StartNew(() =>
            {
                // DealDt runs on a pool thread and returns an empty collection rather than null
                // for an empty table.
                return DealDt(dataTable);
            }).ContinueWith(t =>
            {
                // Invoke blocks the continuation until the bound properties are updated on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.Title == BUYHEADER) //买挂单  委托价格降序排序
                    {
                        // Highest bid first; OrderByDescending is stable, so equal prices keep
                        // their row order from DealDt.
                        EntrustDataSource = t.Result?.OrderByDescending(p => p.EntrustPrice).ToList();
                    }
                    else if (this.Title == SELLHEADER) //卖挂单  委托价格升序排序
                    {
                        // Lowest ask first, equal prices in row order.
                        EntrustDataSource = t.Result?.OrderBy(p => p.EntrustPrice).ToList();
                    }

                    //对委托价格相同的多个挂单按照委托时间先后去排序，取出委托价格相同且委托时间最早的挂单记录的数据，将该条数据的IsCanCrossDelist属性设为true
                    if (EntrustDataSource?.Count > 0)
                    {
                        // Flags only the earliest order at the top price, e.g. buys at 10.5
                        // (09:01), 10.5 (09:00) and 10.2 flag the 09:00 row.
                        if (!CanCrossDelist && !isBrowseMarket)
                        {
                            // 获取第一个元素的价格
                            var firstItemPrice = EntrustDataSource[0].EntrustPrice;
                            // The [0] element always exists because the first item matches its own
                            // price; the following UpdatePaginationInfo pushes the new flag into
                            // the page already built by the setter.
                            EntrustDataSource
                            .Where(p => p.EntrustPrice == firstItemPrice)
                            .OrderBy(p => p.EntrustTime)
                            .ToList()[0].IsCanCrossDelist = true;
                            // 更新分页信息
                            UpdatePaginationInfo();
                        }
                    }

                    // Cleared even when no data came back, so the next tick can query again.
                    IsLoading = false; // 数据加载完成，关闭加载状态
                }));
            });
        }

        /// <summary>
        /// 处理委托数据
        /// </summary>
        private ObservableCollection<EntrustInfoModel> DealDt(DataTable dt)
        {
            ObservableCollection<EntrustInfoModel> entrustList = new ObservableCollection<EntrustInfoModel>();
            // A null or empty table yields an empty list, which clears the page.
            if (dt == null || dt.Rows.Count == 0)
            {
                return entrustList;
            }

            int n = 0;
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    n++;
                    EntrustInfoModel model = new EntrustInfoModel();
                    // n is raised before any field is read, so a row that fails still uses up its
                    // number and Index keeps the table position.
                    model.Index = n;
                    model.MarketID = FormatterHelper.GetColStringValue(dt, row, "market_id");
                    model.TradeAccount = FormatterHelper.GetColStringValue(dt, row, "trade_account");
                    model.EntrustPrice = FormatterHelper.GetColDecimalValue(dt, row, "entrust_price_t");
                    model.EntrustAmount = FormatterHelper.GetColDecimalValue(dt, row, "entrust_amount_h");
                    model.BusinessAmount = FormatterHelper.GetColDecimalValue(dt, row, "business_amount_h");
                    // Remaining is entrusted minus matched, e.g. 100 - 30 = 70.
                    model.RemainQuantity = model.EntrustAmount - model.BusinessAmount;
                    model.EntrustNo = FormatterHelper.GetColDecimalValue(dt, row, "entrust_no");
                    // The column is indexed directly, so a table without entrust_time makes each
                    // row throw into the catch and be dropped.
                    model.EntrustTime = (FormatterHelper.DealTime(row["entrust_time"].ToString()));
                    model.EntrustWay = FormatterHelper.GetColStringValue(dt, row, "entrust_ts");
                    model.EntrustDirection = FormatterHelper.GetColStringValue(dt, row, "entrust_bs");
                    model.ProdCode = FormatterHelper.GetColStringValue(dt, row, "goods_code");
                    model.ProdName = FormatterHelper.GetColStringValue(dt, row, "goods_name");
                    model.EntrustStatus = FormatterHelper.GetColStringValue(dt, row, "entrust_status");
                    if (CanCrossDelist)
                    {
                        model.IsCanCrossDelist = true;
                    }
                    else
                    {
                        model.IsCanCrossDelist = false;
                    }

                    // Reached only when every field was read without an exception.
                    entrustList.Add(model);
                }
                catch (Exception ex)
                {
                    // 记录单行数据处理错误，继续处理其他行
                    UcfContext.LogError($"处理委托数据异常: {ex.Message}");
                }
            }

            return entrustList;
        }
        #endregion


        #region 分页逻辑
        /// <summary>
        /// 更新分页信息
        /// </summary>
        public void UpdatePaginationInfo()
        {
            // 更新总记录数
            if (EntrustDataSource == null)
            {
                // A null list resets to page 1 and an empty page.
                TotalCount = 0;
                CurrentPageIndex = 1;
                if (PagedEntrustDataSource != null)
                {
                    PagedEntrustDataSource.Clear();
                }
                return;
            }
            else
            {
                TotalCount = EntrustDataSource.Count;
                // A shorter list brings a later page back to the last page that holds orders.
                if (TotalCount > 0 && PageSize > 0 && (CurrentPageIndex - 1) * PageSize >= TotalCount)
                {
                    // E.g. 45 orders, PageSize 20, page 5: 80 >= 45, so the page becomes (44 / 20)
                    // + 1 = 3; this setter already rebuilds the slice before the call below.
                    CurrentPageIndex = (TotalCount - 1) / PageSize + 1;
                }
                // 更新分页数据
                UpdatePagedData();
            }
        }

        /// <summary>
        /// 根据当前页码和每页记录数更新分页数据
        /// </summary>
        public void UpdatePagedData()
        {
            if (EntrustDataSource == null || EntrustDataSource.Count == 0)
            {
                // 清空分页数据源
                if (PagedEntrustDataSource != null)
                {
                    PagedEntrustDataSource.Clear();
                }
                return;
            }

            // 计算分页数据
            int skip = (CurrentPageIndex - 1) * PageSize;
            int end = Math.Min(skip + PageSize, EntrustDataSource.Count);

            // 生成新的分页数据
            var newPagedData = new ObservableCollection<EntrustInfoModel>();
            for (int i = skip; i < end; i++)
            {
                newPagedData.Add(EntrustDataSource[i]);
            }

            // 更新分页数据源
            if (PagedEntrustDataSource == null)
            {
                // Only reached when no paged collection exists yet.
                PagedEntrustDataSource = new ObservableCollection<EntrustInfoModel>(newPagedData);
                return;
            }

            try
            {
                // Both sequences are lazy and are compared item by item by SequenceEqual below.
                var EntrustNoList =
                   PagedEntrustDataSource?.Select(item => item.EntrustNo);
                var newEntrustNoList =
                    newPagedData?.Select(item => item.EntrustNo);
                // When the visible page shows the same order numbers in the same order, only
                // RemainQuantity and the takeable flag are copied into the existing items. Bound
                // rows are therefore not rebuilt on every refresh. Any other difference replaces
                // the whole collection.
                if (EntrustNoList.SequenceEqual(newEntrustNoList))
                {
                    for (int i = 0; i < PagedEntrustDataSource.Count; i++)
                    {
                        // Only a changed RemainQuantity is written back.
                        if (PagedEntrustDataSource[i].RemainQuantity != newPagedData[i].RemainQuantity)
                        {
                            PagedEntrustDataSource[i].RemainQuantity = newPagedData[i].RemainQuantity;
                        }
                        // The flag is copied on every pass so a newly chosen best order shows up.
                        PagedEntrustDataSource[i].IsCanCrossDelist = newPagedData[i].IsCanCrossDelist;
                    }
                }
                else
                {
                    PagedEntrustDataSource.Clear();
                    // The old collection is emptied before the new one replaces it, so any holder
                    // of the old reference sees it empty.
                    PagedEntrustDataSource = newPagedData;
                }
            }
            catch (Exception)
            {
                // Any exception during the in-place update falls back to full replacement.
                PagedEntrustDataSource.Clear();
                PagedEntrustDataSource = newPagedData;
            }
        }
        #endregion

        #region 摘牌方法
        /// <summary>
        /// 执行摘牌操作（通过代码方式打开摘单窗口）
        /// </summary>
        /// <param name="entrustModel">要摘牌的委托信息</param>
        /// <returns>摘牌是否成功</returns>
        public bool DelistEntrust(EntrustInfoModel entrustModel)
        {
            // Set inside the dispatcher lambda; Invoke is synchronous, so the value is final by
            // the return.
            bool isSuccess = false;
            try
            {
                // The three checks below return false before any window opens.
                if (entrustModel == null)
                {
                    MessageBox.Show("请选择要摘牌的挂单信息!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // 检查剩余数量
                if (entrustModel.RemainQuantity <= 0)
                {
                    HSUCF.WPF.Controls.HsMessageBox.Show("该挂单剩余量为0，无法摘牌!", "提示");
                    return false;
                }

                // 检查委托价格
                if (entrustModel.EntrustPrice <= 0)
                {
                    HSUCF.WPF.Controls.HsMessageBox.Show("该商品暂无价格，无法获取挂牌信息!", "提示");
                    return false;
                }

                // Invoke runs the window on the UI thread and waits for it to close.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // 确定摘单方向：用户要摘的挂单方向与摘单方向相反
                        string direction = this.Title == SELLHEADER ? "1" : "2";

                        // 创建并显示摘单窗口
                        WinEntrustDetail winEntrustDetail = new WinEntrustDetail(entrustModel, direction, false, 0);
                        winEntrustDetail.Owner = Application.Current.MainWindow;
                        winEntrustDetail.ShowInTaskbar = false;

                        UcfContext.LogInfo($"打开摘单窗口: 商品={entrustModel.ProdCode}, 挂单量={entrustModel.EntrustAmount}, 价格={entrustModel.EntrustPrice}, 方向={direction}");
                        // Blocks until the window closes; its Tag reports the outcome.
                        winEntrustDetail.ShowDialog();

                        // 检查是否成功摘牌
                        if (winEntrustDetail.Tag != null && winEntrustDetail.Tag.ToString() == "10")
                        {
                            // On success the list is re-queried at once and the timer countdown
                            // restarts.
                            isSuccess = true;
                            UcfContext.LogInfo("摘单窗口关闭: 用户已提交摘单委托");
                            // 摘单成功后刷新委托列表
                            RefreshEntrustData();
                        }
                        else
                        {
                            UcfContext.LogInfo("摘单窗口关闭: 用户取消或未提交");
                        }
                    }
                    catch (Exception ex)
                    {
                        UcfContext.LogError($"打开摘单窗口异常: {ex.Message}\n{ex.StackTrace}");
                        HSUCF.WPF.Controls.HsMessageBox.Show($"打开摘单窗口失败：{ex.Message}", "错误");
                    }
                }));
            }
            catch (Exception ex)
            {
                UcfContext.LogError($"摘牌操作异常: {ex.Message}");
                HSUCF.WPF.Controls.HsMessageBox.Show($"摘牌操作失败: {ex.Message}", "错误");
            }
            // False after a validation failure, a cancelled window or an exception, which is
            // logged and shown rather than thrown.
            return isSuccess;
        }
        #endregion
    }
}
