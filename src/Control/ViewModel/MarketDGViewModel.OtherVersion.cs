/*
 * Keeps a market quote grid in step with a master stock list and live quote pushes.
 * StockSourceBefSort holds the unsorted stocks and StockDataSource holds the grid rows.
 * CreateSourceData and SetDataGridSort reuse those row objects and rewrite their identity fields
 * instead of replacing them. DisplayStocks lists the visible rows, which are the only ones
 * subscribed. Each push callback copies its snapshot into the matching row and may move that row
 * to its sorted place. The isSortingNow and isScrollChanged flags stop pushes from moving rows
 * while a rebuild, a server sort or scrolling is under way.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using COM.Model;
using COM.XmlOperate;
using H5SDK.Connection;
using HSUCF.WPF.Core;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;

#endregion

namespace H5SDK.QuotaModule.Control.ViewModel
{
    /// <summary>
    /// Several members here run on pool threads or in a Task, and grid changes are sent to the WPF
    /// dispatcher. The flags read by the push path are plain properties with no locking.
    /// </summary>
    public class MarketDGViewModel : ViewModelBase
    {
        #region 属性

        /// <summary>
        /// 是否容器滑动
        /// </summary>
        public bool isScrollChanged { get; set; }

        /// <summary>
        /// 是否正在排序
        /// </summary>
        public bool isSortingNow { get; set; }


        /// <summary>
        /// 属性Info
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// 数据表里显示的确定内容
        /// </summary>
        public string PopupText
        {
            get { return GetValue(() => PopupText); }
            set { SetValue(() => PopupText, value); }
        }

        /// <summary>
        /// 标题栏列
        /// </summary>
        public List<ConfigCol> AllColumns { get; set; }


        /// <summary>
        /// 排序之前的主数据源
        /// </summary>
        public List<Stock> StockSourceBefSort
        {
            // Holds the stocks in their unsorted order. CreateSourceData and SetDataGridSort both
            // read it as the source of row identities, and CreateSourceData needs it to be set.
            get { return GetValue(() => StockSourceBefSort); }
            set { SetValue(() => StockSourceBefSort, value); }
        }

        /// <summary>
        /// 当前DataGrid选择项
        /// </summary>
        public Stock DataGridSelectItem
        {
            get { return GetValue(() => DataGridSelectItem); }
            set { SetValue(() => DataGridSelectItem, value); }
        }

        /// <summary>
        /// 排序列名
        /// </summary>
        public string SortFieldName { get; set; }

        /// <summary>
        /// 排序方式
        /// </summary>
        public ListSortDirection? CurSortDirection { get; set; }

        /// <summary>
        /// DataGrid数据源
        /// </summary>
        public ObservableCollection<Stock> StockDataSource
        {
            // Only ProdName, ProdCode, HqTypeCode and Order are rewritten when rows are reused.
            // Any other values and IsSubScribe on a reused row stay from the stock it showed
            // before, until a new snapshot is copied in.
            get { return GetValue(() => StockDataSource); }
            set { SetValue(() => StockDataSource, value); }
        }

        /// <summary>
        /// 显示区域内的
        /// </summary>
        public List<Stock> DisplayStocks { get; set; }

        #endregion

        private object dataOpreate;

        #region 构造函数

        /// <summary>
        ///   构造函数
        /// </summary>
        public MarketDGViewModel()
        {
            DisplayStocks = new List<Stock>();
            dataOpreate = new object();
            StockDataSource = new ObservableCollection<Stock>();
        }

        #endregion


        #region 股票订阅

        /// <summary>
        ///   退订股票行情
        /// </summary>
        public void UnSubScribeStock(Stock stock)
        {
            // The market key is the text before the first '.' of HqTypeCode. SubScribeStock
            // derives it the same way, so both map to the same market number.
            string marketKey = stock.HqTypeCode.Split('.').First(); //市场的第一个key :61

            // Cancels with the same callback that SubScribeStock registered.
            H5ServiceCaller.CancelSpotSubOne(H5CommonData.MicMarketNoDic[marketKey], stock.ProdCode,
                SubScribeStockCallBack); 
            // Clearing the flag makes SubScribeStockCallBack drop any pushes for this row that
            // arrive later.
            stock.IsSubScribe = false;
        }

        /// <summary>
        ///   订阅股票行情
        /// </summary>
        public void SubScribeStock(Stock stock)
        {
            // The snapshot is fetched on a pool thread. The subscription is only added after a
            // snapshot arrives, so a null snapshot, an unknown market or a failed fetch leaves the
            // stock unsubscribed.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    string prodCode = stock.ProdCode;
                    string marketKey = stock.HqTypeCode.Split('.').First(); //市场的第一个key :61
                    var mktValue = H5CommonData.MicMarketNoDic[marketKey];
                    var spotData = H5ServiceCaller.GetSpotQuoteOne(prodCode, mktValue);

                    if (spotData == null)
                        return;

                    // Copying the snapshot first gives the row values before the first push
                    // arrives.
                    SnapShotCaches.Instance.copy(stock, spotData);
                    H5ServiceCaller.AddSpotSubOne(mktValue, prodCode, SubScribeStockCallBack);
                    // The flag is set only after AddSpotSubOne returns. The callback ignores rows
                    // that do not have it yet.
                    stock.IsSubScribe = true;
                }
                catch (Exception ex)
                {
                    UcfContext.LogError(ex.ToString());
                }
            });
        }


        /// <summary>
        ///   订阅股票行情回调函数
        /// </summary>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {
                Stock stock = null;

                // Pushes during a rebuild or server sort are dropped completely, not queued. The
                // row keeps its old values until its next push.
                if (spotdata == null || spotdata.HqTypeCode == null || isSortingNow)
                    return;

                // Only codes that already have an entry in the snapshot cache are applied.
                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode))
                    return;

                // Rows are matched by ProdCode instead of by reference, because CreateSourceData
                // and SetDataGridSort reuse row objects and rewrite their codes.
                stock =
                    StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);

                if (stock == null)
                    return;

                if (!stock.IsSubScribe)
                    return;

                bool isPushSortStock = false;
                //如果推送过来股票的ProdCode相同，不同时间点上产生的不同实体类，所以只能通过ProdCode判定 主要是因为串号的问题导致原本的实体类被替换了
                if (stock != null && stock.ProdCode == spotdata.ProdCode)
                {
                    // Reads the sort property before and after the copy to see if this push
                    // changed the sort key. With PropertyInfo null, both values stay 0 and no move
                    // happens. For example, a price sort going from 10.5 to 10.6 sets
                    // isPushSortStock. A value that Convert.ToDecimal cannot read throws and is
                    // logged by the catch below.
                    decimal compareoldvalue = 0;

                    if (PropertyInfo != null)
                    {
                        compareoldvalue = Convert.ToDecimal(PropertyInfo.GetValue(stock, null));
                    }

                    SnapShotCaches.Instance.copy(stock, spotdata);
                   

                    decimal compareNewValue = 0;
                    if (PropertyInfo != null)
                    {
                        compareNewValue = Convert.ToDecimal(PropertyInfo.GetValue(stock, null));
                    }
                    if (compareoldvalue != compareNewValue)
                        isPushSortStock = true;
                }


                //推送排序

                if (DisplayStocks.Contains(stock) && !isSortingNow && !isScrollChanged &&
                    isPushSortStock && EirtConfig.PushSort)
                {
                    PushSortStock(stock);
                }
            }
            catch (Exception ex)
            {
                UcfContext.LogError(ex.ToString());
            }
        }

        /// <summary>
        ///   推送排序
        /// </summary>
        private void PushSortStock(Stock stock)
        {
            // Pushed moves only happen while a server sort is active; CancelSort clears these
            // fields so pushes leave rows in place.
            if (string.IsNullOrEmpty(SortFieldName) ||
                CurSortDirection == null) return;

            List<Stock> curStockList = null;
            // Reads the subscribed rows on the UI thread because the collection is bound to the
            // grid. Only subscribed rows take part in the reordering.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                curStockList = StockDataSource.Where(q => q.IsSubScribe).ToList();
            }));

           
            int curStockIndex = StockDataSource.IndexOf(stock);
            if (curStockIndex == -1) return;

            List<Stock> allStockAfterOrder = new List<Stock>();

            // Sorts only the subscribed rows by the current sort property. Its values are compared
            // as objects, so they must be comparable with each other.
            if (CurSortDirection == ListSortDirection.Ascending)
            {
                allStockAfterOrder =
                    curStockList.OrderBy(p => PropertyInfo.GetValue(p, null)).ToList();
            }
            else if (CurSortDirection == ListSortDirection.Descending)
            {
                allStockAfterOrder =
                    curStockList.OrderByDescending(p => PropertyInfo.GetValue(p, null)).ToList();
            }


            // The row's rank k among the sorted subscribed rows maps to the grid index of the k-th
            // subscribed row in its current order. For example, subscribed rows A, B and C at grid
            // indices 5, 6 and 7 hold ascending values 1, 3 and 2 after B's push. B ranks 2,
            // curStockList[2] is C at index 7, and B moves from 6 to 7, which gives A, C, B.
            int stockOrderAfterPush = allStockAfterOrder.IndexOf(stock);
            if (stockOrderAfterPush == -1) return;

            int stockOldIndex = StockDataSource.IndexOf(curStockList.ElementAt(stockOrderAfterPush));
            if (stockOldIndex == -1) return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The flags are checked again on the UI thread because a sort or scroll may have
                // started since the first check.
                if (!isSortingNow && !isScrollChanged && curStockIndex != stockOldIndex)
                {
                    StockDataSource.Move(curStockIndex, stockOldIndex);
                    // Every row is renumbered after the move, not just the two positions involved.
                    for (int i = 0; i < StockDataSource.Count; i++)
                    {
                        StockDataSource[i].Order = i + 1;
                    }
                }
            }));

        }

        #endregion

        #region 数据、视图方法

        /// <summary>
        /// 根据主数据源生成显示数据源
        /// </summary>
        public void CreateSourceData()
        {
            // Set for the whole rebuild so push callbacks skip rows whose codes are being
            // rewritten.
            isSortingNow = true;
            if (StockDataSource == null)
            {
                StockDataSource = new ObservableCollection<Stock>();
            }

            // The selected item is one of the rows rewritten below, so its code is kept first.
            string selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
            int sourceNum = StockSourceBefSort.Count; //主数据源的股票数量
            int dataGridNum = StockDataSource.Count; //数据表里现在股票的数量
            // When the grid has more rows than the source, the extra rows are removed. The backup
            // copy is used because each removal shifts later indices. For example, with 5 rows and
            // 3 stocks, rows 0 to 2 are rewritten and backup[3] and backup[4] are removed.
            if (sourceNum <= dataGridNum)
            {
                ObservableCollection<Stock> stockSourceBackAll = new ObservableCollection<Stock>(StockDataSource);
                for (int i = 0; i < dataGridNum; i++)
                {
                    if (i < sourceNum)
                    {
                        StockDataSource[i].Order = i + 1;
                        StockDataSource[i].ProdName = StockSourceBefSort[i].ProdName;
                        StockDataSource[i].ProdCode = StockSourceBefSort[i].ProdCode;
                        StockDataSource[i].HqTypeCode = StockSourceBefSort[i].HqTypeCode;
                    }
                    else
                    {
                        StockDataSource.Remove(stockSourceBackAll[i]);
                    }
                }
            }
            else
            {
                // When the source is longer, existing rows are rewritten and new Stock rows are
                // appended for the rest.
                for (int i = 0; i < sourceNum; i++)
                {
                    if (i < dataGridNum)
                    {
                        StockDataSource[i].Order = i + 1;
                        StockDataSource[i].ProdName = StockSourceBefSort[i].ProdName;
                        StockDataSource[i].ProdCode = StockSourceBefSort[i].ProdCode;
                        StockDataSource[i].HqTypeCode = StockSourceBefSort[i].HqTypeCode;
                    }
                    else
                    {
                        StockDataSource.Add(new Stock()
                        {
                            Order = i + 1,
                            ProdName = StockSourceBefSort[i].ProdName,
                            ProdCode = StockSourceBefSort[i].ProdCode,
                            HqTypeCode = StockSourceBefSort[i].HqTypeCode,
                        });
                    }
                }
            }



            //根据不同的情形设置当前选中行 

            if (StockDataSource != null && StockDataSource.Count > 0)
            {
                // With no selection, the first row is chosen. QuoteStock gets the matching
                // master-list object, not the grid row. The flag is cleared here because this
                // branch returns early.
                if (DataGridSelectItem == null)
                {
                    DataGridSelectItem = StockDataSource[0];
                    DB.Database.Database.QuoteStock =
                        StockSourceBefSort.FirstOrDefault(
                            q => q.ProdCode == DataGridSelectItem.ProdCode);
                    isSortingNow = false;
                    return;
                }
                // The old selection is found again by its saved code. If that code is no longer in
                // the source, the selection falls back to the first row. An empty grid leaves the
                // selection unchanged.
                Stock targetSock =
                    StockSourceBefSort.FirstOrDefault(
                        q => q.ProdCode == selectCode);
                if (targetSock != null)
                {
                    DataGridSelectItem =
                        StockDataSource.FirstOrDefault(
                            q => q.ProdCode == targetSock.ProdCode);
                    DB.Database.Database.QuoteStock = targetSock;
                }
                else
                {
                    DataGridSelectItem = StockDataSource[0];
                    DB.Database.Database.QuoteStock =
                        StockSourceBefSort.FirstOrDefault(
                            q => q.ProdCode == DataGridSelectItem.ProdCode);
                }
            }
            isSortingNow = false;
        }

        /// <summary>
        /// 设置行情列表排序
        /// </summary>
        /// <param name="sortFieldName">字段</param>
        /// <param name="sortType">类型 1升序 2降序</param>
        public void SetDataGridSort(string sortFieldName, int sortType,int subCount,int firstIndex)
        {
            try
            {
                // All of the sort work runs in a Task, and grid updates are marshalled back
                // through BeginInvoke. isSortingNow stays true until that UI callback ends or the
                // task faults.
                Task settingTask = new Task(() =>
                {
                    isSortingNow = true;
                    //取消当前行情
                    UnSubScribeDisplayStocks();

                    //清除当前显示的股票关键词
                    this.DisplayStocks.Clear();

                    // The server sorts light StockBase copies, so the master list itself is never
                    // reordered.
                    var tarSource = new ObservableCollection<Stock>(this.StockSourceBefSort);
                    //dataGrid排序
                    //排序是根据used通道id来排序，所以要从之前的列表中生成一个对应好的通道id的集合
                    List<StockBase> sortItemsList = new List<StockBase>();

                    foreach (var stock in tarSource)
                    {
                        StockBase sortStock = new StockBase()
                        {
                            ProdCode = stock.ProdCode,
                            HqTypeCode = stock.HqTypeCode,
                            ProdName = stock.ProdName
                        };
                        sortItemsList.Add(sortStock);
                    }

                    if (tarSource.Count > 0)
                    {
                        // The market key for the whole request comes from the first stock only.
                        string marketKey = tarSource[0].HqTypeCode.Split('.').FirstOrDefault();

                        //获取接口排序后list
                        var afterSortList = H5ServiceCaller.SetDataGridSort(marketKey, sortItemsList, sortFieldName, sortType) ?? new List<StockBase>();
                        // Stocks the server did not return follow in source order, so no row keeps
                        // a stock it showed before the sort.
                        afterSortList.AddRange(sortItemsList.Where(s => !afterSortList.Any(q => q.ProdCode == s.ProdCode)).ToList());

                        // Rows are rewritten in server order, but only up to the current row
                        // count. Rows inside [firstIndex, firstIndex + subCount) become the new
                        // visible set. For example, firstIndex 20 with subCount 15 selects rows 20
                        // to 34.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string prodCode = this.DataGridSelectItem != null ? this.DataGridSelectItem.ProdCode : null;

                            //数据绑定
                            for (int i = 0; i < afterSortList.Count; i++)
                            {
                                if (this.StockDataSource.Count > i)
                                {
                                    this.StockDataSource[i].ProdName = afterSortList[i].ProdName;
                                    this.StockDataSource[i].ProdCode = afterSortList[i].ProdCode;
                                    this.StockDataSource[i].HqTypeCode = afterSortList[i].HqTypeCode;
                                    this.StockDataSource[i].Order = i + 1;

                                    if (firstIndex <= i && i < firstIndex + subCount)
                                    {
                                        this.DisplayStocks.Add(this.StockDataSource[i]);
                                    }
                                }
                            }

                            //订阅新的行情
                            this.SubScribeDisplayStocks();
                            //resetSelectedItem
                            this.DataGridSelectItem = this.StockDataSource.FirstOrDefault(q => q.ProdCode == prodCode);
                            isSortingNow = false;
                        }));
                    }
                    else
                    {
                        // With an empty source, only the flag is reset and the grid is not
                        // touched.
                        isSortingNow = false;
                    }
                });
                // A failed sort ends here, so pushes and the next re-sort go on.
                settingTask.ContinueWith(t =>
                {
                    UcfContext.LogError(t.Exception.ToString());
                    isSortingNow = false;
                }, TaskContinuationOptions.OnlyOnFaulted);

                // Exceptions thrown inside the task go to the continuation above. The surrounding
                // catch only sees failures while the task is created and started.
                settingTask.Start();
            }
            catch (System.Exception ex)
            {
                UcfContext.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// 订阅当前行情列表的股票行情
        /// </summary>
        public void SubScribeDisplayStocks()
        {
            if (DisplayStocks == null)
            {
                return;
            }


            // Each call queues its own pool-thread fetch, so IsSubScribe becomes true later and in
            // no set order.
            for (int i = 0, iCount = DisplayStocks.Count; i < iCount; i++)
            {
                Stock stock = DisplayStocks[i];
                SubScribeStock(stock);
            }

            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 退订当前行情列表的股票行情
        /// </summary>
        /// <param name="unSubStocks">退订的列表</param>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            if (unSubStocks == null)
            {
                // Works on a copy of DisplayStocks, so later changes to the visible list do not
                // affect this loop.
                unSubStocks = new List<Stock>(DisplayStocks); //复制地址不是引用地址
            }
            if (unSubStocks == null || unSubStocks.Count == 0)
            {
                return;
            }
            foreach (Stock stock in unSubStocks)
            {
                UnSubScribeStock(stock);
            }
        }


        /// <summary>
        /// 获得所有报价内容
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            Dictionary<string, string> requestCol = new Dictionary<string, string>();
            // Only visible columns are returned, mapping Name to Header. Two visible columns with
            // the same Name make Dictionary.Add throw.
            foreach (ConfigCol modle in columns)
            {
                if (modle.Vis)
                {
                    requestCol.Add(modle.Name, modle.Header);
                }
            }
            return requestCol;
        }

        /// <summary>
        /// 去除排序
        /// </summary>
        public void CancelSort()
        {
            // Clearing these makes PushSortStock return at once and makes the callback's before
            // and after values both 0, so pushes stop moving rows.
            SortFieldName = string.Empty;
            CurSortDirection = null;
            PropertyInfo = null;
            // The rebuild is queued on the UI thread and restores the master-list order. This
            // method returns before that rebuild runs.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateSourceData();
            }));
        }

        /// <summary>
        /// 对数据表最后的数据源重新排序
        /// </summary>
        public void SortDataGridSource()
        {
            // Only renumbers Order to match each row's current position. The rows themselves are
            // not moved.
            if (StockDataSource == null)
                return;

            //排序之后的显示数据最后生成序列 
            for (int i = 0; i < StockDataSource.Count; i++)
            {
                StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 把Stocklist重新排序 根据tarList来排序
        /// </summary>
        /// <param name="tarstocklist"></param>
        /// <param name="stocklist"></param>
        public void ResetStockSourceBefSort(ObservableCollection<Stock> tarstocklist,
            ObservableCollection<Stock> stocklist)
        {
            // Each match, taken in stocklist order, is moved to the end of tarstocklist. Unmatched
            // items stay at the front in their old order. For example, tar [A,B,C,D] with
            // stocklist [C,A] becomes [A,B,D,C] and then [B,D,C,A]. When no match exists,
            // cachestock is null and Contains is false unless the list holds a null.
            foreach (Stock stock in stocklist)
            {
                var cachestock = tarstocklist.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                if (tarstocklist.Contains(cachestock))
                {
                    tarstocklist.Remove(cachestock);
                    tarstocklist.Add(cachestock);
                }
            }
        }

        /// <summary>
        /// 把Stocklist重新排序 根据tarList来排序
        /// </summary>
        /// <param name="tarstocklist"></param>
        /// <param name="stocklist"></param>
        public void ResetStockSourceBefSort(List<Stock> tarstocklist,
            ObservableCollection<Stock> stocklist)
        {
            // Same reordering as the ObservableCollection overload, applied to a List.
            foreach (Stock stock in stocklist)
            {
                var cachestock = tarstocklist.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                if (tarstocklist.Contains(cachestock))
                {
                    tarstocklist.Remove(cachestock);
                    tarstocklist.Add(cachestock);
                }
            }
        }
        #endregion

        #region 删除选择自选股

        /// <summary>
        /// 从自选股中删除选定股票
        /// </summary>
        /// <param name="stock"></param>
        public void RemoveOptionalStock(Stock stock)
        {
            // Only the first match by code is removed from each of the three collections.
            var tmpstock = DisplayStocks.FirstOrDefault(q => q.ProdCode.Equals(stock.ProdCode));
            if (tmpstock != null)
                DisplayStocks.Remove(tmpstock);

            tmpstock = StockDataSource.FirstOrDefault(q => q.ProdCode.Equals(stock.ProdCode));
            if (tmpstock != null)
            {
                // The removed row is unsubscribed after removal, so pushes for that code no longer
                // find a row.
                this.StockDataSource.Remove(tmpstock);
                this.UnSubScribeStock(tmpstock);
            }

            // Removing it from the master list keeps a later CreateSourceData or SetDataGridSort
            // from bringing the stock back.
            tmpstock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode.Equals(stock.ProdCode));
            if (tmpstock != null)
                this.StockSourceBefSort.Remove(tmpstock);
        }
        #endregion

    }
}
