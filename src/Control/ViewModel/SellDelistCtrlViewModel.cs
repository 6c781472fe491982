/*
 * Keeps a displayed grid of CCERStock rows in step with live quotes. StockSourceBefSort holds the
 * full list, and StockDataSource shows only the stocks whose latest quote has sellsize above zero.
 * CreateSourceData fetches quotes for the whole source list in one batch, rewrites the displayed
 * rows in place, trims or extends them, restores the selection and then subscribes every source
 * stock to pushes. SubScribeStockCallBack handles each push by adding, updating or removing a
 * displayed row and updating the source item. While isSortingNow is set, it drops pushes so they
 * don't interfere with a rebuild. The callback routes each add or remove on StockDataSource
 * through the WPF dispatcher, and Order is renumbered after each one.
 */
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;
using HSUCF.WPF.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace H5SDK.QuotaModule.Control.ViewModel
{
    public class SellDelistCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Read only by SortDataGridByPush, where a true value stops a push from moving a row.
        /// </summary>
        public bool isScrollChanged { get; set; }
        /// <summary>
        /// True while CreateSourceData rebuilds the rows; SubScribeStockCallBack drops pushes and
        /// SortDataGridByPush skips moves while it is set.
        /// </summary>
        public bool isSortingNow { get; set; }
        //公共排序
        public PropertyInfo PropertyInfo { get; set; }
        public string PopupText
        {
            get
            {
                return GetValue<string>(() => PopupText);
            }
            set
            {
                SetValue(() => PopupText, value);
            }
        }
        public List<ConfigCol> AllColumns { get; set; }
        /// <summary>
        /// Holds a row of StockDataSource; CreateSourceData resets it to the row with the
        /// previously selected code, or to the first row.
        /// </summary>
        public Stock DataGridSelectItem
        {
            get
            {
                return GetValue<Stock>(() => DataGridSelectItem);
            }
            set
            {
                SetValue(() => DataGridSelectItem, value);
            }
        }
        /// <summary>
        /// SortDataGridByPush acts only when this and SortFieldName are both set; CancelSort clears
        /// both.
        /// </summary>
        public ListSortDirection? CurSortDirection { get; set; }
        public string SortFieldName { get; set; }

        /// <summary>
        /// Full list of source stocks, including those not shown. Every quote request and
        /// subscription in CreateSourceData covers all of them, and pushes for codes missing here
        /// are ignored. It must be set before CreateSourceData runs or a push arrives.
        /// </summary>
        public List<CCERStock> StockSourceBefSort
        {
            get
            {
                return GetValue<List<CCERStock>>(() => StockSourceBefSort);
            }
            set
            {
                SetValue(() => StockSourceBefSort, value);
            }
        }

        /// <summary>
        /// Rows actually shown: only stocks whose latest quote had sellsize above zero, each with
        /// Order numbered from 1.
        /// </summary>
        public ObservableCollection<CCERStock> StockDataSource
        {
            get
            {
                return GetValue(() => StockDataSource);
            }
            set
            {
                SetValue(() => StockDataSource, value);
            }
        }

        /// <summary>
        /// Starts with an empty collection so the callback and CreateSourceData can search it
        /// before any data is loaded.
        /// </summary>
        public SellDelistCtrlViewModel()
        {
            StockDataSource = new ObservableCollection<CCERStock>();
        }

        /// <summary>
        /// The market key is the text of HqTypeCode before the first dot, so "A.B" maps to "A", and
        /// a code without a dot is used whole; a key missing from MicMarketNoDic throws here on the
        /// caller's thread, since nothing catches it.
        /// </summary>
        public void UnSubScribeStock(Stock stock)
        {
            string market = stock.HqTypeCode.Split('.').First();
            H5ServiceCaller.CancelSpotSubOne(H5CommonData.MicMarketNoDic[market], stock.ProdCode, SubScribeStockCallBack);
            stock.IsSubScribe = false;
        }

        /// <summary>
        /// Returns at once; the subscription and snapshot fetch run on a thread pool thread, so
        /// IsSubScribe and the copied values appear later.
        /// </summary>
        public void SubScribeStock(Stock stock)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    var stockCode = stock.ProdCode;
                    var market = stock.HqTypeCode.Split('.').First();
                    int nMarket = H5CommonData.MicMarketNoDic[market];
                    // The subscription is made before the snapshot is fetched, so there is no gap
                    // where a price change is missed. A null snapshot leaves the stock subscribed but
                    // without values. An unknown market or a failed fetch is logged.
                    H5ServiceCaller.AddSpotSubOne(nMarket, stockCode, SubScribeStockCallBack);
                    stock.IsSubScribe = true;
                    var snapshot = H5ServiceCaller.GetSpotQuoteOne(stockCode, nMarket);
                    if (snapshot == null)
                    {
                        return;
                    }
                    else
                    {
                        SnapShotCaches.Instance.copy(stock, snapshot);
                    }
                }
                catch (Exception ex)
                {
                    UcfContext.LogError(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Handles one push, checking in order: null data, a rebuild in progress, a code without a
        /// cached snapshot, a code not in StockSourceBefSort; any of these ends it silently, and
        /// then sellsize decides whether the stock shows.
        /// </summary>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {
                if (spotdata == null || spotdata.HqTypeCode == null)
                {
                    return;
                }
                if (isSortingNow)
                {
                    //排序时可能会出现推送到来
                    return;
                }
                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode))
                {
                    return;
                }

                // A null StockSourceBefSort throws here and is logged by the catch below.
                var stockSource = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                if (stockSource == null)
                {
                    return;
                }
                if (spotdata.sellsize > 0)
                {
                    var stock = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                    // No row yet: a new one is built from the source item and filled from this
                    // push before it is queued for the UI thread.
                    if (stock == null)
                    {
                        //二道防线
                        CCERStock stockQuote = new CCERStock() {
                            ProdName = stockSource.ProdName,
                            ProdCode = stockSource.ProdCode,
                            HqTypeCode = stockSource.HqTypeCode,
                            ProjectType = stockSource.ProjectType,
                            AreaCode = stockSource.AreaCode,
                            AreaName =stockSource.AreaName,
                            ProjectTypeName = stockSource.ProjectTypeName,
                            StartDate = stockSource.StartDate,
                            EndDate = stockSource.EndDate,
                            IssuedYear = stockSource.IssuedYear,
                            DownPrice4List = stockSource.DownPrice4List,
                            UpPrice4List = stockSource.UpPrice4List,
                            ZixunContent = stockSource.ZixunContent
                        };

                        if (stockQuote.ProdCode == spotdata.ProdCode)
                        {
                            SnapShotCaches.Instance.copy(stockQuote, spotdata);
                        }

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Checked again on the UI thread because two pushes for the same code
                            // can both queue an add before either runs; without this the stock
                            // would appear twice.
                            var item = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                            if (item == null)
                            {
                                StockDataSource.Add(stockQuote);
                                // Renumbers Order so the appended row gets the last number.
                                SortDataGridSource();
                            }
                        }));
                    }
                    else
                    {
                        if (stock.ProdCode == spotdata.ProdCode)
                        {
                            SnapShotCaches.Instance.copy(stock, spotdata);
                        }
                    }
                }
                else
                {
                    // A push with sellsize zero or less hides the stock; the removal is queued,
                    // and if the row is already gone by then, Remove just returns false.
                    var stock = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                    if (stock != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { StockDataSource.Remove(stock); SortDataGridSource(); }));
                    }
                }
                // Reached after either branch, so the full list holds the latest pushed values
                // even for hidden stocks.
                if (stockSource.ProdCode == spotdata.ProdCode)
                {
                    SnapShotCaches.Instance.copy(stockSource, spotdata);
                }
            }
            catch (Exception ex)
            {
                UcfContext.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Example: with 5 rows shown and 8 quotes returned, 3 of them with sellsize above zero,
        /// rows 0 to 2 are overwritten with Order 1 to 3 and rows 3 and 4 are removed; with 7
        /// positive quotes, all 5 rows are overwritten and 2 are appended with Order 6 and 7.
        /// </summary>
        public void CreateSourceData()
        {
            // Set first so pushes arriving during the rebuild are dropped instead of editing rows
            // being rewritten; each normal exit below clears it before subscribing.
            isSortingNow = true;
            if (StockDataSource == null)
            {
                StockDataSource = new ObservableCollection<CCERStock>();
            }
            // The selected item is one of the rows rewritten below, so its code is kept first.
            string selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
            //刷新Quote里palate数据
            List<SpotSecu> stockList = new List<SpotSecu>();
            // One request entry per source stock; a market key missing from MicMarketNoDic throws
            // out of the method before isSortingNow is cleared.
            for (int i = 0; i < StockSourceBefSort.Count; i++)
            {
                string market = StockSourceBefSort[i].HqTypeCode.Split('.').First();
                int nMarket = H5CommonData.MicMarketNoDic[market];
                stockList.Add(new SpotSecu(StockSourceBefSort[i].ProdCode, nMarket));
            }
            // One batch request for all source stocks; the loop below walks the result in its
            // returned order, so that order becomes the display order.
            List<SpotData> quoteDataList = H5ServiceCaller.GetSpotQuoteList(stockList);

            int quoteCount = quoteDataList.Count;
            // Taken before any row is added, so it marks how many existing rows can be reused.
            int stockDataSourceCount = StockDataSource.Count;
            int displayIndex = 0;
            for (int i = 0; i < quoteCount; i++)
            {
                // Only quotes with sellsize above zero take a display slot, and displayIndex
                // advances once for each of them.
                if (quoteDataList[i].sellsize > 0)
                {
                    //model数据源
                    var stockSource = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == quoteDataList[i].ProdCode);
                    if (stockSource != null)
                    {
                        //snapShotCaches 全市场行情
                        SnapShotCaches.Instance.copy(stockSource, quoteDataList[i]);

                        // Existing row objects are overwritten field by field rather than
                        // replaced, so the grid keeps the same objects and only their contents
                        // change.
                        if (displayIndex < stockDataSourceCount)
                        {

                            StockDataSource[displayIndex].Order = displayIndex + 1;
                            StockDataSource[displayIndex].ProdName = stockSource.ProdName;
                            StockDataSource[displayIndex].ProdCode = stockSource.ProdCode;
                            StockDataSource[displayIndex].HqTypeCode = stockSource.HqTypeCode;
                            StockDataSource[displayIndex].Issue_Date = stockSource.Issue_Date;
                            //自补充
                            StockDataSource[displayIndex].AreaCode = stockSource.AreaCode;
                            StockDataSource[displayIndex].ProjectType = stockSource.ProjectType;
                            StockDataSource[displayIndex].AreaName = stockSource.AreaName;
                            StockDataSource[displayIndex].ProjectTypeName = stockSource.ProjectTypeName;
                            StockDataSource[displayIndex].StartDate = stockSource.StartDate;
                            StockDataSource[displayIndex].EndDate = stockSource.EndDate;
                            StockDataSource[displayIndex].IssuedYear = stockSource.IssuedYear;
                            StockDataSource[displayIndex].DownPrice4List = stockSource.DownPrice4List;
                            StockDataSource[displayIndex].UpPrice4List = stockSource.UpPrice4List;
                            StockDataSource[displayIndex].ZixunContent = stockSource.ZixunContent;
                            SnapShotCaches.Instance.copy(StockDataSource[displayIndex], quoteDataList[i]);

                        }
                        else
                        {
                            // Past the existing rows, so a new row is appended.
                            CCERStock newStock = new CCERStock()
                            {
                                Order = displayIndex + 1,
                                ProdName = stockSource.ProdName,
                                ProdCode = stockSource.ProdCode,
                                HqTypeCode = stockSource.HqTypeCode,
                                ProjectType = stockSource.ProjectType,
                                AreaCode = stockSource.AreaCode,
                                AreaName = stockSource.AreaName,
                                ProjectTypeName = stockSource.ProjectTypeName,
                                StartDate = stockSource.StartDate,
                                EndDate = stockSource.EndDate,
                                IssuedYear = stockSource.IssuedYear,
                                DownPrice4List = stockSource.DownPrice4List,
                                UpPrice4List = stockSource.UpPrice4List,
                                ZixunContent = stockSource.ZixunContent
                            };
                            SnapShotCaches.Instance.copy(newStock, quoteDataList[i]);
                            StockDataSource.Add(newStock);
                        }
                    }
                    displayIndex++;
                }
            }
            #region 如果行情返回的数目不够，则和stockDataSource数量匹配一致 添加后续
            // Rows from displayIndex on are left over from the last build. The copy keeps their
            // original positions fixed, because each Remove shifts later items of StockDataSource
            // down, and indexing it directly would skip rows or run past the end.
            if (displayIndex < stockDataSourceCount)
            {
                //转成observable集合后再移除，直接移除将出问题..
                ObservableCollection<CCERStock> temp = new ObservableCollection<CCERStock>(StockDataSource);
                for (int i = displayIndex; i < stockDataSourceCount; i++)
                {
                    StockDataSource.Remove(temp[i]);
                }
            }
            #endregion

            #region 刷新当前选项
            // With no rows shown, the selection is left as it was.
            if (StockDataSource != null && StockDataSource.Count > 0)
            {
                UcfContext.LogInfo("CreateSourceData：3, StockDataSource.Count is " + StockDataSource.Count);
                // No previous selection: pick the first row and publish its source stock, then
                // finish early with the same flag reset and subscription as the end of the method.
                if (DataGridSelectItem == null)
                {
                    DataGridSelectItem = StockDataSource[0];
                    DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    isSortingNow = false;
                    H5ServiceCaller.AddSpotSubList(stockList, SubScribeStockCallBack);
                    return;
                }
                else
                {
                    // If the saved code is still in the source list but its quote had no sell
                    // size, no row matches, so DataGridSelectItem becomes null while QuoteStock
                    // still gets the source stock.
                    var sourceStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == selectCode);
                    if (sourceStock != null)
                    {
                        DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == sourceStock.ProdCode);
                        DB.Database.Database.QuoteStock = sourceStock;
                    }
                    else
                    {
                        // The saved code is no longer in the source list, so the first row is
                        // used.
                        DataGridSelectItem = StockDataSource[0];
                        DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    }
                }
            }
            #endregion
            isSortingNow = false;
            // Subscribes every source stock, shown or not, so the callback adds a hidden stock
            // once its sellsize turns positive.
            H5ServiceCaller.AddSpotSubList(stockList, SubScribeStockCallBack);
            
        }

        /// <summary>
        /// With no argument, unsubscribes the whole source list through a copy; a null source list
        /// or an empty list does nothing.
        /// </summary>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            if (unSubStocks == null && StockSourceBefSort != null)
            {
                unSubStocks = new List<Stock>(StockSourceBefSort);
            }
            if (unSubStocks == null || unSubStocks.Count == 0)
            {
                return;
            }
            foreach (var stock in unSubStocks)
            {
                UnSubScribeStock(stock);
            }
        }

        /// <summary>
        /// Maps Name to Header for visible columns in input order; a repeated visible Name makes
        /// Dictionary.Add throw, and a null list throws at the loop.
        /// </summary>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            Dictionary<string, string> visibleColumns = new Dictionary<string, string>();
            foreach (var item in columns)
            {
                if (item.Vis)
                {
                    visibleColumns.Add(item.Name, item.Header);
                }
            }
            return visibleColumns;
        }

        /// <summary>
        /// Clears the sort state at once, then queues a rebuild on the UI thread that puts the rows
        /// back in quote order.
        /// </summary>
        public void CancelSort()
        {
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
        /// stocklist's order. Example: tar A,B,C,D with stocklist C,A gives A,B,D,C and then
        /// B,D,C,A. A code with no match yields null, which Contains rejects, so it is skipped;
        /// with repeated codes only the first match moves per pass.
        /// </summary>
        public void ResetStockSourceBefSort(ObservableCollection<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var item in stocklist)
            {
                var temp = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(temp))
                {
                    tarstocklist.Remove(temp);
                    tarstocklist.Add(temp);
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
                var temp = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(temp))
                {
                    tarstocklist.Remove(temp);
                    tarstocklist.Add(temp);
                }
            }
        }

        /// <summary>
        /// Renumbers Order from 1 in the current collection order; it does not reorder the rows.
        /// </summary>
        public void SortDataGridSource()
        {
            //刷新显示信息：比如重新赋序号
            if (StockDataSource == null)
            {
                return;
            }
            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }

        }

        /// <summary>
        /// 根据数据推送对数据项排名进行调整
        /// </summary>
        /// <param name="tarStock">推送数据的对应项</param>
        private void SortDataGridByPush(CCERStock tarStock)
        {
            //当列排序发生
            if (!String.IsNullOrEmpty(SortFieldName) && CurSortDirection != null)
            {
                List<CCERStock> stocklist = null;
                // Invoke blocks until the copy is made on the UI thread, so stocklist is filled
                // before use; only subscribed rows take part.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    stocklist = new List<CCERStock>(StockDataSource.Where(q => q.IsSubScribe == true));
                }));

                int oldIndex = StockDataSource.IndexOf(tarStock);
                if (oldIndex == -1)
                {
                    //将被过滤掉的行过滤掉
                    return;
                }

                //排序
                List<CCERStock> expectsource = new List<CCERStock>();
                if (CurSortDirection == ListSortDirection.Ascending)
                {
                    // Sorts by the value of the reflected property; PropertyInfo must be set and
                    // its values comparable, or the ordering throws when ToList runs.
                    expectsource = stocklist.OrderBy(a => PropertyInfo.GetValue(a, null)).ToList();
                }
                else if (CurSortDirection == ListSortDirection.Descending)
                {
                    expectsource = stocklist.OrderByDescending(a => PropertyInfo.GetValue(a, null)).ToList();
                }
                int newIndex = expectsource.IndexOf(tarStock);
                if (newIndex == -1)
                {
                    //将被过滤掉的行过滤掉
                    return;
                }
                // The target slot is where the row now holding rank newIndex in the unsorted
                // subscribed list sits. Example: shown A,B,C, all subscribed, sort to B,C,A with
                // tarStock A; newIndex 2 picks C, so curIndex is 2, and Move(0,2) yields B,C,A.
                int curIndex = StockDataSource.IndexOf(stocklist.ElementAt(newIndex));
                if (curIndex == -1)
                {
                    return;
                }
                //改变列表展示位置 采用线程同步解决
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The move is skipped while a rebuild runs, while isScrollChanged is set, or
                    // when the row is already in place; Order is renumbered only after a move.
                    if (!isSortingNow && !isScrollChanged && oldIndex != curIndex)
                    {
                        StockDataSource.Move(oldIndex, curIndex);
                        //刷新显示信息：比如重新赋序号
                        for (int i = 0; i < StockDataSource.Count; i++)
                        {
                            StockDataSource[i].Order = i + 1;
                        }
                    }
                }));
            }
        }
    }
}
