/*
 * Builds the quotation view for one menu. It picks the market codes configured for that menu and
 * copies the matching stock lists, plate snapshots, market descriptors and plate names out of the
 * shared SnapShotCaches singleton into its own fields. It can then hand those collections back to
 * the cache as the current source. Lookups resolve a list by code first, then by market name, then
 * by plate name, or serve user-defined optional lists. QuotationCol must be set before either
 * export method runs, because both read its "Hq_Gridcols_StockCode" grid to choose and title
 * columns.
 */
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Core;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Reflection;
using Hundsun.Framework.H5Common;
using System.Data;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace H5SDK.QuotaModule
{
    /// <summary>
    /// The tab properties go through ViewModelBase GetValue/SetValue, while QuotationCol, MenuId
    /// and str_optPlateManage use plain backing fields that bypass that path.
    /// </summary>
    public class QuotationGridViewModel : ViewModelBase
    {
        /// <summary>
        /// 行情配置
        /// </summary>
        private ConfigGroup quotationCol;
        /// <summary>
        /// Becomes null when ChangeColumnHeader or SetConfigGroupByMenuId finds no group with the
        /// requested name, and the export methods dereference it without a check.
        /// </summary>
        public ConfigGroup QuotationCol
        {
            get { return quotationCol; }
            set { quotationCol = value; }
        }

        /// <summary>
        /// 自选页签数据
        /// </summary>
        public ObservableCollection<string> OptionalTabItems
        {
            get { return GetValue<ObservableCollection<string>>(() => OptionalTabItems); }
            set { SetValue<ObservableCollection<string>>(() => OptionalTabItems, value); }
        }

        /// <summary>
        ///页签高度
        /// </summary>
        public double TabItemHeight
        {
            get { return GetValue<double>(() => TabItemHeight); }
            set { SetValue<double>(() => TabItemHeight, value); }
        }

        /// <summary>
        /// tabcontrol高度
        /// </summary>
        public double TabcontrolHeight
        {
            get { return GetValue<double>(() => TabcontrolHeight); }
            set { SetValue<double>(() => TabcontrolHeight, value); }
        }

        /// <summary>
        /// 快照行情数据
        /// eg：沪深A股、深市A股 
        /// </summary>
        public ConcurrentDictionary<string, ObservableCollection<Stock>> snapshotList = new ConcurrentDictionary<string, ObservableCollection<Stock>>();

        /// <summary>
        /// 快照行情数据
        /// eg：科创板、精选层A股 
        /// </summary>
        public ConcurrentDictionary<string, ObservableCollection<Stock>> marketStockList = new ConcurrentDictionary<string, ObservableCollection<Stock>>();

        /// <summary>
        /// Holds the market descriptors from SnapShotCaches.AllmarketList whose FinanceMic is a
        /// selected market code; GetMarketCode searches it by FinanceName.
        /// </summary>
        public List<MarketInfo> marketList = new List<MarketInfo>();

        /// <summary>
        /// 板块数据
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> plateDic = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 配置菜单代码
        /// </summary>
        private int menuId;
        public int MenuId
        {
            get { return menuId; }
            set { menuId = value; }
        }

        /// <summary>
        /// 自选板块中字符串"我的板块"
        /// </summary>
        private string strOptPlateMange;
        public string str_optPlateManage
        {
            get { return strOptPlateMange; }
            set { strOptPlateMange = value; }
        }

        /// <summary>
        /// 市场列表
        /// </summary>
        public List<string> MarketList = new List<string>();

        /// <summary>
        /// The plate-management label is loaded before the tab list is built, because
        /// GetOptionalTabItems appends that label as a tab.
        /// </summary>
        public QuotationGridViewModel()
        {
            str_optPlateManage = XMLForTxtHelper.GetMainContent("OptionalPlatrMange", "StrMyPlate");
            GetOptionalTabItems();
        }

        /// <summary>
        /// 初始化页签数据
        /// </summary>
        public void GetOptionalTabItems()
        {
            // The tabs are the keys of Database.OptionStockList, with the plate-management label
            // added as the last tab; calling this again replaces the collection instead of adding
            // to it.
            OptionalTabItems = new ObservableCollection<string>(Database.OptionStockList.Keys);
            OptionalTabItems.Add(str_optPlateManage);
          
        }

        /// <summary>
        /// 初始化行情数据
        /// </summary>
        /// <param name="MenuId"></param>
        public void InitialQuotationData(int MenuId)
        {
            // Keeps the MarketBelong entries for this menu id, but the value 11116 takes every
            // entry regardless of menu.
            var marketBelongCols = from q in XmlGrobal.marketBelongList
                                    where q.MenuID == MenuId
                                    select q;
            if(MenuId== 11116)
            {
                marketBelongCols = from q in XmlGrobal.marketBelongList
                                  select q;
            }

            MarketList.Clear();
            foreach (MarketBelong mb in marketBelongCols)
            {
                MarketList.Add(mb.MarketCode);
            }

            //初始化行情数据
            marketStockList.Clear();
            snapshotList.Clear();

            marketList.Clear();
            plateDic.Clear();
            // Database.AllStockList stays empty from here until the loop below refills it from the
            // newly selected markets.
            Database.AllStockList.Clear();
            foreach (var sbtype in MarketList)
            {
                // The cache's collection instance itself is stored, so later changes to it in the
                // cache show up here as well.
                if (SnapShotCaches.Instance.AllmarketStockList.ContainsKey(sbtype))
                {
                    marketStockList.TryAdd(sbtype, SnapShotCaches.Instance.AllmarketStockList[sbtype]);
                }
              
                if (SnapShotCaches.Instance.AllplateDic.ContainsKey(sbtype))
                {
                    // Each plate code listed under the market must also be a key of
                    // AllsnapshotList, or the indexer throws KeyNotFoundException; a plate code
                    // already added from an earlier market keeps its first entry because TryAdd
                    // ignores the repeat.
                    foreach (var list in SnapShotCaches.Instance.AllplateDic[sbtype])
                    {
                        snapshotList.TryAdd(list.Key, SnapShotCaches.Instance.AllsnapshotList[list.Key]);
                    }
                }
            }

            // Flattens only the market lists, not the plate snapshots, into Database.AllStockList;
            // for example, markets holding 3 and 5 stocks give 8 entries.
            foreach (var market in marketStockList)
            {
                foreach (var list in market.Value)
                {
                    Database.AllStockList.Add(list);
                }
            }

            // The result keeps the order of AllmarketList, not the order of MarketList.
            SnapShotCaches.Instance.AllmarketList.ForEach(q =>
            {
                if(MarketList.Contains(q.FinanceMic))
                {
                    marketList.Add(q);
                }
            });

            // plateDic maps a market code to a dictionary of plate code to plate name, and it
            // shares each inner dictionary with the cache.
            foreach (var dic in SnapShotCaches.Instance.AllplateDic)
            {
                if (MarketList.Contains(dic.Key))
                {
                    plateDic.Add(dic.Key, dic.Value);
                }
            }
        }

        /// <summary>
        /// 初始化当前行情数据源
        /// </summary>
        public void SetCurrentSourceData()
        {
            // Publishes references, so this must run after InitialQuotationData; a later
            // InitialQuotationData call clears these same instances and therefore also empties
            // what the cache holds.
            SnapShotCaches.Instance.MarketList = MarketList;
            SnapShotCaches.Instance.m_marketStockList = marketStockList;
            SnapShotCaches.Instance.m_snapshotList = snapshotList;
            SnapShotCaches.Instance.m_marketList = marketList;
            SnapShotCaches.Instance.m_plateDic = plateDic;

            // Rebuilds Database.AllStockList the same way InitialQuotationData does, so it matches
            // the market lists just published.
            Database.AllStockList.Clear();

            foreach(var list in marketStockList)
            {
                foreach(var item in list.Value)
                {
                    Database.AllStockList.Add(item);
                }
            }
        }

        /// <summary>
        /// 选择对应市场和指数的股票
        /// </summary>
        /// <param name="typeName">指数名称</param>
        /// <param name="typeCode">指数代码</param>
        /// <returns></returns>
        public List<Stock> SelectStockCodeList(string typeName,string typeCode = "")
        {
            List<Stock> stockCodeLists = new List<Stock>();

            //如果有指数代码让其优先匹配
            if (!string.IsNullOrEmpty(typeCode))
            {
                // A code is tried against the market lists first, then the plate snapshots, and
                // the result is a new list holding the same Stock objects; a code that matches
                // neither falls through to the name lookup.
                if (marketStockList.ContainsKey(typeCode))
                {
                    stockCodeLists = new List<Stock>(marketStockList[typeCode]);
                    return stockCodeLists;
                }
                else if (snapshotList.ContainsKey(typeCode))
                {
                    stockCodeLists = new List<Stock>(snapshotList[typeCode]);
                    return stockCodeLists;
                }
            }

            // typeName must not be null, since Equals is called on it. The "沪深全部" case
            // concatenates every plate snapshot whose key lacks "IndexCode", each sorted by
            // ProdCode descending, so a stock listed in several plates appears once per plate.
            if (typeName.Equals("沪深全部"))
            {
                stockCodeLists = new List<Stock>();

                foreach (var marketItem in snapshotList)
                {
                    string MarketKe = "IndexCode";
                    if (!marketItem.Key.Contains(MarketKe))
                    {
                        foreach (Stock item in marketItem.Value.OrderByDescending(p => p.ProdCode).ToList())
                        {
                            stockCodeLists.Add(item);
                        }
                    }
                }

            }
            else if (Database.OptionStockList.Keys.Contains(typeName))
            {
                stockCodeLists = new List<Stock>();
                // Optional lists are deep-copied with GlobalData.DeepCopyByXml, so callers can
                // edit the returned stocks without changing the stored optional list.
                foreach (var item in Database.OptionStockList[typeName])
                {
                    Stock newstock = COM.Model.GlobalData.DeepCopyByXml<Stock>(item);
                    stockCodeLists.Add(newstock);
                }
            }
            else
            {
                // Any other name is looked up as a market name, then as a plate name; an unknown
                // name yields an empty list.
                stockCodeLists = new List<Stock>(this.GetStocksByName(typeName));
            }

            return stockCodeLists;
        }

        /// <summary>
        /// 根据类型名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ObservableCollection<Stock> GetStocksByName(string name)
        {
            ObservableCollection<Stock> stocks = new ObservableCollection<Stock>();
            // A market name is checked before a plate name, so a plate that shares a market's name
            // is never reached. The result is the cached collection itself, or a new empty one if
            // neither name matches.
            string marketCode = this.GetMarketCode(name);
            if (!string.IsNullOrEmpty(marketCode))
            {
                stocks = GetStocksByCode(marketCode);
                return stocks;
            }

            string plateCode = this.GetPlateCode(name);
            if (!string.IsNullOrEmpty(plateCode))
            {
                stocks = GetStocksByCode(plateCode);
            }

            return stocks;
        }

        /// <summary>
        /// 根据指数名获取市场代码
        /// </summary>
        /// <param name="MarketName"></param>
        /// <returns></returns>
        public string GetMarketCode(string MarketName)
        {
            // Returns null, not an empty string, when no market has that FinanceName; the caller
            // tests the result with IsNullOrEmpty.
            return marketList.Where(q => q.FinanceName == MarketName).Select(q => q.FinanceMic).FirstOrDefault();
        }

        /// <summary>
        /// 根据板块名获取板块代码
        /// </summary>
        /// <param name="plateName"></param>
        /// <returns></returns>
        public string GetPlateCode(string plateName)
        {
            string plateCode = string.Empty;
            // The break leaves only the inner loop, so if several markets hold a plate with the
            // same name, the code from the market enumerated last wins; with no match the result
            // stays string.Empty.
            foreach (var list in plateDic)
            {
                foreach (var dic in list.Value)
                {
                    if (dic.Value == plateName)
                    {
                        plateCode = dic.Key;
                        break;
                    }
                }
            }
            return plateCode;
        }

        /// <summary>
        /// 根据模块代码reqCode(板块代码，市场代码)获取股票信息
        /// 返回对应该模块的股票信息
        /// </summary>
        /// <param name="MarketCode"></param>
        /// <returns></returns>
        public ObservableCollection<Stock> GetStocksByCode(String MarketCode)
        {
            ObservableCollection<Stock> stocks = new ObservableCollection<Stock>();
            // Returns the stored collection itself, so any change the caller makes reaches
            // marketStockList or snapshotList; an unknown code gets a fresh empty collection.
            if (marketStockList.Keys.Contains(MarketCode))
            {
                stocks = marketStockList[MarketCode];
            }
            else if (snapshotList.Keys.Contains(MarketCode))
            {
                stocks = snapshotList[MarketCode];
            }
            return stocks;
        }

        /// <summary>
        /// 换模板
        /// </summary>
        public void ChangeColumnHeader(string quotaTypeName)
        {
            // Sets QuotationCol to null when no group has this name.
            QuotationCol = XmlGrobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == quotaTypeName).FirstOrDefault();
        }

        /// <summary>
        /// 保存Excel
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sheetName"></param>
        /// <param name="stocksource"></param>
        public void SaveToExcel(string filePath, string sheetName, List<Stock> stocksource)
        {
            // The table is built on the calling thread, where QuotationCol is read; only the file
            // write runs on the worker.
            DataTable stockDataTable = GetSaveFileStocks(sheetName, stocksource);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, args) =>
            {
                //调用导出方法。成功返回空串，失败返回错误信息
                string finalSaveName = ExcelHelper.ExportToExcel(stockDataTable, filePath, 1);
                if (finalSaveName == string.Empty)
                {
                    // DoWork runs on a thread-pool thread, so the message boxes are posted to the
                    // WPF dispatcher with BeginInvoke.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        if (MessageBoxResult.Yes == HsMessageBox.Show(Application.Current.MainWindow, string.Format("Excel表格已保存至{0}中，是否立即浏览？", filePath), EirtConfig.MsgInfo, MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes))
                        {
                            try
                            {
                                // Opens the saved file with its shell-associated program only
                                // after the user answers Yes; if starting it fails, the error is
                                // logged and not shown to the user.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                            }
                            catch (Exception er)
                            {
                                UcfContext.LogError(er.Message);
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        // On failure, the text returned by the export is appended to the
                        // configured failure message.
                        HsMessageBox.Show(Application.Current.MainWindow, XmlGrobal.GB_MessageBoxDic["OutFileFailed"] + finalSaveName, EirtConfig.MsgInfo, MessageBoxButton.OK);
                    }));
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 获取导出的导出Table(带表头)
        /// </summary>
        /// <param name="sheetname"></param>
        /// <param name="stockDataSource"></param>
        /// <returns></returns>
        public DataTable GetSaveFileStocks(string sheetname, List<Stock> stockDataSource)
        {
            // Exports only the visible columns of the "Hq_Gridcols_StockCode" grid, keyed by
            // property name, and the header texts become the table's column titles.
            Dictionary<string, string> cols = GetQuotationCols(QuotationCol.GetDatagrid("Hq_Gridcols_StockCode").LstCols);

            List<List<string>> stocks = new List<List<string>>();
            for (int i = 0; i < stockDataSource.Count; i++)
            {
                Stock stock = stockDataSource[i];
                List<string> stocklist = new List<string>();
                foreach (KeyValuePair<string, string> col in cols)
                {
                    Type type = stock.GetType();
                    PropertyInfo property = type.GetProperty(col.Key);
                    string value = string.Empty;

                    // "Sn" is the 1-based position in stockDataSource; for example, the third
                    // stock gets "3".
                    if (col.Key.Equals("Sn"))
                    {
                        value = (i + 1).ToString();
                    }
                    else
                    {
                        // Every visible column name other than "Sn" must be a Stock property.
                        // Otherwise GetProperty returns null. A null value is written as an empty
                        // cell.
                        value = Convert.ToString(property.GetValue(stock, null));
                    }
                    // These five columns get "元" appended after conversion, so a LastPx that
                    // converts to "10.5" becomes "10.5元", and an empty value becomes just "元".
                    if (col.Key.Equals("LastPx") || col.Key.Equals("NChange") || col.Key.Equals("Profit") || col.Key.Equals("NSpeed") || col.Key.Equals("MoneyInOut"))
                    {
                        value += "元";
                    }
                    stocklist.Add(value);
                }
                stocks.Add(stocklist);
            }

            return ExcelHelper.ConvertToDataTable(stocks, sheetname, new List<string>(cols.Values));
        }
        /// <summary>
        /// 获取导出的导出股票（不带表头）
        /// </summary>
        /// <param name="stockDataSource"></param>
        /// <returns></returns>
        public  List<List<string>> GetSaveFileStocks(List<Stock> stockDataSource)
        {
            // Uses the same column selection as the overload above, but writes raw property text
            // with no row numbering and no unit suffix. Every visible column name, "Sn" included,
            // must therefore be a Stock property, or property is null and GetValue throws.
            Dictionary<string, string> cols = GetQuotationCols(QuotationCol.GetDatagrid("Hq_Gridcols_StockCode").LstCols);

            List<List<string>> stocks = new List<List<string>>();
            
            foreach (Stock  stock in stockDataSource)
            {
                List<string> stocklist = new List<string>();
                foreach (KeyValuePair<string, string> col in cols)
                {
                    Type type = stock.GetType();
                    PropertyInfo property = type.GetProperty(col.Key);
                    string value = Convert.ToString(property.GetValue(stock, null));
                    stocklist.Add(value);
                }
                stocks.Add(stocklist);
            }

            return stocks;
        }
        /// <summary>
        /// 根据配置获取字典
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            Dictionary<string, string> cols = new Dictionary<string, string>();
            foreach (var item in columns)
            {
                // Hidden columns are dropped, and two visible columns with the same Name make
                // Dictionary.Add throw ArgumentException.
                if (item.Vis)
                {
                    cols.Add(item.Name, item.Header);
                }
            }
            return cols;
        }

        /// <summary>
        /// 根据MenuId设置Configgroup
        /// </summary>
        /// <param name="menuId"></param>
        public void SetConfigGroupByMenuId(int menuId)
        {
            // Maps four menu ids to column groups by name. Any other id leaves QuotationCol
            // unchanged, and a group name with no match sets it to null.
            switch (menuId)
            {
                case 11111:
                    QuotationCol = XmlGrobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "Hq_Gridcols_StockA").FirstOrDefault();
                    break;
                case 11112:
                    QuotationCol = XmlGrobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "Hq_Gridcols_Share").FirstOrDefault();
                    break;
                case 11113:
                    QuotationCol = XmlGrobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "Hq_Gridcols_IndexCode").FirstOrDefault();
                    break;
                case 11114:
                    QuotationCol = XmlGrobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "Hq_Gridcols_PlateInfo").FirstOrDefault();
                    break;
                default:
                    break;
            }

        }

    }
}
