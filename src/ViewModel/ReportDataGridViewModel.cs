/*
 * Builds and serves the stock lists for a quotation report grid. InitialQuotationData takes the
 * market codes tied to a menu and copies the matching stock, plate and market entries out of the
 * shared SnapShotCaches into this instance's containers. SetCurrentSourceData later pushes those
 * same containers back into SnapShotCaches as the active source. The Select methods resolve a
 * column's type code or name against these containers and the Database lists, then narrow the
 * result by area, project type and issued-year range. The group chosen through
 * ChangeBuyColumnHeader decides which properties are exported to Excel, and SaveToExcel writes the
 * file on a background worker and reports the result on the UI dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Diagnostics;
using HSUCF.WPF.Core;
using HSUCF.WPF.Controls;
using System.Collections.ObjectModel;
using CBGEX.Controls;
using COM.XmlOperate;
using COM.Model;

using Hundsun.Framework.H5Common;
using System.Reflection;
using System.Data;
using H5SDK.Connection;
using DB.Database;
using COM.Util;
namespace H5SDK.QuotaModule.ViewModel
{
    /// <summary>
    /// Holds per-menu containers for markets, plates and stocks; the public fields below are filled
    /// by InitialQuotationData and read by the lookup and selection methods, so they return empty
    /// results until it has run.
    /// </summary>
    public class ReportDataGridViewModel : ViewModelBase
    {


        #region 模型绑定
        /// <summary>
        /// Column group for the buy grid; its visible columns also decide the columns written by
        /// both GetSaveFileStocks overloads.
        /// </summary>
        private ConfigGroup buyQuotationCol;

        public ConfigGroup BuyQuotationCol
        {
            get { return buyQuotationCol; }
            // The setter only stores the value; no change notification is raised here, so bindings
            // see a new group only if they read the property again.
            set
            {
                buyQuotationCol = value;
            }
        }
        /// <summary>
        /// Column group for the sell grid, set by ChangeSellColumnHeader; the export methods do not
        /// read it.
        /// </summary>
        private ConfigGroup sellQuotationCol;

        public ConfigGroup SellQuotationCol
        {
            get { return sellQuotationCol; }
            set
            {
                sellQuotationCol = value;
            }
        }

        /// <summary>
        /// 菜单编号
        /// </summary>
        public int MenuId { get; set; }


        /// <summary>
        /// 选中的项
        /// </summary>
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
        #endregion


        #region  私有变量
        /// <summary>
		/// 用于存储栏目需要展示的快照列表
		/// </summary>
		public ConcurrentDictionary<string, ObservableCollection<CCERStock>> snapshotList = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();

        // TypeCode 为 市场code或板块code
        // key值：上证 深证 等
        public ConcurrentDictionary<string, ObservableCollection<CCERStock>> marketStockList = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();

        /// <summary>
        /// MarketInfo entries from SnapShotCaches.Instance.AllmarketList whose FinanceMic is in
        /// MarketList; GetMarketCode searches it by FinanceName.
        /// </summary>
        public List<MarketInfo> marketList = new List<MarketInfo>();

        // key值：上证 深证 等
        // key值的item，Key值：板块code，Value值：板块name
        // 例如，上证  key值的item，Key值：MI001001510012004，Value值：钢铁
        public Dictionary<string, Dictionary<string, string>> plateDic = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Market or plate codes assigned to the current menu, rebuilt by InitialQuotationData;
        /// distinct from the lower-case marketList field, which holds MarketInfo objects.
        /// </summary>
        public List<string> MarketList = new List<string>();
        #endregion
        #region  构造函数 
        public ReportDataGridViewModel()
        {
            GetOptionalTabItems();
        }

        #endregion
        public void GetOptionalTabItems()
        {
        }


        /// <summary>
        /// Rebuilds every container for the given menu in a fixed order. MarketList is filled first
        /// because every later filter tests membership in it. Then come the stock and plate
        /// collections, then Database.AllStockList, then the market and plate metadata, and the
        /// remap runs last, after AllStockList is complete. The stored collections are the cache's
        /// own instances, not copies.
        /// </summary>
        public void InitialQuotationData(int MenuId)
        {

            // Only entries whose MenuID equals the argument are kept; a menu with no entries
            // leaves MarketList empty, and every container below stays empty too.
            var nodes = XmlGlobal.marketBelongList.Where(q => q.MenuID == MenuId);

            MarketList.Clear();
            foreach (var node in nodes)
            {
                MarketList.Add(node.MarketCode);
            }


            //使用独立的数据容器，在TypeSetting单选按钮切换时，数据源从中切换
            marketStockList.Clear();
            snapshotList.Clear();
            marketList.Clear();
            plateDic.Clear();

            // AllStockList lives on Database and is shared, so clearing it here drops the stocks
            // of the previously loaded menu before the new ones are added.
            Database.AllStockList.Clear();

            foreach (string typeCode in MarketList)
            {
                // A code is checked as a market and as a plate parent independently. TryAdd
                // ignores a code that is already present, so if a code repeats in MarketList the
                // first collection stays.
                if (SnapShotCaches.Instance.AllmarketStockList.ContainsKey(typeCode))//股票
                {
                    marketStockList.TryAdd(typeCode, SnapShotCaches.Instance.AllmarketStockList[typeCode]);
                }

                if (SnapShotCaches.Instance.AllplateDic.ContainsKey(typeCode))//板块分类
                {
                    // Each plate under this market adds its snapshot collection keyed by plate
                    // code; the plate code has to exist in AllsnapshotList for the indexer to
                    // return it.
                    foreach (var item in SnapShotCaches.Instance.AllplateDic[typeCode])
                    {
                        // item.key值为板块code，AllsnapshotList获取板块对应的集合
                        snapshotList.TryAdd(item.Key, SnapShotCaches.Instance.AllsnapshotList[item.Key]);
                    }

                }
            }
            // TypeCode 为 市场code或板块code
            // key值：上证  深证  分类 等
            // item为 股票
            foreach (var item in marketStockList)
            {
                // Only market collections feed AllStockList; plate snapshot collections are not
                // added, so selections filtered against AllStockList keep only stocks from the
                // menu's markets.
                foreach (var stock in item.Value)
                {
                    Database.AllStockList.Add(stock);
                }
            }
            // Keeps the cache's MarketInfo order and filters by FinanceMic membership.
            SnapShotCaches.Instance.AllmarketList.ForEach(q =>
            {
                if (MarketList.Contains(q.FinanceMic))
                {
                    marketList.Add(q);
                }
            });


            // key值：上证
            // key值的item，Key值：板块code Value值：板块name
            foreach (var marketPlates in SnapShotCaches.Instance.AllplateDic)
            {
                // plateDic receives the cache's inner dictionaries by reference; Add would throw
                // on a repeated key, but the keys come from AllplateDic and are therefore unique.
                if (MarketList.Contains(marketPlates.Key))
                {
                    plateDic.Add(marketPlates.Key, marketPlates.Value);
                }

            }




            OptionalStockRemapper.RemapOptionalStockRefs();
        }




        /// <summary>
        /// 将各种页面作为平等的栏目展示，在本栏目对于MarketList作为数据源，所以在切换栏目时，需要更新数据源（在这里面更新，而不是xaml中绑定）
        /// </summary>
        public void SetCurrentSourceData()
        {

            // These assignments share references, not copies: later Clear or Add calls on these
            // fields from InitialQuotationData also change what SnapShotCaches exposes.
            SnapShotCaches.Instance.MarketList = MarketList;
            SnapShotCaches.Instance.m_marketStockList = marketStockList;
            SnapShotCaches.Instance.m_snapshotList = snapshotList;
            SnapShotCaches.Instance.m_marketList = marketList;
            SnapShotCaches.Instance.m_plateDic = plateDic;

            // Rebuilt from marketStockList alone, the same way InitialQuotationData does it, so
            // switching back to a column restores that column's stock set in AllStockList.
            Database.AllStockList.Clear();

            // TypeCode 为 市场标识mic 或板块标识  key值修改为mic值
            // key值：mic值 如001001510012004； 
            // item为 股票 ，value值为 股票信息的Observable列表。
            foreach (var item in marketStockList)
            {
                foreach (var stock in item.Value)
                {
                    Database.AllStockList.Add(stock);
                }
            }
            OptionalStockRemapper.RemapOptionalStockRefs();
        }

        //保持分类栏目不动，增加打新栏目的公司类型-特殊处理
        public List<CCERStock> SelectStockCodeListOld(string typeName, string typeCode)
        {
            // A non-empty typeCode is tried first and usually returns. The lookup falls through to
            // typeName only when typeCode is empty, or when an unprefixed code matches neither
            // container.
            var stockobSource = new List<CCERStock>();

            if (!string.IsNullOrEmpty(typeCode))
            {
                // typeCode needs at least three dot-separated parts; for example "SS.M1.P1" yields
                // type "SS", markCode "M1" and plateCode "P1".
                string[] codes = typeCode.Split('.');
                string type = codes[0];
                string markCode = codes[1];
                string plateCode = codes[2];

                // The plate code is checked against system boards first, then the market part
                // against system stock lists; an SS code that matches neither returns an empty
                // list rather than falling through to typeName.
                if (typeCode.StartsWith("SS."))//系统分类和指定分类
                {
                    if (Database.SystemBoardList.Keys.ToList().Contains(plateCode))
                    {
                        stockobSource = new List<CCERStock>(Database.SystemBoardList[plateCode].StockList);
                        return stockobSource;
                    }
                    else if (Database.SystemStockList.ContainsKey(markCode))
                    {
                        stockobSource = new List<CCERStock>(Database.SystemStockList[markCode]);
                        return stockobSource;
                    }
                    else
                    {
                        stockobSource = new List<CCERStock>();
                        return stockobSource;
                    }
                }
                else if (typeCode.StartsWith("CS."))//自选股
                {
                    // A CS code returns even when the plate is unknown, giving an empty list. For
                    // a known plate, only stocks present in the current AllStockList are kept, in
                    // the board's order, so optional stocks outside the loaded markets are left
                    // out.
                    if (Database.OptionBoardList.Keys.ToList().Contains(plateCode))
                    {
                        stockobSource = new List<CCERStock>();
                        //check if the stock is in all stocks
                        foreach (var optionitem in Database.OptionBoardList[plateCode].StockList)
                        {
                            if (Database.AllStockList.Contains(optionitem))
                            {
                                stockobSource.Add(optionitem);
                            }
                        }
                    }
                    return stockobSource;

                }
                else
                {
                    // Any other prefix looks up the middle part in the market collections, then in
                    // the plate snapshots; new List copies the bound collection so callers can
                    // filter it freely, and a miss continues to the typeName checks below.
                    if (marketStockList.ContainsKey(markCode))//股票
                    {
                        stockobSource = new List<CCERStock>(marketStockList[markCode]);//新股行情

                        return stockobSource;
                    }
                    else if (snapshotList.ContainsKey(markCode))//板块
                    {
                        stockobSource = new List<CCERStock>(snapshotList[markCode]);
                        return stockobSource;
                    }
                }
            }

            // ALL merges every plate snapshot except those whose key contains INDEX; a stock that
            // sits in two plates appears twice, since nothing removes duplicates.
            if (typeName.Equals("ALL"))
            {
                stockobSource = new List<CCERStock>();
                foreach (var item in snapshotList)
                {
                    if (!item.Key.Contains("INDEX"))
                    {
                        foreach (var stock in item.Value)
                        {
                            stockobSource.Add(stock);
                        }
                    }
                }
            }
            else if (Database.OptionStockList.Keys.ToList().Contains(typeName))//自选股
            {
                stockobSource = new List<CCERStock>();
                //check if the stock is in all stocks
                foreach (var optionitem in Database.OptionStockList[typeName])
                {
                    // Applies the same AllStockList membership filter as the CS branch, this time
                    // to a named optional list.
                    if (Database.AllStockList.Contains(optionitem))
                    {
                        stockobSource.Add(optionitem);
                    }
                }
            }
            else if (Database.SystemStockList.Keys.ToList().Contains(typeName))//两融标的
            {
                stockobSource = new List<CCERStock>();
                foreach (var item in Database.SystemStockList[typeName])
                {
                    // System lists chosen by name are also limited to stocks in AllStockList,
                    // whereas the SS branch above returns the system list unfiltered.
                    if (Database.AllStockList.Contains(item))
                    {
                        stockobSource.Add(item);
                    }
                }

            }
            else
            {
                // Falls back to a market name or plate name; an unknown name yields an empty list.
                stockobSource = new List<CCERStock>(GetStocksByName(typeName));
            }

            return stockobSource;
        }

        //增加后置筛选条件，在获取栏目股票图用，添加筛选股票的条件，如地域， 再对象:CCERStock，增加，项目类型等
        public List<CCERStock> SelectStockCodeList(string typeName, string typeCode, List<string> strAreaCode, List<string> strProjectType, string strCCERStartDate, string strCCEREndDate)
        {
            // The filters apply in sequence and combine as AND; a null or empty list, and a null
            // or empty date string, each skip their filter.
            var stockobSource = SelectStockCodeListOld(typeName, typeCode);


            if (strAreaCode != null && strAreaCode.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strAreaCode.Contains(q.AreaCode)).ToList();
            }
            if (strProjectType != null && strProjectType.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strProjectType.Contains(q.ProjectType)).ToList();
            }

            if (!string.IsNullOrEmpty(strCCERStartDate))
            {
                // Issued years are compared as ordinal strings, so they must share a format: with
                // start "2015" and end "2018", an IssuedYear of "2017" passes both checks while
                // "2019" fails the end check, and equal values pass.
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCERStartDate, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            if (!string.IsNullOrEmpty(strCCEREndDate))
            {
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCEREndDate, StringComparison.OrdinalIgnoreCase) <= 0).ToList();
            }

            return stockobSource;
        }
        public List<CCERStock> SelectBuyStockCodeList(string typeName, string typeCode, List<string> strAreaCode, List<string> strProjectType, string strCCERStartDate, string strCCEREndDate)
        {
            // Performs the same selection and filtering as SelectStockCodeList, for the buy side.
            var stockobSource = SelectStockCodeListOld(typeName, typeCode);

            if (strAreaCode != null && strAreaCode.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strAreaCode.Contains(q.AreaCode)).ToList();
            }
            if (strProjectType != null && strProjectType.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strProjectType.Contains(q.ProjectType)).ToList();
            }

            if (!string.IsNullOrEmpty(strCCERStartDate))
            {
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCERStartDate, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            if (!string.IsNullOrEmpty(strCCEREndDate))
            {
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCEREndDate, StringComparison.OrdinalIgnoreCase) <= 0).ToList();
            }

            return stockobSource;
        }

        public List<CCERStock> SelectSellStockCodeList(string typeName, string typeCode, List<string> strAreaCode, List<string> strProjectType, string strCCERStartDate, string strCCEREndDate)
        {
            // Repeats the same steps for the sell side; a change to the filtering has to be made
            // in all three methods to keep them consistent.
            var stockobSource = SelectStockCodeListOld(typeName, typeCode);

            if (strAreaCode != null && strAreaCode.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strAreaCode.Contains(q.AreaCode)).ToList();
            }
            if (strProjectType != null && strProjectType.Count > 0)
            {
                stockobSource = stockobSource.Where(q => strProjectType.Contains(q.ProjectType)).ToList();
            }

            if (!string.IsNullOrEmpty(strCCERStartDate))
            {
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCERStartDate, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            if (!string.IsNullOrEmpty(strCCEREndDate))
            {
                stockobSource = stockobSource.Where(q => string.Compare(q.IssuedYear, strCCEREndDate, StringComparison.OrdinalIgnoreCase) <= 0).ToList();
            }

            return stockobSource;
        }


        /// <summary>
        /// 通过市场名称或拓展栏目名获取股票列表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ObservableCollection<CCERStock> GetStocksByName(string name)
        {
            ObservableCollection<CCERStock> stocks = new ObservableCollection<CCERStock>();
            // Market names take priority: the plate search runs only when no market has this
            // FinanceName.
            string marketCode = GetMarketCode(name);
            if (!string.IsNullOrEmpty(marketCode))
            {
                // Returns the live collection held in the containers, not a copy;
                // SelectStockCodeListOld wraps the result in a new List before filtering.
                stocks = GetStocksByCode(marketCode);
            }
            else
            {
                string code = GetPlateCode(name);
                if (!string.IsNullOrEmpty(code))
                {
                    stocks = GetStocksByCode(code);
                }
            }
            return stocks;
        }

        /// <summary>
        /// 通过市场名称获取MarketInfo，然后返回市场mic
        /// </summary>
        /// <param name="MarketName">市场名称</param>
        /// <returns>市场mic</returns>
        public string GetMarketCode(string MarketName)
        {
            // FirstOrDefault returns null when no MarketInfo has this name, replacing the initial
            // empty string; the caller tests with IsNullOrEmpty, so both mean not found.
            string code = string.Empty;//设置拓展栏目的值，并保存返回结果

            //转换找到对应code并返回
            code = marketList.Where(q => q.FinanceName == MarketName).Select(q => q.FinanceMic).FirstOrDefault();
            return code;

        }
        /// <summary>
        /// 通过股票板块名称获得股票板块的code
        /// </summary>
        /// <param name="plateName">板块名称</param>
        /// <returns>返回股票板块的Code
        /// </returns>
        public string GetPlateCode(string plateName)
        {
            string code = string.Empty;
            // break leaves only the inner loop, so scanning continues through later markets and
            // the last plate with a matching name wins; with no match the result is an empty
            // string.
            foreach (var plate in plateDic)
            {
                foreach (var item in plate.Value)
                {
                    if (item.Value == plateName)
                    {
                        code = item.Key;
                        break;
                    }
                }
            }
            return code;
        }

        /// <summary>
        /// 通过市场code来获得股票列表
        /// </summary>
        /// <param name="MarketCode"></param>
        /// <returns></returns>


        public ObservableCollection<CCERStock> GetStocksByCode(string MarketCode)
        {

            var dataSource = new ObservableCollection<CCERStock>();
            // Stock collections are checked before plate snapshots, so a code present in both
            // resolves to the market collection; a miss returns a fresh empty collection.
            if (marketStockList.Keys.Contains(MarketCode))//股票
            {
                dataSource = marketStockList[MarketCode];
            }
            else if (snapshotList.Keys.Contains(MarketCode))//板块
            {
                dataSource = snapshotList[MarketCode];
            }

            return dataSource;
        }

        public void ChangeBuyColumnHeader(string buyQuotaTypeName)
        {

            // Takes the first group whose GroupName matches, or null when none does; export reads
            // BuyQuotationCol, so a match must be set before saving.
            this.BuyQuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == buyQuotaTypeName).FirstOrDefault();

        }


        public void ChangeSellColumnHeader(string sellQuotaTypeName)
        {

            this.SellQuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == sellQuotaTypeName).FirstOrDefault();

        }

        #region 导出到Excel文档
        /// <summary>
        /// 保存现行数据到Excel文件
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToExcel(string filePath, string sheetName, List<Stock> stocksource)
        {
            // The DataTable is built on the calling thread before the worker starts, so the stock
            // objects are read there and only the file write runs in the background.
            DataTable dataTable = GetSaveFileStocks(sheetName, stocksource);
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (_, __) =>
            {
                string result = ExcelHelper.ExportToExcel(dataTable, filePath, 1);
                // ExportToExcel signals success with an empty string and failure with a message,
                // which is appended to the ImportFail text below.
                if (result == string.Empty)
                {
                    // The worker thread cannot show WPF windows, so the prompt is queued to the UI
                    // dispatcher; it asks whether to open the saved file.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBoxResult mbr = HsMessageBox.Show(Application.Current.MainWindow, string.Format("已保存至{0}\r\n是否立即打开？", filePath), CBGEXConfig.MsgInfo, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
                        if (mbr == MessageBoxResult.Yes)
                        {
                            try
                            {
                                // UseShellExecute opens the file with its associated program; a
                                // failure is logged, not shown to the user.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                            }
                            catch (Exception ex)
                            {
                                UcfContext.LogError(ex.Message, null);
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        HsMessageBox.Show(Application.Current.MainWindow, XmlGlobal.GB_MessageBoxDic["ImportFail"] + result, CBGEXConfig.MsgInfo, MessageBoxButton.OK);
                    }));
                }
            };
            // RunWorkerAsync returns at once; the caller learns how the export ended only through
            // the message boxes.
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 获取当前显示数据转换成可保存的Datatable集
        /// </summary>
        /// <param name="sheetname"></param>
        /// <param name="stockDataSource"></param>
        /// <returns></returns>
        public DataTable GetSaveFileStocks(string sheetname, List<Stock> stockDataSource)
        {
            // Columns come from the buy group's ssDataGrid layout, with property names as keys and
            // headers as values. Every visible column name other than Order must be a public
            // property of the item's runtime type.
            Dictionary<string, string> dicCols = GetQuotationCols(this.BuyQuotationCol.GetDatagrid(ShiGeGridName.ssDataGrid.ToString()).LstCols);
            List<List<string>> dataList = new List<List<string>>();
            for (int j = 0; j < stockDataSource.Count; j++)
            {
                var item = stockDataSource[j];
                List<string> lstcol = new List<string>();
                foreach (var col in dicCols)
                {
                    PropertyInfo pifo = item.GetType().GetProperty(col.Key);
                    string value = string.Empty;
                    if (col.Key.Equals("Order"))
                    {
                        // Order is a row number, not a property: the first item (j = 0) gets "1".
                        value = (j + 1).ToString();
                    }
                    else
                    {
                        value = pifo.GetValue(item, null)?.ToString();
                    }
                    // Rate columns get a percent sign after the raw value, so 3.25 becomes
                    // "3.25%"; a null value becomes just "%".
                    if (col.Key.Equals("PxChangeRate") ||
                        col.Key.Equals("TurnOverRatio") ||
                        col.Key.Equals("Amplitude") ||
                        col.Key.Equals("PeRate") ||
                        col.Key.Equals("EntrustRate"))
                    {
                        value += "%";
                    }
                    lstcol.Add(value);
                }
                dataList.Add(lstcol);
            }
            // The header list comes from the same dictionary as the cells, so column titles and
            // row values stay aligned.
            return ExcelHelper.ConvertToDataTable(dataList, sheetname, new List<string>(dicCols.Values));
        }

        /// <summary>
        /// 获取当前显示数据转换成可保存的Datatable集
        /// </summary>
        /// <param name="stockDataSource"></param>
        /// <returns></returns>
        public List<List<string>> GetSaveFileStocks(List<Stock> stockDataSource)
        {
            // Writes raw values only, with no Order numbering and no percent suffix, so a visible
            // Order column must exist here as a property.
            Dictionary<string, string> dicCols = GetQuotationCols(this.BuyQuotationCol.GetDatagrid(ShiGeGridName.ssDataGrid.ToString()).LstCols);
            List<List<string>> dataList = new List<List<string>>();
            for (int j = 0; j < stockDataSource.Count; j++)
            {
                var item = stockDataSource[j];
                List<string> lstcol = new List<string>();
                foreach (var col in dicCols)
                {
                    string value = item.GetType().GetProperty(col.Key).GetValue(item, null)?.ToString();
                    lstcol.Add(value);
                }
                dataList.Add(lstcol);
            }
            return dataList;
        }

        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var col in columns)
            {
                // Hidden columns are skipped; a repeated Name makes Dictionary.Add throw
                // ArgumentException.
                if (col.Vis)
                {
                    dic.Add(col.Name, col.Header);
                }
            }
            return dic;
        }
        #endregion
    }

}
