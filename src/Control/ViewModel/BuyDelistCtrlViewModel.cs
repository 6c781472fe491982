/*
 * Keeps a grid of listed projects that currently have a buy-side quote, drawing on the candidate
 * list in StockSourceBefSort and kept current by pushed snapshots. CreateSourceData fetches one
 * quote per candidate. It rewrites or appends displayed rows for those with a positive buysize,
 * trims leftover rows, restores the selection and then subscribes every candidate to pushes.
 * SubScribeStockCallBack then adds, refreshes or removes single rows as pushes arrive, sending
 * collection changes through the WPF dispatcher. The isSortingNow flag is raised for the length of
 * a rebuild so that pushes and push-driven moves stand aside meanwhile.
 */
using COM.Model;
using COM.XmlOperate;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;
using H5SDK.Connection;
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
    public class BuyDelistCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// While true, SortDataGridByPush makes no row move.
        /// </summary>
        public bool isScrollChanged { get; set; }
        /// <summary>
        /// Raised by CreateSourceData for the length of a rebuild; while true,
        /// SubScribeStockCallBack drops pushes and SortDataGridByPush makes no move.
        /// </summary>
        public bool isSortingNow { get; set; }
        /// <summary>
        /// Property read by reflection as the sort key in SortDataGridByPush; CancelSort clears it.
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }
        public string PopupText
        {
            get { return GetValue(() => PopupText); }
            set { SetValue(() => PopupText, value); }
        }
        public List<ConfigCol> AllColumns { get; set; }
        public Stock DataGridSelectItem
        {
            get
            {
                return GetValue(() => DataGridSelectItem);
            }
            set
            {
                SetValue(() => DataGridSelectItem, value);
            }
        }
        /// <summary>
        /// SortDataGridByPush acts only when both this direction and SortFieldName are set;
        /// CancelSort clears both.
        /// </summary>
        public ListSortDirection? CurSortDirection
        {
            get;
            set;
        }
        public string SortFieldName
        {
            get;
            set;
        }
        /// <summary>
        /// This is the lookup for pushed quotes and sets the row order whenever CreateSourceData
        /// rebuilds the list.
        /// </summary>
        public List<CCERStock> StockSourceBefSort
        {
            get
            {
                return GetValue(() => StockSourceBefSort);
            }
            set
            {
                SetValue(() => StockSourceBefSort, value);
            }
        }
        /// <summary>
        /// Rows bound to the grid: only products whose last quote had a positive buysize. Adds and
        /// removes made from the push callback are queued to the dispatcher.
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

        public BuyDelistCtrlViewModel()
        {
            StockDataSource = new ObservableCollection<CCERStock>();
        }
        /// <summary>
        /// Runs on the calling thread with no catch. If the market code is not in MicMarketNoDic,
        /// the lookup throws to the caller and IsSubScribe is left unchanged.
        /// </summary>
        public void UnSubScribeStock(Stock stock)
        {
            // For an HqTypeCode such as "ABC.X" the market code is "ABC"; a code with no dot is
            // used whole.
            var marketCode = stock.HqTypeCode.Split('.').First();
            var marketNo = H5CommonData.MicMarketNoDic[marketCode];
            H5ServiceCaller.CancelSpotSubOne(marketNo, stock.ProdCode, SubScribeStockCallBack);
            stock.IsSubScribe = false;
        }
        /// <summary>
        /// Works on a thread-pool thread. It registers SubScribeStockCallBack for the product's
        /// pushes, then pulls one snapshot so the stock carries quote fields without waiting for a
        /// push.
        /// </summary>
        public void SubScribeStock(Stock stock)
        {
            ThreadPool.QueueUserWorkItem((d) =>
            {
                try
                {
                    var prodCode = stock.ProdCode;
                    var marketCode = stock.HqTypeCode.Split('.').First();
                    var marketNo = H5CommonData.MicMarketNoDic[marketCode];
                    H5ServiceCaller.AddSpotSubOne(marketNo, prodCode, SubScribeStockCallBack);
                    stock.IsSubScribe = true;
                    // A null snapshot leaves the stock's quote fields as they were, while the
                    // subscription and IsSubScribe stay in place.
                    var spotdata = H5ServiceCaller.GetSpotQuoteOne(prodCode, marketNo);
                    if (spotdata == null)
                    {
                        return;
                    }
                    SnapShotCaches.Instance.copy(stock, spotdata);
                }
                catch (Exception ex)
                {
                    // An unknown market or a failed fetch is logged.
                    UcfContext.LogError(ex.ToString());
                }
            });

        }
        /// <summary>
        /// Called for each pushed snapshot. A positive buysize adds the product to the grid if
        /// absent, or refreshes its row; otherwise its row, if present, is removed. The matching
        /// StockSourceBefSort entry is refreshed in every case that gets past the early returns.
        /// </summary>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {
                // Pushes are ignored while CreateSourceData rebuilds the list, because it rewrites
                // rows in place at the same time.
                if (spotdata == null || spotdata.HqTypeCode == null || isSortingNow) return;
                // Only codes already held in the snapshot cache, and products present in
                // StockSourceBefSort, are handled.
                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode)) return;
                var stock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                if (stock == null) return;
                CCERStock stockSource = null;
                if (spotdata.buysize > 0)
                {
                    stockSource = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);//不在列表中则进行添加
                    if (stockSource == null)
                    {
                        // The new row takes its descriptive fields from the source entry and its
                        // quote fields from the push before being queued for the UI thread.
                        var stockQuote = new CCERStock()
                        {
                            ProdName = stock.ProdName,
                            ProdCode = stock.ProdCode,
                            HqTypeCode = stock.HqTypeCode,
                            ProjectType = stock.ProjectType,
                            AreaCode = stock.AreaCode,
                            AreaName = stock.AreaName,
                            ProjectTypeName = stock.ProjectTypeName,
                            StartDate = stock.StartDate,
                            EndDate = stock.EndDate,
                            IssuedYear = stock.IssuedYear,
                            DownPrice4List = stock.DownPrice4List,
                            UpPrice4List = stock.UpPrice4List,
                            ZixunContent = stock.ZixunContent
                        };
                        if (stockQuote.ProdCode == spotdata.ProdCode)
                        {
                            SnapShotCaches.Instance.copy(stockQuote, spotdata);
                        }
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Checked again on the UI thread, because another push for the same
                            // product may have queued its own add after the first check; without
                            // this the product could appear twice.
                            if (StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode) == null)
                            {
                                StockDataSource.Add(stockQuote);
                                // Renumbers Order so the appended row gets the next number.
                                SortDataGridSource();
                            }
                        }));
                    }
                    else if (stockSource.ProdCode == spotdata.ProdCode)
                    {
                        // An existing row is updated in place and keeps its position.
                        SnapShotCaches.Instance.copy(stockSource, spotdata);
                    }
                }
                else
                {
                    // A zero or negative buysize means no buy quote, so the row is taken out.
                    stockSource = StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);//买方无报价移除该股票
                    if (stockSource != null)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Removes the captured row object; if it is already gone, the call
                            // changes nothing.
                            StockDataSource.Remove(stockSource);
                            SortDataGridSource();
                        }));
                    }
                }
                if (stock.ProdCode == spotdata.ProdCode)
                {
                    SnapShotCaches.Instance.copy(stock, spotdata);
                }
            }
            catch (Exception ex)
            {
                UcfContext.LogError(ex.ToString());
            }
        }
        /// <summary>
        /// Rebuilds the grid rows from one batch quote request without replacing the bound
        /// collection. Rows are reused by position and overwritten, extra quoted products are
        /// appended, and rows past the last one filled are removed. Example: with 5 rows shown and
        /// 3 products quoted with positive buysize, rows 0 to 2 are overwritten with Order 1 to 3
        /// and the last two are removed. With 7 such products, 5 rows are overwritten and 2 are
        /// appended with Order 6 and 7.
        /// </summary>
        public void CreateSourceData()
        {
            isSortingNow = true;
            if (StockDataSource == null)
            {
                StockDataSource = new ObservableCollection<CCERStock>();
            }
            // The selected item is one of the rows rewritten below, so its code is kept first.
            var selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
            // One request entry per candidate, in StockSourceBefSort order; the same list is used
            // for the push subscription at the end.
            var SpotList = new List<SpotSecu>();
            for (int index = 0; index < StockSourceBefSort.Count; ++index)
            {
                var marketCode = StockSourceBefSort[index].HqTypeCode.Split('.').First();
                var marketNo = H5CommonData.MicMarketNoDic[marketCode];
                SpotList.Add(new SpotSecu(StockSourceBefSort[index].ProdCode, marketNo));
            }
            List<SpotData> quoteDataList = H5ServiceCaller.GetSpotQuoteList(SpotList);
            var spotCount = quoteDataList.Count();
            var stockCount = StockDataSource.Count();
            var newCount = 0;


            // Only quotes with a positive buysize take a row; newCount is the next row position to
            // fill.
            for (int i = 0; i < spotCount; i++)
            {
                if (quoteDataList[i].buysize > 0)
                {
                    var stock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == quoteDataList[i].ProdCode);
                    if (stock != null)
                    {
                        // The source entry is refreshed with the quote as well as the row.
                        SnapShotCaches.Instance.copy(stock, quoteDataList[i]);
                        // Reuses the row object already at this position instead of replacing it,
                        // so the grid keeps the objects it has bound.
                        if (newCount < stockCount)
                        {
                            StockDataSource[newCount].Order = (newCount + 1);
                            StockDataSource[newCount].ProdName = stock.ProdName;
                            StockDataSource[newCount].ProdCode = stock.ProdCode;
                            StockDataSource[newCount].HqTypeCode = stock.HqTypeCode;
                            StockDataSource[newCount].Issue_Date = stock.Issue_Date;
                            StockDataSource[newCount].AreaCode = stock.AreaCode;
                            StockDataSource[newCount].ProjectType = stock.ProjectType;
                            StockDataSource[newCount].AreaName = stock.AreaName;
                            StockDataSource[newCount].ProjectTypeName = stock.ProjectTypeName;
                            StockDataSource[newCount].StartDate = stock.StartDate;
                            StockDataSource[newCount].EndDate = stock.EndDate;
                            StockDataSource[newCount].IssuedYear = stock.IssuedYear;
                            StockDataSource[newCount].DownPrice4List = stock.DownPrice4List;
                            StockDataSource[newCount].UpPrice4List = stock.UpPrice4List;
                            StockDataSource[newCount].ZixunContent = stock.ZixunContent;
                            SnapShotCaches.Instance.copy(StockDataSource[newCount], quoteDataList[i]);
                        }
                        else
                        {
                            var tempStock = new CCERStock()
                            {
                                Order = newCount + 1,
                                ProdName = stock.ProdName,
                                ProdCode = stock.ProdCode,
                                HqTypeCode = stock.HqTypeCode,
                                ProjectType = stock.ProjectType,//项目类型代码
                                AreaCode = stock.AreaCode,//区域代码
                                AreaName = stock.AreaName,   //区域名称
                                ProjectTypeName = stock.ProjectTypeName,//项目类型名称
                                StartDate = stock.StartDate,    //开始申报日期
                                EndDate = stock.EndDate,   //截止申报日期
                                IssuedYear = stock.IssuedYear,// 发行年份
                                DownPrice4List = stock.DownPrice4List,
                                UpPrice4List = stock.UpPrice4List,
                                ZixunContent = stock.ZixunContent
                            };
                            SnapShotCaches.Instance.copy(tempStock, quoteDataList[i]);
                            StockDataSource.Add(tempStock);
                        }
                    }
                    ++newCount;
                }
            }
            // Fewer rows were filled than existed, so the trailing ones go. A copy is taken first
            // because removing from the live collection shifts the indices: with 5 rows and
            // newCount 3, temp[3] and temp[4] are removed by object.
            if (newCount < stockCount)
            {
                ObservableCollection<CCERStock> temp = new ObservableCollection<CCERStock>(StockDataSource);
                for (int i = newCount; i < stockCount; i++)
                {
                    StockDataSource.Remove(temp[i]);
                }
            }

            if (StockDataSource != null && StockDataSource.Count > 0)
            {
                UcfContext.LogInfo("CreateSourceData：3, StockDataSource.Count is " + StockDataSource.Count);
                // With nothing selected, the first row becomes the selection. The flag is cleared
                // and the subscription made before returning, exactly as at the end.
                if (DataGridSelectItem == null)
                {
                    DataGridSelectItem = StockDataSource[0];
                    // QuoteStock gets the StockSourceBefSort entry for the selected product, not
                    // the grid row.
                    DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    isSortingNow = false;
                    H5ServiceCaller.AddSpotSubList(SpotList, SubScribeStockCallBack);
                    return;
                }
                // The earlier selection is looked up by its saved code, since the row object it
                // pointed to may now hold another product. If that product is a candidate but has
                // no row now, the selection becomes null.
                var stock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == selectCode);
                if (stock != null)
                {
                    DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                    DB.Database.Database.QuoteStock = stock;
                }
                else
                {
                    DataGridSelectItem = StockDataSource[0];
                    DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                }
            }
            // Also reached when the grid is empty, in which case the selection is left as it was.
            isSortingNow = false;
            // Subscribes all candidates, including those with no row now, so that a later positive
            // buysize can add them back through the callback.
            H5ServiceCaller.AddSpotSubList(SpotList, SubScribeStockCallBack);
        }
        /// <summary>
        /// With no argument, unsubscribes every entry of StockSourceBefSort, iterating a copy of
        /// it; a null or empty list does nothing.
        /// </summary>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            if (unSubStocks == null)
            {
                if (StockSourceBefSort != null)
                {
                    unSubStocks = new List<Stock>(StockSourceBefSort);
                }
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
        /// Maps Name to Header for visible columns, in input order. Two visible columns with the
        /// same Name make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            var dic = new Dictionary<string, string>();
            foreach (ConfigCol col in columns)
            {
                if (col.Vis)
                {
                    dic.Add(col.Name, col.Header);
                }

            }
            return dic;
        }
        /// <summary>
        /// Clears every sort setting, then queues CreateSourceData on the UI thread, where it
        /// changes the bound collection.
        /// </summary>
        public void CancelSort()
        {
            SortFieldName = string.Empty;
            CurSortDirection = null;
            PropertyInfo = null;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateSourceData();
            }));
        }
        /// <summary>
        /// Moves each item of tarstocklist that matches a product in stocklist to the end, in
        /// stocklist order; unmatched items keep their order at the front. Example: target A,B,C,D
        /// with stocklist C,A becomes A,B,D,C and then B,D,C,A.
        /// </summary>
        public void ResetStockSourceBefSort(ObservableCollection<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var stock in stocklist)
            {
                var tarStock = tarstocklist.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                if (tarstocklist.Contains(tarStock))
                {
                    tarstocklist.Remove(tarStock);
                    tarstocklist.Add(tarStock);
                }
            }
        }
        /// <summary>
        /// Same reordering, applied to a List target.
        /// </summary>
        public void ResetStockSourceBefSort(List<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var stock in stocklist)
            {
                var tarStock = tarstocklist.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                if (tarstocklist.Contains(tarStock))
                {
                    tarstocklist.Remove(tarStock);
                    tarstocklist.Add(tarStock);
                }
            }
        }
        /// <summary>
        /// Only renumbers Order to 1..n following the present row positions; no row is moved.
        /// </summary>
        public void SortDataGridSource()
        {
            if (StockDataSource == null) return;
            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }
        }
        /// <summary>
        /// When a sort field and direction are set, moves a pushed row toward its sorted position.
        /// Subscribed rows are copied on the UI thread and ordered by the reflected property, and
        /// the target's rank in that order is found. The row at that rank in the copied, unsorted
        /// list then gives the destination index in StockDataSource.
        /// </summary>
        private void SortDataGridByPush(CCERStock tarStock)
        {
            if (!string.IsNullOrEmpty(SortFieldName) && CurSortDirection != null)
            {
                List<CCERStock> stocklist = null;
                // Invoke waits for the UI thread, so stocklist is filled before it is read below.
                Application.Current.Dispatcher.Invoke(new Action((() =>
                {
                    stocklist = StockDataSource.Where(q => q.IsSubScribe).ToList();
                })));
                int oldIndex = StockDataSource.IndexOf(tarStock);
                // A row no longer in the grid is left alone.
                if (oldIndex == -1) return;
                List<CCERStock> sortStocks = new List<CCERStock>();
                if (CurSortDirection == ListSortDirection.Ascending)
                {
                    sortStocks = stocklist
                        .OrderBy(a => PropertyInfo.GetValue(a, null)).ToList();
                }
                else if (CurSortDirection == ListSortDirection.Descending)
                {
                    sortStocks = stocklist
                         .OrderByDescending(a => PropertyInfo.GetValue(a, null))
                        .ToList();
                }
                int index = sortStocks.IndexOf(tarStock);
                // A row that is not subscribed is absent from the sorted list and is left alone.
                if (index == -1) return;
                int curIndex = StockDataSource.IndexOf(stocklist.ElementAt(index));
                if (curIndex == -1) return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Checked on the UI thread at the moment of the move, so nothing moves during
                    // a rebuild or while isScrollChanged is set.
                    if (!isSortingNow && !isScrollChanged)
                    {
                        if (oldIndex != curIndex)
                        {
                            // After the move, Order is renumbered over all rows so the numbers
                            // follow the new positions.
                            StockDataSource.Move(oldIndex, curIndex);
                            for (int i = 0; i < StockDataSource.Count; i++)
                            {
                                StockDataSource[i].Order = (i + 1);
                            }
                        }
                    }
                }));
            }
        }
    }
}
