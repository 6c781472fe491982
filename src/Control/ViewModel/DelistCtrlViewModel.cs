/*
 * Keeps a quote grid's rows in step with a base list of CCERStock items, a service-side column
 * sort and live pushed quotes. StockSourceBefSort holds the items in base order. CreateSourceData
 * and SetDataGridSort rewrite the bound StockDataSource rows in place from it, reusing row objects
 * and restoring the selection by product code, while DisplayStocks holds the visible window whose
 * rows are subscribed for pushes. Each push reaches SubScribeStockCallBack, which copies it into
 * the matching row and, when the row's sort value changed, moves that row locally through
 * SortDataGridByPush. isSortingNow is raised for a whole rebuild or sort so pushes arriving
 * meanwhile are dropped, and isScrollChanged holds back row moves.
 */
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;
using HSUCF.WPF.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace H5SDK.QuotaModule.Control.ViewModel
{
    public class DelistCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from outside this class; while true, SubScribeStockCallBack still copies pushed
        /// quotes into rows but no row is moved, and SortDataGridByPush checks it again on the UI
        /// thread just before its Move.
        /// </summary>
        public bool isScrollChanged
        {
            set;
            get;
        }

        /// <summary>
        /// True from the start of CreateSourceData or SetDataGridSort until their rows are
        /// rewritten; while true SubScribeStockCallBack returns at once, so a push is neither
        /// copied nor used to move rows.
        /// </summary>
        public bool isSortingNow
        {
            get;
            set;
        }

        /// <summary>
        /// Property of the sort column, read by reflection on rows; null means no active sort, in
        /// which case pushes never count as changes and HasSortFieldData treats every row as having
        /// no data.
        /// </summary>
        public System.Reflection.PropertyInfo PropertyInfo
        {
            get;
            set;
        }

        public string PopupText
        {
            get { return GetValue<string>(() => PopupText); }
            set { SetValue<string>(() => PopupText, value); }
        }

        public List<ConfigCol> AllColumns { set; get; }

        /// <summary>
        /// Selected row; because row objects are reused for other products, CreateSourceData and
        /// SetDataGridSort reselect it by the product code held before the rewrite.
        /// </summary>
        public Stock DataGridSelectItem
        {
            get { return GetValue(() => DataGridSelectItem); }
            set { SetValue(() => DataGridSelectItem, value); }
        }

        /// <summary>
        /// 当前列标题排序方向（单向循环：升序 → 降序 → 不排序）
        /// </summary>
        public ListSortDirection? CurSortDirection { get; set; }

        /// <summary>
        /// 当前列标题排序字段
        /// </summary>
        public string SortFieldName { get; set; }

        /// <summary>
        /// Items in base order that the rows are built from; CreateSourceData copies it by index,
        /// SetDataGridSort sends it to the sort service, and Database.QuoteStock is set only to one
        /// of its items, not to a row.
        /// </summary>
        public List<CCERStock> StockSourceBefSort
        {
            set { SetValue(() => StockSourceBefSort, value); }
            get { return GetValue(() => StockSourceBefSort); }
        }

        /// <summary>
        /// Rows bound to the grid; their objects are kept and overwritten field by field when order
        /// or content changes, and CreateSourceData adds or removes rows only at the tail.
        /// </summary>
        public ObservableCollection<CCERStock> StockDataSource
        {
            set { SetValue(() => StockDataSource, value); }
            get { return GetValue(() => StockDataSource); }
        }

        private List<CCERStock> displayStocks = new List<CCERStock>();
        /// <summary>
        /// Visible slice of StockDataSource holding the same row objects; these rows are the ones
        /// subscribed for pushes, and a push can move a row only when that row is in this list.
        /// </summary>
        public List<CCERStock> DisplayStocks
        {
            get
            {
                return displayStocks;
            }
            set
            {
                displayStocks = value;
            }
        }

        /// <summary>
        /// Created here so a push or a rebuild arriving before any data finds an empty collection
        /// instead of null.
        /// </summary>
        public DelistCtrlViewModel()
        {
            StockDataSource = new ObservableCollection<CCERStock>();
        }

        public void UnSubScribeStock(Stock stock)
        {
            // The market number is looked up from the text before the first dot of HqTypeCode, the
            // same key SubScribeStock uses, so the cancel targets the market the subscription was
            // made on; IsSubScribe false takes the row out of the set SortDataGridByPush re-sorts.
            var hqtype = stock.HqTypeCode.Split('.').First();
            H5ServiceCaller.CancelSpotSubOne(H5CommonData.MicMarketNoDic[hqtype], stock.ProdCode, SubScribeStockCallBack);
            stock.IsSubScribe = false;
        }

        /// <summary>
        /// 订阅单只股票行情
        /// </summary>
        /// <param name="stock"></param>
        public void SubScribeStock(Stock stock)
        {
            // Runs on a thread-pool thread. IsSubScribe is set before the snapshot returns, so the
            // row counts as subscribed even when no snapshot comes back. An unknown market or a
            // failed fetch is logged.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var stockCode = stock.ProdCode;
                    var type = stock.HqTypeCode.Split('.').First();
                    var marketId = H5CommonData.MicMarketNoDic[type];
                    H5ServiceCaller.AddSpotSubOne(marketId, stockCode, SubScribeStockCallBack);
                    stock.IsSubScribe = true;
                    var snapshot = H5ServiceCaller.GetSpotQuoteOne(stockCode, marketId);
                    if (snapshot == null)
                        return;

                    SnapShotCaches.Instance.copy(stock, snapshot);
                }
                catch (Exception ex)
                {
                    UcfContext.LogError(ex.ToString(), null);
                }
            });
        }

        /// <summary>
        /// Handles one pushed quote. Quotes with no HqTypeCode entry in SnapShotCaches are ignored,
        /// and only a row of StockDataSource with the same ProdCode is updated.
        /// </summary>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {
                CCERStock watchStock = null;
                if (spotdata == null || spotdata.HqTypeCode == null || isSortingNow)
                    return;

                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode))
                    return;
                watchStock = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                if (watchStock == null)
                {
                    return;
                }
                // The row's sort property is read before and after the copy, and only a change in
                // that value asks for a move. With PropertyInfo null both reads stay 0, so no push
                // re-sorts. Example: a row at 10.5 receiving 11.2 sets isChanged, while a push
                // that leaves it at 10.5 only refreshes the cells.
                var isChanged = false;
                if (watchStock != null && watchStock.ProdCode == spotdata.ProdCode)
                {
                    decimal oldValue = 0; decimal newValue = 0;
                    if (PropertyInfo != null)
                    {
                        oldValue = Convert.ToDecimal(PropertyInfo.GetValue(watchStock, null));
                    }
                    SnapShotCaches.Instance.copy(watchStock, spotdata);
                    if (PropertyInfo != null)
                    {
                        newValue = Convert.ToDecimal(PropertyInfo.GetValue(watchStock, null));
                    }
                    if (oldValue != newValue)
                        isChanged = true;
                }
                //重新排序
                if (DisplayStocks.Contains(watchStock) && !isSortingNow && !isScrollChanged && isChanged && CBGEXConfig.PushSort)
                {
                    SortDataGridByPush(watchStock);
                }
            }
            catch (Exception ex)
            {
                UcfContext.LogError(ex.ToString(), null);
            }
        }

        /// <summary>
        /// Rebuilds the rows in the order of StockSourceBefSort, then restores the selection;
        /// CancelSort dispatches it to the UI thread.
        /// </summary>
        public void CreateSourceData()
        {
            isSortingNow = true;
            if (StockDataSource == null)
                StockDataSource = new ObservableCollection<CCERStock>();
            // The selected item is one of the rows rewritten below, so its code is kept first.
            var selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
            var newCount = StockSourceBefSort.Count;
            var oldCount = StockDataSource.Count;

            UcfContext.LogInfo("CreateSourceData：newCount is:" + newCount + ",oldCount is:" + oldCount, null);

            // Shrinking or same size: the first newCount rows are rewritten with Order 1 to
            // newCount and the rest removed. Example: 5 rows and 3 items rewrites rows 0 to 2 and
            // removes the old rows 3 and 4.
            if (newCount <= oldCount)
            {
                UcfContext.LogInfo("CreateSourceData：1 ", null);
                // Snapshot of the rows before removal; each Remove shifts later rows down, so
                // removing tmp[i] by reference takes the intended old row where indexing the live
                // collection would no longer match.
                ObservableCollection<CCERStock> tmp = new ObservableCollection<CCERStock>(StockDataSource);
                for (int i = 0; i < oldCount; i++)
                {
                    if (i < newCount)
                    {
                        StockDataSource[i].Order = i + 1;
                        ApplyStockFromSource(StockDataSource[i], StockSourceBefSort[i]);
                    }
                    else
                    {
                        StockDataSource.Remove(tmp[i]);
                    }
                }
            }
            else
            {
                UcfContext.LogInfo("CreateSourceData：2 ", null);
                // Growing: existing rows are rewritten and new rows appended. Example: 3 rows and
                // 5 items rewrites rows 0 to 2 and appends two new rows with Order 4 and 5.
                for (int i = 0; i < newCount; i++)
                {
                    if (i < oldCount)
                    {
                        StockDataSource[i].Order = i + 1;
                        ApplyStockFromSource(StockDataSource[i], StockSourceBefSort[i]);
                    }
                    else
                    {
                        CCERStock ccerstock = new CCERStock();
                        ccerstock.Order = i + 1;
                        ApplyStockFromSource(ccerstock, StockSourceBefSort[i]);
                        StockDataSource.Add(ccerstock);
                    }
                }
            }
            if (StockDataSource != null && StockDataSource.Count > 0)
            {
                UcfContext.LogInfo("CreateSourceData：3, StockDataSource.Count is " + StockDataSource.Count, null);
                // With no earlier selection the first row is selected and the method returns, so
                // isSortingNow has to be cleared here since the final reset is skipped.
                if (DataGridSelectItem == null)
                {
                    DataGridSelectItem = StockDataSource[0];
                    Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    isSortingNow = false;
                    return;
                }
                // Selection is matched by the code taken before the rewrite because reused row
                // objects, the selected one too, may now hold a different product.
                var defStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == selectCode);
                // If the earlier code no longer exists in the source, the selection falls back to
                // the first row. With an empty source all rows are removed, this block is skipped
                // and the selection and Database.QuoteStock stay unchanged.
                if (defStock != null)
                {
                    DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == defStock.ProdCode);
                    Database.QuoteStock = defStock;
                }
                else
                {
                    DataGridSelectItem = StockDataSource[0];
                    Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                }
            }
            isSortingNow = false;
        }

        /// <summary>
        /// Sorts the whole list by sortFieldName through the quote service and rewrites the rows;
        /// sortType is passed through unchanged. Service work runs on a Task while row changes go
        /// through the dispatcher, and subCount rows starting at firstIndex become the new
        /// DisplayStocks and are subscribed.
        /// </summary>
        public void SetDataGridSort(string sortFieldName, int sortType, int subCount, int firstIndex)
        {
            isSortingNow = true;
            var task = new Task(() =>
            {
                // The previously visible rows are cancelled before DisplayStocks is emptied, since
                // afterwards the list no longer names them.
                UnSubScribeDisplayStocks();
                DisplayStocks.Clear();
                if (StockSourceBefSort == null || StockSourceBefSort.Count == 0)
                {
                    // StockSourceBefSort 为空时兜底退出
                    isSortingNow = false;
                    return;
                }
                // 拆分：有数据的股票参与接口排序，空数据股票排在末尾
                List<CCERStock> hasData = new List<CCERStock>();
                List<CCERStock> noData = new List<CCERStock>();
                // Partitioning runs on the UI thread because it reads StockDataSource rows; each
                // item's sort value is taken from its live row when one exists.
                Application.Current.Dispatcher.Invoke(() => PartitionBySortFieldData(StockSourceBefSort, out hasData, out noData));
                var sortStockList = new List<StockBase>();
                if (hasData.Count > 0)
                {
                    var toSortList = new List<StockBase>();
                    foreach (var stock in hasData)
                    {
                        toSortList.Add(new StockBase() { ProdCode = stock.ProdCode, HqTypeCode = stock.HqTypeCode });
                    }
                    // The market passed for the whole list is the text before the first dot of the
                    // first row's HqTypeCode. Each row with data is sent as a StockBase holding
                    // only its code and market type.
                    var sorted = H5ServiceCaller.SetDataGridSort(hasData[0].HqTypeCode.Split('.').FirstOrDefault(), toSortList, sortFieldName, sortType);
                    if (sorted != null)
                        sortStockList.AddRange(sorted);
                    // Rows with data that the service did not return follow the sorted ones in
                    // source order, so no row keeps a product it showed before the sort.
                    sortStockList.AddRange(toSortList.Where(s => !sortStockList.Any(q => q.ProdCode == s.ProdCode)).ToList());
                }
                foreach (var stock in noData)
                {
                    sortStockList.Add(new StockBase() { ProdCode = stock.ProdCode, HqTypeCode = stock.HqTypeCode, ProdName = stock.ProdName });
                }
                var count = sortStockList.Count;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 记录当前选中代码，排序后恢复，避免排序清空选中
                    var selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
                    // Only as many rows as both lists have are rewritten; if StockDataSource has
                    // more rows than sortStockList, the extra rows keep their old content.
                    for (int i = 0; i < count; i++)
                    {
                        if (i < StockDataSource.Count)
                        {
                            StockDataSource[i].ProdName = sortStockList[i].ProdName;
                            StockDataSource[i].ProdCode = sortStockList[i].ProdCode;
                            StockDataSource[i].HqTypeCode = sortStockList[i].HqTypeCode;
                            StockDataSource[i].Order = i + 1;
                            // 按代码从原始数据按需填充（空数据股票也补齐）
                            var orig = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == sortStockList[i].ProdCode);
                            if (orig != null)
                            {
                                if (string.IsNullOrEmpty(StockDataSource[i].ProdName))
                                    StockDataSource[i].ProdName = orig.ProdName;
                                CopyCcerFields(StockDataSource[i], orig);
                            }

                            // Window test: with firstIndex 10 and subCount 20, rows 10 to 29 join
                            // DisplayStocks.
                            if (firstIndex <= i && i < firstIndex + subCount)
                            {
                                DisplayStocks.Add(StockDataSource[i]);
                            }
                        }
                    }
                    // Subscribes the new window and renumbers Order for every row; isSortingNow is
                    // cleared only after this, so pushes resume once the rows are final.
                    SubScribeDisplayStocks();
                    if (selectCode != null)
                    {
                        DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == selectCode);
                    }
                    isSortingNow = false;
                }));
            });
            // A failed sort ends here, so pushes and the next re-sort go on.
            task.ContinueWith(t =>
            {
                UcfContext.LogError(t.Exception.ToString(), null);
                isSortingNow = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
            task.Start();
        }

        /// <summary>
        /// Whether a row has a usable value for the current sort property: null, empty text and
        /// zero of any numeric type count as no data, and with PropertyInfo null every row counts
        /// as empty. Rows without data are kept out of both the service sort and the push sort and
        /// placed at the end.
        /// </summary>
        private bool HasSortFieldData(Stock stock)
        {
            if (stock == null || PropertyInfo == null)
                return false;

            var value = PropertyInfo.GetValue(stock, null);
            if (value == null)
                return false;

            if (value is string text)
                return !string.IsNullOrEmpty(text);
            if (value is decimal dec)
                return dec != 0m;
            if (value is double dbl)
                return dbl != 0;
            if (value is float flt)
                return flt != 0;
            if (value is int integer)
                return integer != 0;
            if (value is long lng)
                return lng != 0;
            if (value is short shtVal)
                return shtVal != 0;

            // Other types are converted to decimal: a bool true counts as data and false as none,
            // and a type Convert.ToDecimal rejects by throwing counts as data.
            try
            {
                return Convert.ToDecimal(value) != 0m;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Prefers the bound row with the same code, since pushed quotes are copied into rows and
        /// not into StockSourceBefSort items; without a matching row the source item itself is
        /// read.
        /// </summary>
        private Stock ResolveStockForSortField(CCERStock source)
        {
            if (source == null)
                return null;

            if (StockDataSource != null)
            {
                var live = StockDataSource.FirstOrDefault(q => q.ProdCode == source.ProdCode);
                if (live != null)
                    return live;
            }

            return source;
        }

        /// <summary>
        /// Splits source into items with and without sort data, keeping source order inside each
        /// list; the lists hold the source items, not the rows used to test them. A null source
        /// yields two empty lists.
        /// </summary>
        private void PartitionBySortFieldData(IList<CCERStock> source, out List<CCERStock> hasData, out List<CCERStock> noData)
        {
            hasData = new List<CCERStock>();
            noData = new List<CCERStock>();
            if (source == null)
                return;

            foreach (var item in source)
            {
                var stock = ResolveStockForSortField(item);
                if (HasSortFieldData(stock))
                    hasData.Add(item);
                else
                    noData.Add(item);
            }
        }

        /// <summary>
        /// 订阅在列表中显示的股票实时行情数据
        /// </summary>
        public void SubScribeDisplayStocks()
        {
            // Subscribes each visible row, each subscription being queued on the thread pool, then
            // renumbers every row's Order from 1 in grid order.
            if (DisplayStocks == null)
                return;
            for (int i = 0, len = DisplayStocks.Count; i < len; i++)
            {
                var stock = DisplayStocks[i];
                SubScribeStock(stock);
            }
            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 取消正在订阅的股票数据
        /// </summary>
        /// <param name="unSubStocks"></param>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            // Without an argument the visible rows are cancelled, iterated over a copy of
            // DisplayStocks; each stock is cancelled with the market from its own HqTypeCode.
            if (unSubStocks == null)
                unSubStocks = new List<Stock>(DisplayStocks);
            if (unSubStocks == null || unSubStocks.Count == 0)
                return;
            foreach (var stock in unSubStocks)
            {
                UnSubScribeStock(stock);
            }
        }

        /// <summary>
        /// Maps the Name of each visible column to its Header; hidden columns are skipped, and two
        /// visible columns with the same Name make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            var dc = new Dictionary<string, string>();
            foreach (var c in columns)
            {
                if (c.Vis)
                {
                    dc.Add(c.Name, c.Header);
                }
            }
            return dc;
        }
        /// <summary>
        /// 取消排序
        /// </summary>
        public void CancelSort()
        {
            // Clearing PropertyInfo also stops pushes from moving rows, since the callback then
            // sees no change; the rows are then rebuilt on the UI thread in the base order of
            // StockSourceBefSort.
            SortFieldName = string.Empty;
            CurSortDirection = null;
            PropertyInfo = null;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateSourceData();
            }));
        }

        /// <summary>
        /// Moves each item of tarstocklist whose code appears in stocklist to the end, in
        /// stocklist's order, while the other items keep their relative order at the front.
        /// Example: [A, B, C] with stocklist [C, A] gives [B, C, A]. A code not found leaves the
        /// list unchanged because Contains(null) is false.
        /// </summary>
        public void ResetStockSourceBefSort(ObservableCollection<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var item in stocklist)
            {
                var tmp = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(tmp))
                {
                    tarstocklist.Remove(tmp);
                    tarstocklist.Add(tmp);
                }
            }
        }
        /// <summary>
        /// Same reordering for a List target.
        /// </summary>
        public void ResetStockSourceBefSort(List<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var item in stocklist)
            {
                var tmp = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(tmp))
                {
                    tarstocklist.Remove(tmp);
                    tarstocklist.Add(tmp);
                }
            }
        }

        /// <summary>
        /// 删除自选股
        /// </summary>
        /// <param name="stock"></param>
        public void RemoveOptionalStock(Stock stock)
        {
            // Removes the stock by code from the visible window, the bound rows and the base list;
            // only the bound row is unsubscribed, and the remaining rows' Order is not renumbered
            // here.
            var displayStock = DisplayStocks.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (displayStock != null)
            {
                DisplayStocks.Remove(displayStock);
            }
            var rowStock = StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (rowStock != null)
            {
                StockDataSource.Remove(rowStock);
                UnSubScribeStock(rowStock);
            }
            var sourceStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (sourceStock != null)
            {
                StockSourceBefSort.Remove(sourceStock);
            }
        }

        /// <summary>
        /// Renumbers Order from 1 in the current grid order; rows themselves are not reordered.
        /// </summary>
        public void SortDataGridSource()
        {
            if (StockDataSource == null)
                return;
            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 把 source 的字段回填到 target。
        /// </summary>
        private void ApplyStockFromSource(CCERStock target, CCERStock source)
        {
            // Identity fields first, then the CCER fields; row fields outside these two groups
            // keep their previous values.
            target.ProdName = source.ProdName;
            target.ProdCode = source.ProdCode;
            target.HqTypeCode = source.HqTypeCode;
            CopyCcerFields(target, source);
        }

        /// <summary>
        /// Copies the fields that CreateSourceData and SetDataGridSort restore after a row takes on
        /// another product.
        /// </summary>
        private void CopyCcerFields(CCERStock target, CCERStock source)
        {
            target.Issue_Date = source.Issue_Date;
            target.ProjectType = source.ProjectType;
            target.AreaCode = source.AreaCode;
            target.AreaName = source.AreaName;
            target.ProjectTypeName = source.ProjectTypeName;
            target.StartDate = source.StartDate;
            target.EndDate = source.EndDate;
            target.IssuedYear = source.IssuedYear;
            target.DownPrice4List = source.DownPrice4List;
            target.UpPrice4List = source.UpPrice4List;
            target.ZixunContent = source.ZixunContent;
        }

        /// <summary>
        /// 使行情实时更新值和新的顺序一致
        /// </summary>
        /// <param name="tarStock"></param>
        private void SortDataGridByPush(CCERStock tarStock)
        {
            // Moves one pushed row to where the current sort puts it among the subscribed rows,
            // without calling the service; with no active sort it returns without change.
            if (string.IsNullOrEmpty(SortFieldName))
                return;
            if (CurSortDirection == null || PropertyInfo == null)
                return;
            List<CCERStock> stocklist = null;
            // 在 UI 线程上收集已订阅的行情
            Application.Current.Dispatcher.Invoke(() =>
            {
                stocklist = StockDataSource.Where(q => q.IsSubScribe).ToList();
            });
            if (stocklist == null || stocklist.Count == 0)
                return;

            // oldIndex is taken off the UI thread and reused in the final dispatch, which checks
            // isSortingNow and isScrollChanged again because a sort can start in between.
            var oldIndex = StockDataSource.IndexOf(tarStock);
            if (oldIndex == -1)
                return;

            var hasData = new List<CCERStock>();
            var noData = new List<CCERStock>();
            foreach (var stock in stocklist)
            {
                if (HasSortFieldData(stock))
                    hasData.Add(stock);
                else
                    noData.Add(stock);
            }

            // Rows are ordered by the raw property value with the default comparer; OrderBy is
            // stable, so ties keep grid order, and rows without data follow in grid order.
            List<CCERStock> sortedHasData;
            if (CurSortDirection == ListSortDirection.Ascending)
                sortedHasData = hasData.OrderBy(a => PropertyInfo.GetValue(a, null)).ToList();
            else if (CurSortDirection == ListSortDirection.Descending)
                sortedHasData = hasData.OrderByDescending(a => PropertyInfo.GetValue(a, null)).ToList();
            else
                return;

            var orderedList = new List<CCERStock>(sortedHasData.Count + noData.Count);
            orderedList.AddRange(sortedHasData);
            orderedList.AddRange(noData);

            // newIndex is the target's rank among the subscribed rows under the current sort.
            var newIndex = orderedList.IndexOf(tarStock);
            if (newIndex == -1)
                return;
            // stocklist is in grid order, so the row at that rank gives the grid position to move
            // to. Example: subscribed rows at grid 10 to 14, target at 12 ranking last in
            // ascending order gives newIndex 4, the row at grid 14, so Move(12, 14).
            var curIndex = StockDataSource.IndexOf(stocklist.ElementAt(newIndex));
            if (curIndex == -1)
                return;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // After the move every Order is renumbered from 1 so the shown numbers follow the
                // new positions.
                if (!isSortingNow && !isScrollChanged && oldIndex != curIndex)
                {
                    StockDataSource.Move(oldIndex, curIndex);
                    for (int i = 0; i < StockDataSource.Count; i++)
                    {
                        StockDataSource[i].Order = i + 1;
                    }
                }
            }));
        }
    }
}
