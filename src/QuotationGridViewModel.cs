/*
 * Builds the quotation grid's data for one menu from the shared SnapShotCaches.
 * InitialQuotationData picks the markets tied to a menu id and copies the matching market and
 * plate stock collections into this object's dictionaries. It then rebuilds Database.AllStockList
 * and remaps the optional stocks. SetCurrentSourceData hands those same instances back to the
 * cache. The lookup methods turn a market name, plate name or code into stock rows, trying markets
 * before plates. QuotationCol must be set by ChangeColumnHeader or SetConfigGroupByMenuId before
 * export, because its visible columns pick the stock properties read by reflection for the Excel
 * file.
 */
using COM.Model;
using COM.Util;
using COM.XmlOperate;
using DB.Database;
using H5SDK.Connection;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Core;
using Hundsun.Framework.H5Common;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace H5SDK.QuotaModule
{
    public class QuotationGridViewModel : ViewModelBase
    {
        #region attribute

        /// <summary>
        /// 行情表格列设置 
        /// </summary>
        private ConfigGroup quotationCol;

        /// <summary>
        /// 获取设置的行情表格列
        /// </summary>
        public ConfigGroup QuotationCol
        {
            // The accessors only read and store the field; unlike the GetValue/SetValue properties
            // below, they make no base-class call.
            get { return quotationCol; }
            set { quotationCol = value; }
        }

        /// <summary>
        /// InitialQuotationData and SetConfigGroupByMenuId take their own menu id argument; inside
        /// InitialQuotationData the parameter has this same name and hides this property.
        /// </summary>
        public int MenuId { get; set; }

        
        /// <summary>
        /// 自选 公共
        /// </summary>
        public string str_optPlateManage { get; set; }

        /// <summary>
        /// Filled by GetOptionalTabItems: one entry per key of Database.OptionStockList, then the
        /// management entry last.
        /// </summary>
        public ObservableCollection<string> OptionalTabItems
        {
            get { return GetValue(() => OptionalTabItems); }
            set { SetValue(() => OptionalTabItems, value); }
        }

        public double TabItemHeight
        {
            get { return GetValue(() => TabItemHeight); }
            set { SetValue(() => TabItemHeight, value); }
        }
        public double TabcontrolHeight
        {
            get { return GetValue(() => TabcontrolHeight); }
            set { SetValue(() => TabcontrolHeight, value); }
        }

        #endregion
        /// <summary>
        /// 市场股票列表 key为市场名字  
        /// 板块股票列表 key为板块代码
        /// stocks为股票集合
        /// </summary>
        public ConcurrentDictionary<string,ObservableCollection<CCERStock>> snapshotList = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();
        /// <summary>
        /// Keyed by market code, while snapshotList is keyed by plate code. Values are the cache's
        /// own collection instances, not copies, so changes to a collection show up in
        /// SnapShotCaches too.
        /// </summary>
        public ConcurrentDictionary<string, ObservableCollection<CCERStock>> marketStockList = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();
        /// <summary>
        /// 市场信息列表 
        /// </summary> 
        public List<MarketInfo> marketList = new List<MarketInfo>();
        /// <summary>
        /// 板块列表 key 市场代码,dictionary为当前市场下的板块字典
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> plateDic = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// 当前市场代码集合
        /// </summary>
        public List<string> MarketList = new List<string>();

        /// <summary>
        /// Database.OptionStockList must already be loaded, because the tab list is built here at
        /// construction.
        /// </summary>
        public QuotationGridViewModel()
        {
            //自选和对照
            str_optPlateManage = XMLForTxtHelper.GetMainContent("MainDisplay/MarketUc/ColSet/Display", "OptPlateMange");
            GetOptionalTabItems();
        }

        //菜单自选
        public void GetOptionalTabItems()
        {
            // Tab order follows the dictionary's key enumeration. The management entry is appended
            // afterwards, so it always sits last.
            OptionalTabItems = new ObservableCollection<string>(Database.OptionStockList.Keys.ToList());
            OptionalTabItems.Add("自选板块管理");
        }

        /// <summary>
        /// 初始化自选表格数据
        /// </summary>
        public void InitialQuotationData(int MenuId)
        {
            // Menu id 11116 takes every entry of marketBelongList; any other id keeps only entries
            // whose MenuID equals it.
            IEnumerable<MarketBelong> marketBelongs;
            if (MenuId == 11116)
            {
                marketBelongs = XmlGlobal.marketBelongList;
            }
            else
            {
                marketBelongs = XmlGlobal.marketBelongList.Where(q => q.MenuID == MenuId);
            }

            // These collections are cleared in place rather than replaced. After
            // SetCurrentSourceData, SnapShotCaches holds references to these same instances, so
            // clearing here also empties what the cache was given.
            MarketList.Clear();
            foreach (var x in marketBelongs)
            {
                MarketList.Add(x.MarketCode);
            }

            marketStockList.Clear();
            snapshotList.Clear();
            marketList.Clear();
            plateDic.Clear();
            Database.AllStockList.Clear();
            foreach (var x in MarketList)
            {
                // A market code with no cached stock list or plate list is skipped without error.
                if (SnapShotCaches.Instance.AllmarketStockList.ContainsKey(x))
                {
                    marketStockList.TryAdd(x, SnapShotCaches.Instance.AllmarketStockList[x]);
                }
                if (SnapShotCaches.Instance.AllplateDic.ContainsKey(x))
                {
                    foreach (var y in SnapShotCaches.Instance.AllplateDic[x])
                    {
                        // Precondition: every plate code listed in AllplateDic for a selected
                        // market needs an entry in AllsnapshotList, or the indexer throws. If two
                        // markets list the same plate code, TryAdd keeps the first.
                        snapshotList.TryAdd(y.Key, SnapShotCaches.Instance.AllsnapshotList[y.Key]);
                    }
                }

            }
            // AllStockList holds stocks from the market lists only, never from the plate lists.
            // For example, two markets of 3 and 5 stocks give 8 entries.
            foreach (var y in marketStockList)
            {
                foreach (var s in y.Value)
                {
                    Database.AllStockList.Add(s);
                }
            }
            // Keeps the cache's market order and filters on FinanceMic, which GetMarketCode later
            // returns as the code.
            SnapShotCaches.Instance.AllmarketList.ForEach(q =>
            {
                if (MarketList.Contains(q.FinanceMic))
                {
                    marketList.Add(q);
                }
            });
            foreach (var x in SnapShotCaches.Instance.AllplateDic)
            {
                if (MarketList.Contains(x.Key))
                {
                    plateDic.Add(x.Key, x.Value);
                }
            }

            // 重新建立自选股 Key 映射，保证与 AllStockList 中对应的引用一致
            OptionalStockRemapper.RemapOptionalStockRefs();
        }

        //向数据缓存共享当前数据
        public void SetCurrentSourceData()
        {
            // Hands over references, not copies. A later InitialQuotationData call clears these
            // shared objects before refilling them.
            SnapShotCaches.Instance.MarketList = MarketList;
            SnapShotCaches.Instance.m_marketStockList = marketStockList;
            SnapShotCaches.Instance.m_snapshotList = snapshotList;
            SnapShotCaches.Instance.m_marketList = marketList;
            SnapShotCaches.Instance.m_plateDic = plateDic;
            // AllStockList is rebuilt the same way as in InitialQuotationData, so the
            // optional-stock remap below sees the current market stocks.
            Database.AllStockList.Clear();
            foreach (var x in marketStockList)
            {
                foreach (var s in x.Value)
                {
                    Database.AllStockList.Add(s);
                }
            }

            // 更新 AllStockList 后，重新建立自选股与 AllStockList 的引用映射，保证引用一致
            OptionalStockRemapper.RemapOptionalStockRefs();
        }

        /// <summary>
        /// 根据市场名字或者是板块名选择相应的股票代码
        /// </summary>
        public List<CCERStock> SelectStockCodeList(string typeName, string typeCode = "")
        {
            // A non-empty typeCode is tried first as a market code, then as a plate code. If it
            // matches neither, lookup falls through to typeName. Rows in the returned list are the
            // shared CCERStock objects, except rows from optional plates, which are copies.
            List<CCERStock> stockList = new List<CCERStock>();
            if (!string.IsNullOrEmpty(typeCode))
            {
                if (marketStockList.ContainsKey(typeCode))
                {
                    stockList = new List<CCERStock>(marketStockList[typeCode]);
                    return stockList;
                }
                else if (snapshotList.ContainsKey(typeCode))//概念板块
                {
                    stockList = new List<CCERStock>(snapshotList[typeCode]);
                    return stockList;
                }
            }
            // Joins every plate list whose key lacks "INDEX", sorting only within each plate, by
            // ProdCode descending. Plate A with codes 1,3 and plate B with code 2 give 3,1,2. A
            // stock in two plates appears twice, and market lists are not used.
            if (typeName.Equals("ALL"))//全部市场
            {
                stockList = new List<CCERStock>();
                foreach (var x in snapshotList)
                {
                    if (!x.Key.Contains("INDEX"))
                    {
                        foreach (var q in x.Value.OrderByDescending(p => p.ProdCode).ToList())
                        {
                            stockList.Add(q);
                        }
                    }
                }
            }
            else if (Database.OptionStockList.Keys.Contains(typeName))//自选板块
            {
                //不可修改此处
                stockList = new List<CCERStock>();
                // Each row is deep-copied through XML, so edits to the returned rows leave the
                // entries in Database.OptionStockList untouched.
                foreach (var item in Database.OptionStockList[typeName])
                {
                    stockList.Add(GlobalData.DeepCopyByXml<CCERStock>(item));
                }
            }
            else//市场板块
            {
                // Any name that is not "ALL" and not an optional plate is resolved as a market
                // name, then as a plate name; an unknown name yields an empty list.
                stockList = new List<CCERStock>(GetStocksByName(typeName));
            }
            return stockList;
        }
        //获取指定市场的表格集合
        public ObservableCollection<CCERStock> GetStocksByName(string name)
        {
            // Market names are checked first, so a market and a plate with the same name resolve
            // to the market.
            ObservableCollection<CCERStock> collection = new ObservableCollection<CCERStock>();
            string code = GetMarketCode(name);
            if (!string.IsNullOrEmpty(code))//这是个市场
            {
                collection = GetStocksByCode(code);
                return collection;
            }
            //这是个板块 
            string plate = GetPlateCode(name);
            if (!string.IsNullOrEmpty(plate))
            {
                collection = GetStocksByCode(plate);
            }
            return collection;
        }
        //根据市场名字获取市场代码
        public string GetMarketCode(string MarketName)
        {
            // Returns null when no market has this FinanceName; callers test with IsNullOrEmpty.
            return marketList.Where(q => q.FinanceName == MarketName).Select(q => q.FinanceMic).FirstOrDefault();

        }
        //根据板块名字获取板块代码
        public string GetPlateCode(string plateName)
        {
            // The break only leaves the inner loop. Scanning goes on through later markets, so the
            // last matching market wins. If two markets both hold a plate named X, with codes P1
            // then P2, the result is P2. An empty string means no match.
            string plateCode = string.Empty;
            foreach (var x in plateDic)
            {
                foreach (var y in x.Value)
                {
                    if (y.Value == plateName)
                    {
                        plateCode = y.Key;
                        break;
                    }
                }
            }
            return plateCode;
        }
        //根据市场代码获取市场集合
        public ObservableCollection<CCERStock> GetStocksByCode(string MarketCode)
        {
            ObservableCollection<CCERStock> collection = new ObservableCollection<CCERStock>();
            // Returns the stored collection itself, so changes made by the caller reach
            // marketStockList or snapshotList. An unknown code gets a new empty collection.
            if (marketStockList.Keys.Contains(MarketCode))
            {
                collection = marketStockList[MarketCode];
            }
            else if (snapshotList.Keys.Contains(MarketCode))
            {
                collection = snapshotList[MarketCode];
            }
            return collection;

        }
        public void ChangeColumnHeader(string quotaTypeName)
        {
            // If no group has this name, QuotationCol becomes null and both export methods then
            // fail at QuotationCol.GetDatagrid.
            QuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == quotaTypeName).FirstOrDefault<ConfigGroup>();
        }

        public void SaveToExcel(string filePath, string sheetName, List<Stock> stocksource)
        {
            // The DataTable, including all reflection over the stocks, is built on the calling
            // thread; only the file write runs on the worker.
            DataTable datatable = GetSaveFileStocks(sheetName, stocksource);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (_, __) => { 
               
                // An empty string means success. Any other text is appended to the failure message
                // shown below.
                string result = ExcelHelper.ExportToExcel(datatable, filePath, 1);
                if (result == string.Empty)
                {
                    // DoWork runs off the UI thread, so both message boxes are posted to the
                    // application dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //保存成功，询问用户是否打开
                        var msgR = HsMessageBox.Show(Application.Current.MainWindow, string.Format("已保存至{0}\r\n是否立即打开？", filePath), CBGEXConfig.MsgInfo, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.Yes);
                        if (msgR == System.Windows.MessageBoxResult.Yes)
                        {
                            try
                            {
                                //打开
                                System.Diagnostics.Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                            }
                            catch (Exception ex)
                            {
                                // A failure to open the saved file is only logged; the user sees
                                // no message.
                                UcfContext.LogError(ex.Message, null);
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //保存失败，
                        HsMessageBox.Show(Application.Current.MainWindow, XmlGlobal.GB_MessageBoxDic["ImportFail"] + result, CBGEXConfig.MsgInfo, System.Windows.MessageBoxButton.OK);
                    }));
                }
            };
            worker.RunWorkerAsync();
           }

        /// <summary>
        /// 获取存储Excel的DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetSaveFileStocks(string sheetname, List<Stock> stockDataSource)
        {
            // Columns come from the "ssDataGrid" grid of QuotationCol. Row values and headers
            // (qtCol.Values) come from the same dictionary enumeration, so each header lines up
            // with its values.
            Dictionary<string, string> qtCol = GetQuotationCols(QuotationCol.GetDatagrid("ssDataGrid").LstCols);
            List<List<string>> strList = new List<List<string>>();
            for (int i = 0; i < stockDataSource.Count; i++)
            {
                Stock _Stock = stockDataSource[i];
                List<string> valueList = new List<string>();
                foreach (var x in qtCol)
                {
                    // The property is looked up on each row's runtime type. For the "Order" column
                    // the lookup result is not used.
                    var _property = _Stock.GetType().GetProperty(x.Key);
                    string value = string.Empty;
                    if (x.Key.Equals("Order"))
                    {
                        // Order is the 1-based row position: the third stock in the list gets "3".
                        value = (i + 1).ToString();
                    }
                    else
                    {
                        // Every other visible column name must be a public property of the stock's
                        // runtime type. A null value is written as an empty cell.
                        value = Convert.ToString(_property.GetValue(_Stock, null));
                    }

                    // These five columns get a literal "%" after their text, so "1.25" becomes
                    // "1.25%" and a null value becomes "%".
                    if (x.Key.Equals("PxChangeRate") || x.Key.Equals("TurnOverRatio") || x.Key.Equals("Amplitude") || x.Key.Equals("PeRate") || x.Key.Equals("EntrustRate"))
                    {
                        value += "%";
                    }
                    valueList.Add(value);
                }
                strList.Add(valueList);
            }
            return ExcelHelper.ConvertToDataTable(strList, sheetname, new List<string>(qtCol.Values));
        }
        //保存表格转Excel表格
        public List<List<string>> GetSaveFileStocks(List<Stock> stockDataSource)
        {
            // This overload writes neither row numbers nor "%" suffixes. An "Order" column is read
            // like any other column, so the stock type needs a property with that name.
            Dictionary<string, string> qtCol = GetQuotationCols(QuotationCol.GetDatagrid("ssDataGrid").LstCols);
            List<List<string>> strList = new List<List<string>>();
            foreach (var _Stock in stockDataSource)
            {
                List<string> valueList = new List<string>();
                foreach (var x in qtCol)
                {
                    var _property = _Stock.GetType().GetProperty(x.Key);

                    string value = Convert.ToString(_property.GetValue(_Stock, null));

                    valueList.Add(value);
                }
                strList.Add(valueList);
            }
            return strList;
        }
        /// <summary>
        /// 获取绑定的表格列名
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetQuotationCols(List<ConfigCol> columns)
        {
            // Hidden columns are dropped. Two visible columns with the same Name make
            // Dictionary.Add throw.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var col in columns)
            {
                if (col.Vis)
                {
                    dic.Add(col.Name, col.Header);
                }
            }
            return dic;
        }

        /// <summary>
        /// 根据菜单编号获取列设置
        /// </summary>
        /// <param name="menuId"></param>
        public void SetConfigGroupByMenuId(int menuId)
        {
            // Menu ids not listed here leave QuotationCol unchanged. A listed id whose group name
            // is missing from LstGroup sets it to null.
            switch (menuId)
            {
                case 11111://买卖价格
                    QuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "SaleDatagrid").FirstOrDefault<ConfigGroup>();
                    break;
                case 11112://连续竞价
                    QuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "ContinuDatagrid").FirstOrDefault<ConfigGroup>();
                    break;
                case 11113://盘中交易（间断交易）
                    QuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "DisContinuDatagrid").FirstOrDefault<ConfigGroup>();
                    break;
                case 11114://上下市
                    QuotationCol = XmlGlobal.HqDatagridHelper.LstGroup.Where(q => q.GroupName == "HangDelistDatagrid").FirstOrDefault<ConfigGroup>();
                    break;

            }
        }
    }
}
