/*
 * Keeps a stock grid in step with live quotes. StockSourceBefSort holds the unsorted list,
 * StockDataSource holds the bound rows, and DisplayStocks holds the rows in the visible window.
 * Refresh and server-side sort both rewrite the fields of the existing row objects in place
 * instead of replacing them. After a sort, only the visible rows are subscribed for spot pushes.
 * Each push copies its quote into the matching row and may move that row to its new rank. The
 * shared isSortingNow flag is raised while rows are rewritten, and the push callback ignores
 * quotes during that time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;
using H5SDK.Connection;
using System.Threading;
using COM.Model;

using System.Data;
using System.Windows;

using EIRT.Controls.DBGrid;
using COM.XmlOperate;
using HSUCF.WPF.Core;
using System.Threading.Tasks;


namespace H5SDK.QuotaModule.Control.ViewModel
{
    public class DelistCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// While true, push-driven row moves are skipped in both the callback and SortingItems,
        /// though quotes are still copied.
        /// </summary>
        private bool _isScrollChanged;
        /// <summary>
        /// Set by CreateSourceData and SetDataGridSort for the whole rewrite, and cleared on every
        /// exit path including a faulted sort.
        /// </summary>
        private bool _isSortingNow;
        /// <summary>
        /// The Stock property whose value ranks rows for push sorting. Its value is read through
        /// Convert.ToDecimal, so it must hold a numeric value. Null disables change detection.
        /// </summary>
        private PropertyInfo _propertyInfo;
        private List<ConfigCol> _allColumns;
        /// <summary>
        /// Null means no active sort. SortingItems needs it to be Ascending or Descending before it
        /// moves anything.
        /// </summary>
        private ListSortDirection? _curSortDirection;
        private string _sortFieldName;
        /// <summary>
        /// Rows inside the visible window. SetDataGridSort fills it and SubScribeDisplayStocks
        /// subscribes each entry.
        /// </summary>
        private List<Stock> _displayStocks;
 
       

        #region 属性变量，支持UI布局

        public bool isScrollChanged 
        {
            get { return _isScrollChanged; }
            set { _isScrollChanged = value; }
        }

        public bool isSortingNow 
        {
            get { return _isSortingNow; }
            set { _isSortingNow = value; }
        }

        public PropertyInfo PropertyInfo
        {
            get { return _propertyInfo; }
            set { _propertyInfo = value; }
        }


        public string PopupText
        {
            get { return GetValue(() => PopupText); }
            set { SetValue(() => PopupText, value); }
        }

        public List<ConfigCol> AllColumns
        {
            get { return _allColumns; }
            set { _allColumns = value; }
        }

  

        /// <summary>
        /// 焦点行
        /// </summary>
        public Stock DataGridSelectItem
        {
            get { return GetValue(() => DataGridSelectItem); }
            set { SetValue(() => DataGridSelectItem, value); }
        }

        public ListSortDirection? CurSortDirection
        {
            get { return _curSortDirection; }
            set { _curSortDirection = value; }
        }

        public string SortFieldName
        {
            get { return _sortFieldName; }
            set { _sortFieldName = value; }
        }

        /// <summary>
        /// 上次排序存储的源数据
        /// </summary>
        public List<Stock> StockSourceBefSort
        {
            // Holds stocks in source order. SetDataGridSort sends this list to the server and
            // never reorders it, so CreateSourceData can restore this order later.
            // CreateSourceData reads its Count directly, so it must be assigned first.
            get { return GetValue(() => StockSourceBefSort); }
            set { SetValue(() => StockSourceBefSort, value); }
        }

        public ObservableCollection<Stock> StockDataSource
        {
            // The row objects are reused across refresh and sort: only their fields change.
            // Selection and subscriptions therefore follow row objects, not stock codes.
            get { return GetValue(() => StockDataSource); }
            set { SetValue(() => StockDataSource, value); }
        }
        /// <summary>
        /// 显示的股票数组
        /// </summary>
        public List<Stock> DisplayStocks
        {
            get { return _displayStocks; }
            set { _displayStocks = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// StockSourceBefSort is not created here and must be assigned by the owner before
        /// CreateSourceData or SetDataGridSort runs.
        /// </summary>
        public DelistCtrlViewModel()
        {

            DisplayStocks = new List<Stock>();
            StockDataSource = new ObservableCollection<Stock>();
        }
        #endregion

        #region 方法区

        /// <summary>
        /// 取消一个股票的最新价推送
        /// </summary>
        /// <param name="stock"></param>
        public void UnSubScribeStock(Stock stock)
        {

            // The market key is the part of HqTypeCode before the first '.'. The dictionary lookup
            // throws for an unknown key, and this method does not catch it, unlike SubScribeStock.
            string codeprefix = stock.HqTypeCode.Split('.').First();


            // Runs synchronously on the caller's thread and passes the same callback that
            // subscribing registered.
            H5ServiceCaller.CancelSpotSubOne(H5CommonData.MicMarketNoDic[codeprefix], stock.ProdCode, SubScribeStockCallBack);

            stock.IsSubScribe = false;
        }
        /// <summary>
        /// 订阅一个股票的最新价推送
        /// </summary>
        /// <param name="stock"></param>
        public void SubScribeStock(Stock stock)
        {
            // The subscribe and first snapshot request run on a worker thread, so the caller is
            // not blocked by server calls. IsSubScribe is set before the first quote arrives. An
            // unknown market or a failed fetch is logged.
            ThreadPool.QueueUserWorkItem(e =>
                                             {
                                                 try
                                                 {
                                                     string prodcode = stock.ProdCode;
                                                     string codeprefix = stock.HqTypeCode.Split('.').First();
                                                     int nActiveSMask = H5CommonData.MicMarketNoDic[codeprefix];
                                                     H5ServiceCaller.AddSpotSubOne(nActiveSMask, prodcode, SubScribeStockCallBack);
                                                     // Marks the row before the snapshot fetch, so
                                                     // SortingItems already ranks it even if the fetch
                                                     // returns nothing.
                                                     stock.IsSubScribe = true;
                                                     //主动获取初始化数据
                                                     SpotData data = H5ServiceCaller.GetSpotQuoteOne(prodcode, nActiveSMask);
                                                     // A null snapshot leaves the row's values unchanged
                                                     // until the first push arrives.
                                                     if (data == null)
                                                         return;
                                                     SnapShotCaches.Instance.copy(stock, data);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     HSUCF.WPF.Core.UcfContext.LogError(ex.ToString());
                                                 }
                                             }); 
            }

        /// <summary>
        ///  最新价返回回调函数
        /// </summary>
        /// <param name="spotdata"></param>
        public void SubScribeStockCallBack(SpotData spotdata)
        {
            try
            {

                Stock s = null;
                // Pushes are dropped during refresh or sort, so quotes are not copied into rows
                // whose codes are being rewritten.
                if (spotdata == null || spotdata.HqTypeCode == null || isSortingNow)
                {
                    return;
                }

                // Only codes already present in the snapshot cache are handled; others are
                // ignored.
                if (!SnapShotCaches.Instance.m_snapshotList.ContainsKey(spotdata.HqTypeCode))
                {
                    return;

                }
                // Matches on ProdCode only and takes the first row found.
                s= StockDataSource.FirstOrDefault(q => q.ProdCode == spotdata.ProdCode);

                if (s==null)
                {
                    return;
                }
                
                bool isChange = false;
                if (s != null && s.ProdCode == spotdata.ProdCode)
                {
                    // Both values stay 0 when PropertyInfo is null, so isChange stays false and no
                    // move happens. For example, a price going from 10.5 to 10.6 sets isChange to
                    // true.
                    decimal befSortValue=0;
                    decimal aftSortValue=0;
                    if (this.PropertyInfo != null)
                    {
                        befSortValue = Convert.ToDecimal(this.PropertyInfo.GetValue(s, null));
                    }
                    SnapShotCaches.Instance.copy(s, spotdata);

                    if (this.PropertyInfo != null)
                    {
                        aftSortValue = Convert.ToDecimal(this.PropertyInfo.GetValue(s, null));
                    }
                    if (befSortValue!= aftSortValue)
                    {
                        isChange = true;
                    }
                    
                }

                // A row is reordered only if it is visible, no sort or scroll is in progress, its
                // sort value changed and the PushSort setting is on. An exception from a
                // non-numeric sort property is logged by the catch below.
                if (DisplayStocks.Contains(s) && !isSortingNow && !isScrollChanged && isChange &&EirtConfig.PushSort)
                {
                    SortingItems(s);
                }

            }
            catch (Exception ex)
            {
                HSUCF.WPF.Core.UcfContext.LogError(ex.ToString());
            }
        }


        /// <summary>
        /// 刷新
        /// </summary>
        public void CreateSourceData()
        {

            // Restores row order to StockSourceBefSort and resizes the rows to match its count.
            // Subscriptions and DisplayStocks are not touched here.
            isSortingNow = true;


            if (StockDataSource == null)
            {
                StockDataSource = new ObservableCollection<Stock>();
            }
  
            // The selected item is one of the rows rewritten below, so its code is kept first.
            string selectCode = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
            int c = this.StockSourceBefSort.Count;
            int cc = this.StockDataSource.Count;
            HSUCF.WPF.Core.UcfContext.LogInfo("-->重置StockSourceBefSort的数量为=-->" +c +"-->重置StockDataSource的数量为=-->" + cc);
            // Example: with 3 source stocks and 5 rows, rows 0–2 are rewritten and rows 3 and 4
            // are removed. With 5 source stocks and 3 rows, all 3 rows are rewritten and 2 new
            // rows are added with Order 4 and 5.
            if (c <= cc)
            {
                HSUCF.WPF.Core.UcfContext.LogInfo("-->重置StockSourceBefSort的数量小于等于重置StockDataSource的数量");


                // Removal goes through a snapshot copy because removing from StockDataSource
                // shifts its indexes. Without the copy, copyStockDataSource[i] could not be
                // indexed for the rows past c.
                ObservableCollection<Stock> copyStockDataSource = new ObservableCollection<Stock>(this.StockDataSource);

                for (int i = 0; i < cc; i++)
                {
                    if (i < c)
                    {


                        StockDataSource[i].Order = i + 1;
                        StockDataSource[i].ProdName = StockSourceBefSort[i].ProdName;
                        StockDataSource[i].ProdCode = StockSourceBefSort[i].ProdCode;
                        StockDataSource[i].HqTypeCode = StockSourceBefSort[i].HqTypeCode;
                        StockDataSource[i].Issue_Date = StockSourceBefSort[i].Issue_Date;
                    }
                    else
                    {

                        // Removes by object reference, taken from the snapshot, so the shrinking
                        // live collection does not affect which row goes.
                        this.StockDataSource.Remove(copyStockDataSource[i]);


                    }

                }

            } else
            {
                HSUCF.WPF.Core.UcfContext.LogInfo("-->重置StockSourceBefSort的数量大于重置StockDataSource的数量");
                for (int i = 0; i < c; i++)
                {
                    if (i < cc)
                    {
                        
                        StockDataSource[i].Order = i + 1;
                        StockDataSource[i].ProdName = StockSourceBefSort[i].ProdName;
                        StockDataSource[i].ProdCode = StockSourceBefSort[i].ProdCode;
                        StockDataSource[i].HqTypeCode = StockSourceBefSort[i].HqTypeCode;
                        StockDataSource[i].Issue_Date = StockSourceBefSort[i].Issue_Date;
                    }
                    else
                    {

                        // New rows carry only identity fields. Quote values appear after the row
                        // is subscribed or refreshed.
                        this.StockDataSource.Add(
                             new Stock
                             {
                                 Order = i + 1,
                                 ProdName = StockSourceBefSort[i].ProdName,
                                 ProdCode = StockSourceBefSort[i].ProdCode,
                                 HqTypeCode = StockSourceBefSort[i].HqTypeCode,
                                 Issue_Date = StockSourceBefSort[i].Issue_Date

                             });

                    }
                }
            }


            // When the source is empty, selection is left as it was and only the flag is cleared.
            if (this.StockDataSource != null && this.StockDataSource.Count > 0)
            {
                HSUCF.WPF.Core.UcfContext.LogInfo("-->设置刷新完之后的DataGridSelectItem" + this.StockDataSource.Count);
                if (DataGridSelectItem == null)
                {
                    // If nothing was selected, the first row is selected and QuoteStock is set to
                    // the source entry with the same code.
                    DataGridSelectItem = StockDataSource[0];
                    DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    // The early return still clears the flag, so pushes resume.
                    this.isSortingNow = false;
                    return;
                }
                else
                {
                    // The previously selected code is reselected if the source still holds it.
                    // Otherwise selection falls back to the first row.
                    Stock selected = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == selectCode);

                    if (selected != null)
                    {
                        DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == selected.ProdCode);
                        DB.Database.Database.QuoteStock = selected;
                    }
                    else
                    {
                        DataGridSelectItem = StockDataSource[0];
                        DB.Database.Database.QuoteStock = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == DataGridSelectItem.ProdCode);
                    }

                }
            }

            this.isSortingNow = false;
        }

        /// <summary>
        /// Sorts on a worker task, so the caller returns before rows change. sortType goes to the
        /// server unchanged. The visible window is rows firstIndex up to firstIndex+subCount-1.
        /// This method does not set SortFieldName, CurSortDirection or PropertyInfo, and push moves
        /// depend on those being set separately.
        /// </summary>
        public void SetDataGridSort(string sortFieldName, int sortType, int subCount, int firstIndex)
        {
            isSortingNow = true;
            Task task = new Task(() =>
            {
                // Old visible rows are unsubscribed before the window is rebuilt.
                UnSubScribeDisplayStocks();

                DisplayStocks.Clear();
                // Works on a copy of the source list, so it never reorders the source list itself.
                ObservableCollection<Stock> stockCodes = new ObservableCollection<Stock>(this.StockSourceBefSort);
                List<StockBase> stocks = new List<StockBase>();
                foreach (var item in stockCodes)
                {
                    var s = new StockBase
                    {
                        ProdCode = item.ProdCode,
                        HqTypeCode = item.HqTypeCode,
                        ProdName = item.ProdName
                    };
                    stocks.Add(s);

                }


                if (stockCodes.Count > 0)
                {
                    // The market prefix is taken from the first stock only and used for the whole
                    // request.
                    string prefix = stockCodes[0].HqTypeCode.Split('.').FirstOrDefault();
                    // A null server result becomes an empty list. The append below then yields
                    // plain source order.
                    List<StockBase> sortedStocks = H5ServiceCaller.SetDataGridSort(prefix, stocks, sortFieldName, sortType) ?? new List<StockBase>();
                    // Stocks the server did not return follow in source order, so no row keeps a
                    // stock it showed before the sort.
                    sortedStocks.AddRange(stocks.Where(x => !sortedStocks.Any(q => q.ProdCode == x.ProdCode)).ToList());
                    int c = sortedStocks.Count;
                    // Rows are rewritten synchronously on the UI dispatcher while isSortingNow is
                    // still true.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The same code, if any row is selected, is selected again after the rows
                        // are rewritten.
                        string codeBeforeSort = DataGridSelectItem != null ? DataGridSelectItem.ProdCode : null;
                        // Only the first c rows are rewritten. Stocks beyond the rows that
                        // StockDataSource holds are skipped.
                        for (int i = 0; i < c && i < StockDataSource.Count; i++)
                        {
                            StockDataSource[i].ProdName = sortedStocks[i].ProdName;
                            StockDataSource[i].ProdCode = sortedStocks[i].ProdCode;
                            StockDataSource[i].HqTypeCode = sortedStocks[i].HqTypeCode;
                            StockDataSource[i].Order = i + 1;
                            // Example: with firstIndex 20 and subCount 10, rows 20 through 29 go
                            // into DisplayStocks.
                            if ((firstIndex <= i && i < firstIndex + subCount))
                            {
                                DisplayStocks.Add(StockDataSource[i]);
                            }

                        }
                        this.SubScribeDisplayStocks();
                        this.DataGridSelectItem = StockDataSource.FirstOrDefault(q => q.ProdCode == codeBeforeSort);
                        // The flag is cleared only after the new window is subscribed.
                        isSortingNow = false;
                    }
                    ));
                }
                else
                {
                    // An empty source has nothing to sort, and only the flag is reset.
                    isSortingNow = false;
                }
            });
            // A failed sort ends here, so pushes and the next re-sort go on.
            task.ContinueWith(t =>
            {
                HSUCF.WPF.Core.UcfContext.LogError(t.Exception.ToString());
                isSortingNow = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
            // isSortingNow stays true from here until the dispatcher block, the empty branch or
            // the fault handler clears it.
            task.Start();
         
        }
        /// <summary>
        /// 订阅显示的股票
        /// </summary>
        public void SubScribeDisplayStocks()
        {
            // Each SubScribeStock call queues its own thread-pool item, so the subscriptions
            // finish after this method returns.
            if (DisplayStocks == null)
            {
                return;
            }
            int count = DisplayStocks.Count;
            for (int i = 0; i < count; i++)
            {
                Stock stock = DisplayStocks[i];
                this.SubScribeStock(stock);
            }
            // Renumbers Order over all rows, not just the visible ones, as 1-based positions.
            for (int i = 0; i < this.StockDataSource.Count; i++)
            {
                this.StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// Null means all visible rows. The list is copied so the loop runs over a fixed set. Each
        /// unsubscribe runs synchronously and can throw for an unknown market.
        /// </summary>
        public void UnSubScribeDisplayStocks(List<Stock> unSubStocks = null)
        {
            if (unSubStocks == null)
            {
                unSubStocks = new List<Stock>(DisplayStocks);
            }
            if (unSubStocks == null || unSubStocks.Count == 0)
            {
                return;
            }
            foreach (var item in unSubStocks)
            {
                this.UnSubScribeStock(item);
            }
        }
        /// <summary>
        /// 根据控件信息获取Col名称和汉字的对照表
        /// </summary>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            // Maps Name to Header for visible columns only. A repeated Name makes Dictionary.Add
            // throw ArgumentException.
            Dictionary<string, string> cols = new Dictionary<string, string>();
            foreach (ConfigCol col in columns)
            {
                if (col.Vis)
                {
                    cols.Add(col.Name, col.Header);
                }
            }
            return cols;
        }

        /// <summary>
        /// Clearing PropertyInfo turns off change detection in the push callback. Clearing the
        /// field and direction stops SortingItems.
        /// </summary>
        public void CancelSort()
        {
            this.SortFieldName = string.Empty;
            this.CurSortDirection = null;
            this.PropertyInfo = null;
            // BeginInvoke queues the refresh, so this method returns before the rows are back in
            // source order.
            Application.Current.Dispatcher.BeginInvoke(new Action(this.CreateSourceData));
        }

        /// <summary>
        /// 对普通的list 排序
        /// </summary>
        /// <param name="tarstocklist"></param>
        /// <param name="stocklist"></param>
        public void ResetStockSourceBefSort(ObservableCollection<Stock> tarstocklist, ObservableCollection<Stock> stocklist)
        {
            // Moves each target entry whose code appears in stocklist to the end, in stocklist
            // order. Example: a target of [A,B,C,D] with stocklist [C,A] becomes [B,D,C,A].
            foreach (Stock item in stocklist)
            {
                Stock source = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(source))
                {
                    tarstocklist.Remove(source);
                    tarstocklist.Add(source);
                }
            }
        }

        /// <summary>
        /// 对普通的list 排序
        /// </summary>
        /// <param name="tarstocklist"></param>
        /// <param name="stocklist"></param>
        public void ResetStockSourceBefSort(List<Stock> tarstocklist, ObservableCollection<Stock> stocklist)
        {
            // Same reordering as the overload above, applied to a List instead of an
            // ObservableCollection.
            foreach (Stock item in stocklist)
            {
                Stock source = tarstocklist.FirstOrDefault(q => q.ProdCode == item.ProdCode);
                if (tarstocklist.Contains(source))
                {
                    tarstocklist.Remove(source);
                    tarstocklist.Add(source);
                }
            }
        }



        public void RemoveOptionalStock(Stock stock)
        {
            // The stock is removed by code from all three lists. Only a row found in
            // StockDataSource is unsubscribed.
            Stock displayRemove = DisplayStocks.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (displayRemove != null)
            {
                DisplayStocks.Remove(displayRemove);
            }

            Stock dataSourceRemove = StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (dataSourceRemove != null)
            {
                // Order is not renumbered after removal; SortDataGridSource does that.
                StockDataSource.Remove(dataSourceRemove);
                this.UnSubScribeStock(dataSourceRemove);
            }

            Stock stockSourceRemove = StockSourceBefSort.FirstOrDefault(q => q.ProdCode == stock.ProdCode);
            if (stockSourceRemove != null)
            {
                StockSourceBefSort.Remove(stockSourceRemove);

            }

        }



        /// <summary>
        /// 按当前顺序重置序号
        /// </summary>
        public void SortDataGridSource()
        {
            // Sets Order to each row's 1-based position and leaves row order unchanged.
            if (this.StockDataSource == null)
            {
                return;
            }
            for (int i = 0; i < this.StockDataSource.Count; i++)
            {
                this.StockDataSource[i].Order = i + 1;
            }
        }

        /// <summary>
        /// 排序行情行推送  
        /// </summary>
        /// <param name="s"></param>
        private void SortingItems(Stock s)
        {
            // Moves are made only while a sort field and a direction are both set. After
            // CancelSort, pushes update values but never reorder rows.
            if (!string.IsNullOrEmpty(SortFieldName) && CurSortDirection != null)
            {
                // Subscribed rows are read on the UI dispatcher. They are kept in their current
                // grid order, which serves as the list of ranked slots.
                List<Stock> newStocks = null;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    newStocks = StockDataSource.Where(q => q.IsSubScribe).ToList();
                }));
                

                // The row's current index is taken outside the dispatcher, and the dispatcher
                // block rechecks the flags before moving.
                int sindex = StockDataSource.IndexOf(s);
                if (sindex == -1)
                {
                    return;
                }
                List<Stock> stocks = new List<Stock>();
                if (CurSortDirection == ListSortDirection.Ascending)
                {

                    // Uses the default comparer on the boxed property values. OrderBy is stable,
                    // so equal values keep grid order.
                    stocks = newStocks.OrderBy(q => PropertyInfo.GetValue(q, null)).ToList();
                }
                else if (CurSortDirection == ListSortDirection.Descending)
                {
                    stocks = newStocks.OrderByDescending(q => PropertyInfo.GetValue(q, null)).ToList();
                }
    
                int move = stocks.IndexOf(s);
                if (move == -1)
                {
                    return;
                }

                // The target is the grid index of the row now holding s's new rank. Example:
                // subscribed rows sit at indexes 20–29 and s is at 25. If s now ranks 2nd in the
                // sorted list, the row at index 22 holds that rank, so s moves from 25 to 22.
                int tarmove = StockDataSource.IndexOf(newStocks.ElementAt(move));
                if (tarmove == -1)
                {
                    return;
                }
             
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Flags are rechecked here because a sort or scroll may have started since the
                    // indexes were taken.
                    if (!this.isSortingNow && !this.isScrollChanged && sindex != tarmove)
                    {
                        this.StockDataSource.Move(sindex, tarmove);
                        // Move shifts every row between the two indexes, so all Order values are
                        // renumbered.
                        for (int i = 0; i < this.StockDataSource.Count; i++)
                        {
                            this.StockDataSource[i].Order = i + 1;
                        }
                    }

                }));

            }

        }

        #endregion
    }
}
