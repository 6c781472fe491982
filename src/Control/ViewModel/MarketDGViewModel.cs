/*
 * Keeps a quote grid's rows in step with a source list of products and with live spot pushes.
 * StockSourceBefSort holds the products in source order, StockDataSource holds the row objects the
 * grid shows, and DisplayStocks holds the rows in the visible range, which are the ones subscribed
 * for pushes. CreateSourceData and SetDataGridSort overwrite existing row objects in place, then
 * restore the selection by product code. SubScribeStockCallBack copies each push into its row and,
 * when the sort key's value changed and push sorting is on, moves that one row through
 * SortDataGridByPush. The isSortingNow flag is raised during rebuilds and server sorts so that
 * pushes arriving meanwhile are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using COM.Model;
using COM.XmlOperate;
using H5SDK.Connection;
using DB.Database;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;
using HSUCF.WPF.Core;
using COM.Layout;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace H5SDK.QuotaModule.Control.ViewModel
{
    /// <summary>
    /// Lookups by ProdCode take the first match, so product codes are expected to be unique within
    /// each list.
    /// </summary>
    public class MarketDGViewModel : ViewModelBase
    {
        /// <summary>
        /// 当滚动条改变时为true，否则为false.
        /// </summary>
        public bool isScrollChanged { get; set; }
        /// <summary>
        /// 当排序开始时为true.
        /// </summary>
        public bool isSortingNow { get; set; }

        /// <summary>
        /// Property of the row type holding the current sort key; the push callback reads it before
        /// and after each update, and SortDataGridByPush orders rows by it. Null means no column
        /// sort, so no push reorders rows.
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// 状态栏显示信息
        /// </summary>
        public string PopupText
        {
            get { return GetValue(() => PopupText); }
            set { SetValue(() => PopupText, value); }
        }

        /// <summary>
        /// 所有列
        /// </summary>
        public List<ConfigCol> AllColumns { get; set; }

        /// <summary>
        /// 排序源，排序时首先要根据此表进行排序
        /// </summary>
        public List<CCERStock> StockSourceBefSort
        {
            get { return GetValue(() => StockSourceBefSort); }
            set { SetValue(() => StockSourceBefSort, value); }
        }

        public Stock DataGridSelectItem
        {
            get { return GetValue(() => DataGridSelectItem); }
            set { SetValue(() => DataGridSelectItem, value); }
        }

        /// <summary>
        /// 排序字段名
        /// </summary>
        public string SortFieldName { get; set; }

        /// <summary>
        /// 排序方向
        /// </summary>
        public ListSortDirection? CurSortDirection { get; set; }

        public ObservableCollection<CCERStock> StockDataSource
        {
            get { return GetValue(() => StockDataSource); }
            set { SetValue(() => StockDataSource, value); }
        }

        /// <summary>
        /// 显示的股票
        /// </summary>
        private List<CCERStock> displayStocks = new List<CCERStock>();

        /// <summary>
        /// 显示的股票
        /// </summary>
        public List<CCERStock> DisplayStocks
        {
            get { return this.displayStocks; }
            set { this.displayStocks = value; }
        }

        private object locker = new object();
        public MarketDGViewModel()
        {
            // Starts with an empty row collection so the push callback and sort can search it
            // before the first build.
            this.StockDataSource = new ObservableCollection<CCERStock>();         
        }

        /// <summary>
        /// 取消订阅指定股票
        /// </summary>
        /// <param name="stock"></param>
        public void UnSubScribeStock(Stock stock)
        {
            // The market key is the text before the first '.' of HqTypeCode and must be present in
            // MicMarketNoDic, whose indexer throws for an unknown key.
            string key = stock.HqTypeCode.Split('.').First();
            H5ServiceCaller.CancelSpotSubOne(H5CommonData.MicMarketNoDic[key], stock.ProdCode, SubScribeStockCallBack);
            // Cleared at once, so pushes still in flight for this product are ignored by the
            // IsSubScribe check in the callback.
            stock.IsSubScribe = false;
        }

        /// <summary>
        /// 订阅指定股票
        /// </summary>
        /// <param name="stock"></param>
        public void SubScribeStock(Stock stock)
        {
            // The blocking snapshot fetch runs on a pool thread, so this method returns before the
            // stock is subscribed.
            ThreadPool.QueueUserWorkItem(
                (_) =>
                {                  
                    try
                    {
                        string code = stock.ProdCode;
                        // The market key is the text before the first '.' in HqTypeCode. An unknown
                        // key or a failed fetch is logged, and the stock stays unsubscribed.
                        string marketKey = stock.HqTypeCode.Split('.').First();
                        int marketNo = H5CommonData.MicMarketNoDic[marketKey];
                        SpotData spotData = H5ServiceCaller.GetSpotQuoteOne(code, marketNo);
                        if (spotData == null)
                        {
                            return;
                        }
                        // The row is filled from the snapshot before the subscription is added, so
                        // it shows current values even before the first push.
                        SnapShotCaches.Instance.copy(stock, spotData);
                        H5ServiceCaller.AddSpotSubOne(marketNo, code, SubScribeStockCallBack);

                        // Set last, so the callback ignores pushes for this product until both the
                        // snapshot copy and the subscription are done.
                        stock.IsSubScribe = true;
                    }
                    catch (Exception e)
                    {
                        UcfContext.LogError(e.ToString());
                    }
                }
            );
        }

        /// <summary>
        /// Push handler shared by every subscription: it finds the row by product code, copies the
        /// spot data into it, and asks for a push re-sort when the sort key's value changed.
        /// </summary>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {
                CCERStock stock = null;
                // Pushes are dropped while a rebuild or server sort rewrites rows, since a row may
                // then be changing to another product.
                if (spotdata == null || spotdata.HqTypeCode == null || this.isSortingNow )
                {
                    return;
                }
                // Only quote types that have an entry in the snapshot cache are applied.
                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode))
                {
                    return;
                }

                stock = this.StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);
                if (stock == null)
                {
                    return;
                }

                // Rows that were unsubscribed, or are not yet subscribed, do not take pushes.
                if (!stock.IsSubScribe)
                {
                    return;
                }

                bool isValueChanged = false;
                if (stock != null && stock.ProdCode == spotdata.ProdCode)
                {
                    // Both values start at decimal.MinValue, so with no sort property they stay
                    // equal and no re-sort is asked for; a sort property whose value
                    // Convert.ToDecimal cannot convert throws and is logged below.
                    decimal curValue = decimal.MinValue;
                    decimal newValue = decimal.MinValue;


                    if (this.PropertyInfo != null)
                    {
                        curValue = Convert.ToDecimal(PropertyInfo.GetValue(stock, null));
                    }

                    SnapShotCaches.Instance.copy(stock, spotdata);
                    if (this.PropertyInfo != null)
                    {
                        newValue = Convert.ToDecimal(PropertyInfo.GetValue(stock, null));
                    }

                    // Example: with a sort on price, a push moving the row's price from 10.5 to
                    // 10.8 marks the value changed; a push leaving it at 10.5 does not.
                    if (curValue != newValue)
                    {
                        isValueChanged = true;
                    }

                }
                // Re-sorts only a visible row whose key changed, outside a sort or scroll, and
                // only with PushSort enabled in config.
                if ((this.DisplayStocks.Contains(stock) && !this.isSortingNow && !this.isScrollChanged && isValueChanged) && CBGEXConfig.PushSort)
                {
                    this.SortDataGridByPush(stock);
                }
            }
            catch (Exception e)
            {
                UcfContext.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the rows in source order: row i is overwritten with source item i and numbered
        /// i + 1, surplus rows are removed and missing ones are created, then the selection is
        /// restored by code and Database.QuoteStock is set to its source entry.
        /// </summary>
        public void CreateSourceData()
        {
            // Raised for the whole rebuild so pushes are ignored while rows change products.
            this.isSortingNow = true;
            if (this.StockDataSource == null)
            {
                this.StockDataSource = new ObservableCollection<CCERStock>();
            }

            // The selected item is one of the rows rewritten below, so its code is kept first.
            string selectCode = this.DataGridSelectItem != null ? this.DataGridSelectItem.ProdCode : null;
            int sourceCount = this.StockSourceBefSort.Count;
            int rowCount = this.StockDataSource.Count;

            // Example: 5 rows and 3 source items overwrite rows 0 to 2 and remove the rows that
            // were at 3 and 4.
            if (sourceCount <= rowCount)
            {
                // Snapshot of the rows, because each Remove shifts the live collection; removing
                // the object taken from the snapshot still hits the row that was at index i.
                var tempSource = new ObservableCollection<CCERStock>(this.StockDataSource);
                for (int i = 0; i < rowCount; i++)
                {
                    if (i < sourceCount)
                    {
                        this.StockDataSource[i].Order = i + 1;
                        this.ApplyStockFromSource(this.StockDataSource[i], this.StockSourceBefSort[i]);
                    }
                    else
                    {
                        this.StockDataSource.Remove(tempSource[i]);
                    }
                }
            }
            else
            {
                // Example: 2 rows and 4 source items overwrite rows 0 and 1 and append new rows
                // numbered 3 and 4.
                for (int i = 0; i < sourceCount; i++)
                {
                    if (i < rowCount)
                    {
                        this.StockDataSource[i].Order = i + 1;
                        this.ApplyStockFromSource(this.StockDataSource[i], this.StockSourceBefSort[i]);
                    }
                    else
                    {
                        var stockTemp = new CCERStock { Order = i + 1 };
                        ApplyStockFromSource(stockTemp, this.StockSourceBefSort[i]);

                        //项目类型、地市，从查询结果补充字段
                        var stockInfo = GlobalData.T2StockInfoList.Where(q => q.ProdCode == stockTemp.ProdCode).FirstOrDefault();
                        // When a matching GlobalData.T2StockInfoList entry exists, its values
                        // replace those just copied from the source item; otherwise the source
                        // values stay.
                        if (stockInfo != null)
                        {
                            stockTemp.AreaCode = stockInfo.AreaCode;
                            stockTemp.ProjectType = stockInfo.ProjectType;
                            stockTemp.AreaName = stockInfo.AreaName;
                            stockTemp.ProjectTypeName = stockInfo.ProjectTypeName;
                            stockTemp.StartDate = stockInfo.StartDate;
                            stockTemp.EndDate = stockInfo.EndDate;
                            stockTemp.IssuedYear = stockInfo.IssuedYear;
                            stockTemp.DownPrice4List = stockInfo.DownPrice4List;
                            stockTemp.UpPrice4List = stockInfo.UpPrice4List;
                            stockTemp.ZixunContent = stockInfo.ZixunContent;
                        }
                        this.StockDataSource.Add(stockTemp);
                    }
                }
            }

            if (this.StockDataSource != null && this.StockDataSource.Count > 0)
            {
                // With no previous selection the first row is selected.
                if (this.DataGridSelectItem == null)
                {
                    this.DataGridSelectItem = this.StockDataSource[0];
                    Database.QuoteStock = this.StockSourceBefSort.FirstOrDefault(q => q.ProdCode == this.DataGridSelectItem.ProdCode);

                    // The flag is also cleared on this early return so pushes resume.
                    this.isSortingNow = false;
                    return;
                }
                // The kept code decides: if the product is still in the source, its row is
                // reselected wherever it now sits; otherwise selection falls back to the first
                // row.
                var stock = this.StockSourceBefSort.FirstOrDefault(q => q.ProdCode == selectCode);
                if (stock != null)
                {
                    this.DataGridSelectItem = this.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
                    Database.QuoteStock = stock;
                }
                else
                {
                    this.DataGridSelectItem = this.StockDataSource[0];
                    Database.QuoteStock = this.StockSourceBefSort.FirstOrDefault(q => q.ProdCode == this.DataGridSelectItem.ProdCode);
                }
            }
            this.isSortingNow = false;
        }

        /// <summary>
        /// 表头点击事件，对StockDataSource进行排序
        /// </summary>
        /// <param name="sortFieldName"></param>
        /// <param name="sortType"></param>
        /// <param name="subCount"></param>
        /// <param name="firstIndex">First index of a subset scope.</param>
        public void SetDataGridSort(string sortFieldName, int sortType, int subCount, int firstIndex)
        {
            // Asks the server for the order of all source products, then rewrites the rows in that
            // order on the UI thread and resubscribes only the rows in the visible range.
            try
            {
                // The work runs as a task so the server call does not block the caller.
                Task task = new Task(
                    () =>
                    {
                        this.isSortingNow = true;
                        // The old visible rows are unsubscribed before rows change products, since
                        // the visible set is rebuilt below.
                        this.UnSubScribeDisplayStocks();
                        this.DisplayStocks.Clear();
                        var tempSource = new ObservableCollection<Stock>(this.StockSourceBefSort);
                        // Only code, quote type and name of each product are sent to the server.
                        var stocklist = new List<StockBase>();
                        foreach (var item in tempSource)
                        {
                            var temp = new StockBase
                            {
                                ProdCode = item.ProdCode,
                                HqTypeCode = item.HqTypeCode,
                                ProdName = item.ProdName
                            };

                            stocklist.Add(temp);
                        }
                        if (tempSource.Count > 0)
                        {
                            // The market key of the first product is used for the whole list.
                            string key = tempSource[0].HqTypeCode.Split('.').FirstOrDefault();
                            // A null reply is treated as an empty order, so all products then
                            // follow in source order.
                            var sortStockList = H5ServiceCaller.SetDataGridSort(key, stocklist, sortFieldName, sortType) ?? new List<StockBase>();
                            // Products the server did not return follow in source order, so no
                            // row keeps a product it showed before the sort.
                            sortStockList.AddRange(stocklist.Where(s => !sortStockList.Any(q => q.ProdCode == s.ProdCode)).ToList());
                            // Application.Current.Dispatcher runs the row updates on the UI
                            // thread.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                string selectCode = this.DataGridSelectItem != null ? this.DataGridSelectItem.ProdCode : null;
                                for (int i = 0; i < sortStockList.Count; i++)
                                {
                                    // Server results beyond the current row count are skipped; no
                                    // rows are added here.
                                    if (this.StockDataSource.Count > i)
                                    {
                                        this.StockDataSource[i].ProdName = sortStockList[i].ProdName;
                                        this.StockDataSource[i].ProdCode = sortStockList[i].ProdCode;
                                        this.StockDataSource[i].HqTypeCode = sortStockList[i].HqTypeCode;
                                        this.StockDataSource[i].Order = i + 1;
                                        // Only the identity fields come from the server, so the
                                        // other listed fields are copied from the product's source
                                        // entry.
                                        var stock = this.StockSourceBefSort.FirstOrDefault(q => q.ProdCode == sortStockList[i].ProdCode);
                                        if (stock != null)
                                        {
                                            CopyCcerFields(this.StockDataSource[i], stock);
                                        }
                                        // Example: firstIndex 20 and subCount 15 make rows 20 to
                                        // 34 the visible set.
                                        if (firstIndex <= i && i < firstIndex + subCount)
                                        {
                                            this.DisplayStocks.Add(this.StockDataSource[i]);
                                        }
                                    }
                                }
                                this.SubScribeDisplayStocks();
                                // Reselected by product code; if that product has no row now, the
                                // selection becomes null.
                                this.DataGridSelectItem = this.StockDataSource.FirstOrDefault(q => q.ProdCode == selectCode);
                                this.isSortingNow = false;
                            }));
                            // isSortingNow stays raised until the dispatched update clears it.
                            return;
                        }
                        this.isSortingNow = false;
                        return;
                    }
                );
                // A failed sort ends here, so pushes and the next re-sort go on.
                task.ContinueWith(t =>
                {
                    UcfContext.LogError(t.Exception.ToString());
                    this.isSortingNow = false;
                }, TaskContinuationOptions.OnlyOnFaulted);
                task.Start();
            }
            catch (Exception e)
            {
                // Catches failures in creating or starting the task; errors thrown inside the task
                // body go to the continuation above.
                UcfContext.LogError(e.ToString());
            }
        }

        /// <summary>
        /// 订阅当前显示的股票对
        /// </summary>
        public void SubScribeDisplayStocks()
        {
            if (this.DisplayStocks == null)
            {
                return;
            }
            int count = this.DisplayStocks.Count;
            for (int i = 0; i < count; i++)
            {
                Stock item = this.DisplayStocks[i];
                // Each call queues its own pool work item, so subscriptions finish in no set order
                // and after this method returns.
                this.SubScribeStock(item);
            }

            // Order is renumbered for every row, not only the visible ones.
            for (int i = 0; i < this.StockDataSource.Count; i++)
            {
                this.StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 取消订阅当前显示的股票对
        /// </summary>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            // By default the visible rows are copied into a new list, so the loop does not iterate
            // DisplayStocks itself.
            if (unSubStocks == null)
            {
                unSubStocks = new List<Stock>(this.DisplayStocks);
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
        /// 获取所有的列
        /// </summary>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            // Keys are column names and hidden columns are left out; two visible columns with the
            // same Name make Dictionary.Add throw ArgumentException.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (ConfigCol col in columns)
            {
                if (col.Vis)
                {
                    dic.Add(col.Name,col.Header);
                }
            }
            return dic;
        }

        public void CancelSort()
        {
            // Clearing PropertyInfo keeps pushes from triggering re-sorts, and the rebuild puts
            // rows back in source order.
            this.SortFieldName = string.Empty;
            this.CurSortDirection = null;
            this.PropertyInfo = null;
            // BeginInvoke queues the rebuild on the UI thread, so it runs after this method
            // returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.CreateSourceData();
            }));
        }

        /// <summary>
        /// 设置排序
        /// </summary>
        public void SortDataGridSource()
        {
            // Only renumbers Order to match current row positions; it does not reorder rows.
            if (this.StockDataSource == null)
            {
                return;
            }

            int n = this.StockDataSource.Count;
            for (int i = 0; i < n; i++)
            {
                this.StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// Moves each product of stocklist that is found in tarstocklist to the end, in stocklist
        /// order. Example: target A, B, C, D with stocklist B, A gives C, D, B, A. Products without
        /// a match are skipped.
        /// </summary>
        public void ResetStockSourceBefSort(ObservableCollection<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var item in stocklist)
            {
                var stock = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(stock))
                {
                    tarstocklist.Remove(stock);
                    tarstocklist.Add(stock);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, for a List target.
        /// </summary>
        public void ResetStockSourceBefSort(List<CCERStock> tarstocklist, ObservableCollection<CCERStock> stocklist)
        {
            foreach (var item in stocklist)
            {
                var stock = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(stock))
                {
                    tarstocklist.Remove(stock);
                    tarstocklist.Add(stock);
                }
            }
        }
        
        /// <summary>
        /// Removes the product, matched by code, from the visible set, the rows and the source
        /// list; only a product that had a row is unsubscribed.
        /// </summary>
        public void RemoveOptionalStock(CCERStock stock)
        {
            var displayStock = this.DisplayStocks.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (displayStock !=null)
            {
                this.DisplayStocks.Remove(displayStock);
            }
            var rowStock = this.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (rowStock != null)
            {
                this.StockDataSource.Remove(rowStock);
                UnSubScribeStock(rowStock);
            }
            var sourceStock = this.StockSourceBefSort.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (sourceStock!=null)
            {
                this.StockSourceBefSort.Remove(sourceStock);
            }
        }

        /// <summary>
        /// Copies the identity fields and then the listed project fields, leaving other fields such
        /// as Order and IsSubScribe as they were.
        /// </summary>
        private void ApplyStockFromSource(CCERStock target, CCERStock source)
        {
            target.ProdName = source.ProdName;
            target.ProdCode = source.ProdCode;
            target.HqTypeCode = source.HqTypeCode;
            CopyCcerFields(target, source);
        }

        /// <summary>
        /// Copies only the listed project fields; callers set identity fields and Order themselves.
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
        /// 数据推送修改后，自动排序
        /// </summary>
        /// <param name="tarStock"></param>
        private void SortDataGridByPush(CCERStock tarStock)
        {
            if (!string.IsNullOrEmpty(this.SortFieldName) && this.CurSortDirection != null)
            {
                List<CCERStock> stocklist = null;
                // Invoke runs synchronously on the UI thread, so the snapshot of subscribed rows
                // is taken there before the sort below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    stocklist = this.StockDataSource.Where(q => q.IsSubScribe).ToList();
                }));

                // Index in the whole row collection, which also holds unsubscribed rows.
                int oldIndex = this.StockDataSource.IndexOf(tarStock);
                if (oldIndex == -1)
                {
                    return;
                }

                List<CCERStock> sortedStocks = new List<CCERStock>();
                if (this.CurSortDirection == ListSortDirection.Ascending)
                {
                    // Orders by the raw property value, which the default comparer must be able to
                    // compare.
                    sortedStocks = stocklist.OrderBy(a => this.PropertyInfo.GetValue(a, null)).ToList();
                }
                else if (this.CurSortDirection == ListSortDirection.Descending)
                {
                    sortedStocks = stocklist.OrderByDescending(a => this.PropertyInfo.GetValue(a, null)).ToList();
                }
                int sortedIndex = sortedStocks.IndexOf(tarStock);
                if (sortedIndex == -1)
                {
                    return;
                }

                // The target slot is the row now at the same rank among subscribed rows. Example:
                // subscribed rows A, B, C, D, E sit at rows 10 to 14 and, ascending, D's key drops
                // below A's; sortedIndex is 0, stocklist[0] is A at row 10, so D moves from 13 to
                // 10 and A, B, C shift down.
                int curIndex = this.StockDataSource.IndexOf(stocklist.ElementAt(sortedIndex));
                if (curIndex == -1)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The flags are checked again on the UI thread because a sort or scroll may
                    // have started since the checks in the callback.
                    if (!this.isSortingNow && !isScrollChanged && oldIndex != curIndex)
                    {
                        this.StockDataSource.Move(oldIndex, curIndex);
                        for (int i = 0; i < this.StockDataSource.Count; i++)
                        {
                            this.StockDataSource[i].Order = i + 1;
                        }
                    }
                }));
            }
        }
    }
}
