/*
 * Builds and tunes the columns of a WPF market-quote DataGrid from configured field names. It also
 * tracks the selected stock and works out the row and horizontal scroll positions used for paging
 * and keyboard scrolling. InitDisplayColumns turns each ConfigCol into a column keyed by its field
 * name. Header styles and cell templates are found by the naming rule name + "_head" and "cell_" +
 * name. SetDatagridColumnColor and SetDatagridConvert then adjust text columns by the same field
 * names. ChangeQuoteStock writes the selected row's stock into the shared Database.QuoteStock.
 * GetRowData and MoveColumn read ActualHeight and ActualWidth, so their results only mean
 * something after the grid has been laid out. MoveColumn first orders a copy of the columns with
 * orderColumnSort, then turns a scroll ratio into a horizontal offset.
 */
using COM.Model;
using COM.Model.Define;
using COM.XmlOperate;
using DB.Database;
using EIRT.Controls;
using EIRT.Controls.Converter;
using H5SDK.Connection;
using HSUCF.WPF.Controls;
using HSUCF.WPF.MVVMLight;
using Alnonex.Framework.H5Common;
using Alnonex.Framework.H5Common.Utility;
using Alnonex.Framework.H5Service.ExpServices;
using Alnonex.Framework.H5Service.PluginConfig.XmlService.KeyMapService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using H5SDK.QuotaModule.Enum;

namespace H5SDK.QuotaModule.Base
{
    /// <summary>
    /// 表格基类，行情的行表格都可以加载
    /// </summary>
    public class MarketDatagridBase : UserControl
    {
        /// <summary>
        /// Shared by every instance. It is built once in the static constructor and used as the
        /// ElementStyle of the order column, so changing it affects all grids.
        /// </summary>
        static Style aCellStyle;
        static MarketDatagridBase()
        {
            aCellStyle = new Style();
            // The setter value is a DynamicResourceExtension rather than a brush, so the text
            // foreground is looked up by the Market_foreColor key when applied and follows later
            // changes to that resource.
            Setter setter = new Setter(DataGridTextColumn.ForegroundProperty, new DynamicResourceExtension(ResourceKey.Market_foreColor) );
            aCellStyle.Setters.Add(setter);
        }
        #region 初始化columns到表格
        /// <summary>
        /// 根据配置的columns动态生成datagrid的列
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public Dictionary<string, DataGridColumn> InitDisplayColumns(List<ConfigCol> columns)
        {
            // Keyed by configCol.Name. Dictionary.Add throws ArgumentException if the same name
            // appears twice in columns. Names that match no case below are skipped, so the result
            // can hold fewer entries than columns.
            Dictionary<string, DataGridColumn> PDisplayColumns = new Dictionary<string, DataGridColumn>();

            foreach (var configCol in columns)
            {
                // A configured width of 0 means "use the default": Width 0 gives 70, and Width 90
                // stays 90. The MinWidth and MaxWidth set in each case still bound the displayed
                // width, so the order column shows 40 whatever is configured.
                double width = configCol.Width == 0 ? 70 : configCol.Width;
                // Each case sets its own MinWidth, MaxWidth, sortability and cell style. Any field
                // name not listed here gets no column at all.
                switch (configCol.Name)
                {
                    case MarketFieldName.STOCK_ORDER:
                        // The order column is the only text column. It binds straight to the field
                        // by name and uses the shared static style for its text, while the others
                        // are template columns. MinWidth and MaxWidth are both 40, which pins its
                        // width.
                        DataGridTextColumn orderCol = new DataGridTextColumn();
                        orderCol.Width = width;
                        orderCol.ElementStyle = aCellStyle;
                        orderCol.Header = configCol.Header;
                        orderCol.SortMemberPath = configCol.Name;
                        orderCol.MinWidth = 40;
                        orderCol.MaxWidth = 40;
                        // FrameworkElement.FindResource throws when the key is missing. Every
                        // configured name handled here therefore needs a "<name>_head" style
                        // reachable from this control, or building the columns fails.
                        // Application.Current.FindResource below throws the same way for an
                        // application-level key.
                        orderCol.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        orderCol.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        orderCol.Binding = new Binding(configCol.Name);
                        PDisplayColumns.Add(configCol.Name, orderCol);
                        break;
                    case MarketFieldName.STOCK_CODENAME://名称
                        // The name column is a sortable template column limited to 80–100 wide. It
                        // uses the codeName_cell style instead of the percentage style the numeric
                        // columns use.
                        DataGridTemplateColumn codeNameCol = new DataGridTemplateColumn();
                        codeNameCol.CanUserSort = true;
                        codeNameCol.Header = configCol.Header;
                        codeNameCol.Width = width;
                        codeNameCol.MinWidth = 80;
                        codeNameCol.MaxWidth = 100;
                        codeNameCol.SortMemberPath = configCol.Name;
                        codeNameCol.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        // The cell template key is "cell_" plus the field name. A missing template
                        // throws just like a missing header style.
                        codeNameCol.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        codeNameCol.CellStyle = Application.Current.FindResource("codeName_cell") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, codeNameCol);
                       
                        break;
                    case MarketFieldName.STOCK_CODE:
                        // Code column: CanUserSort is false, so clicking its header does not sort
                        // even though SortMemberPath is set. MoveColumn treats this column as
                        // fixed by matching that SortMemberPath.
                        DataGridTemplateColumn dgtcIncrease = new DataGridTemplateColumn();
                        dgtcIncrease.CanUserSort = false;               
                        dgtcIncrease.MinWidth = 70;
                        dgtcIncrease.MaxWidth = 400;
                        dgtcIncrease.Width = width;
                        dgtcIncrease.Header = configCol.Header;
                        dgtcIncrease.SortMemberPath = configCol.Name;
                        dgtcIncrease.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcIncrease.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcIncrease.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcIncrease);
                        break;
                    case MarketFieldName.STOCK_NAME:
                        // Name column: not user-sortable, 50–400 wide, codeName_cell style.
                        // MoveColumn uses its position to find the first scrolling column.
                        DataGridTemplateColumn dgtcTimeVal = new DataGridTemplateColumn();
                        dgtcTimeVal.CanUserSort = false;
                        
                        dgtcTimeVal.Header=configCol.Header;
                        dgtcTimeVal.SortMemberPath = configCol.Name;
                        dgtcTimeVal.Width = width;
                        dgtcTimeVal.MinWidth = 50;
                        dgtcTimeVal.MaxWidth = 400;                        
                        dgtcTimeVal.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcTimeVal.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcTimeVal.CellStyle = Application.Current.FindResource("codeName_cell") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcTimeVal);
                        break;
                    // Score column: same shape as the shared numeric block at the end of the
                    // switch, with a 40–140 width range and user sorting on.
                    case MarketFieldName.MARKET_SCORE:
                        DataGridTemplateColumn dgtcScore = new DataGridTemplateColumn();
                       
                        dgtcScore.Header = configCol.Header;
                        dgtcScore.SortMemberPath = configCol.Name;
                        dgtcScore.Width = width ; 
                        dgtcScore.MinWidth = 40;
                        dgtcScore.MaxWidth = 140;
                        dgtcScore.CanUserSort = true;
                        dgtcScore.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcScore.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcScore.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcScore);
                        break;
                    // Identical to the shared numeric block except MinWidth is 30 instead of 40.
                    case MarketFieldName.STOCK_NEW:
                        DataGridTemplateColumn dgtcNew = new DataGridTemplateColumn();
                        
                        dgtcNew.Width =  width; 
                        dgtcNew.MinWidth = 30;
                        dgtcNew.MaxWidth = 140;
                        dgtcNew.Header = configCol.Header;
                        dgtcNew.CanUserSort = true;
                        dgtcNew.SortMemberPath = configCol.Name;
                        dgtcNew.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcNew.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcNew.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcNew);
                        break;
                    // This case and the dedicated cases below, up to the open-interest change
                    // column, configure exactly what the shared block at the end does. Each has
                    // its own column variable.
                    case MarketFieldName.STOCK_CHANGE:
                        DataGridTemplateColumn dgtcChange = new DataGridTemplateColumn();
                        dgtcChange.Width =  width; 
                        dgtcChange.MinWidth = 40;
                        dgtcChange.MaxWidth = 140;
                        dgtcChange.Header = configCol.Header;
                        dgtcChange.CanUserSort = true;
                        dgtcChange.SortMemberPath = configCol.Name;
                        dgtcChange.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcChange.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcChange.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcChange);
                        break;
                    case MarketFieldName.STOCK_VOL://现量
                        DataGridTemplateColumn dgtcVol = new DataGridTemplateColumn();
                        dgtcVol.Width =  width; 
                        dgtcVol.MinWidth = 40;
                        dgtcVol.MaxWidth = 140;
                        dgtcVol.Header = configCol.Header;
                        dgtcVol.CanUserSort = true;
                        dgtcVol.SortMemberPath = configCol.Name;
                        dgtcVol.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcVol.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcVol.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcVol);
                        break;               
                    case MarketFieldName.STOCK_AMOUNT://成交额
                        DataGridTemplateColumn dgtcAmount = new DataGridTemplateColumn();
                        dgtcAmount.Width =  width; 
                        dgtcAmount.MinWidth = 40;
                        dgtcAmount.MaxWidth = 140;
                        dgtcAmount.Header = configCol.Header;
                        dgtcAmount.CanUserSort = true;
                        dgtcAmount.SortMemberPath = configCol.Name;
                        dgtcAmount.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcAmount.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcAmount.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcAmount);
                    break;
                    case MarketFieldName.MARKET_BRIEFRATE://振幅
                        DataGridTemplateColumn dgtcBriefRate = new DataGridTemplateColumn();                        
                        dgtcBriefRate.Width =  width; 
                        dgtcBriefRate.MinWidth = 40;
                        dgtcBriefRate.MaxWidth = 140;
                        dgtcBriefRate.Header = configCol.Header;
                        dgtcBriefRate.CanUserSort = true;
                        dgtcBriefRate.SortMemberPath = configCol.Name;
                        dgtcBriefRate.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcBriefRate.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcBriefRate.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcBriefRate);
                      break;
                    case MarketFieldName.MARKET_OPENINTEREST:
                        DataGridTemplateColumn dgtcOpenInterest = new DataGridTemplateColumn();
                        
                        dgtcOpenInterest.Width = width; 
                        dgtcOpenInterest.MinWidth = 40;
                        dgtcOpenInterest.MaxWidth = 140;
                        dgtcOpenInterest.Header = configCol.Header;
                        dgtcOpenInterest.CanUserSort = true;
                        dgtcOpenInterest.SortMemberPath = configCol.Name;
                        dgtcOpenInterest.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcOpenInterest.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcOpenInterest.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcOpenInterest);
                        break;
                    case MarketFieldName.MARKET_PREOPENINTEREST:
                        DataGridTemplateColumn dgtcPreOpenInterest = new DataGridTemplateColumn();
                      
                        dgtcPreOpenInterest.Width = width; 
                        dgtcPreOpenInterest.MinWidth = 40;
                        dgtcPreOpenInterest.MaxWidth = 140;
                        dgtcPreOpenInterest.Header = configCol.Header;
                        dgtcPreOpenInterest.CanUserSort = true;
                        dgtcPreOpenInterest.SortMemberPath = configCol.Name;
                        dgtcPreOpenInterest.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcPreOpenInterest.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcPreOpenInterest.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcPreOpenInterest);
                        break;
                    case MarketFieldName.MARKET_OPENINTERESTDIFF://持仓变化
                        DataGridTemplateColumn dgtcOpenInterestDiff = new DataGridTemplateColumn();
                        
                        dgtcOpenInterestDiff.Width = width; 
                        dgtcOpenInterestDiff.MinWidth = 40;
                        dgtcOpenInterestDiff.MaxWidth = 140;
                        dgtcOpenInterestDiff.Header = configCol.Header;
                        dgtcOpenInterestDiff.CanUserSort = true;
                        dgtcOpenInterestDiff.SortMemberPath = configCol.Name;
                        dgtcOpenInterestDiff.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        dgtcOpenInterestDiff.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        dgtcOpenInterestDiff.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, dgtcOpenInterestDiff);
                        break;
                    // Every field in this fall-through group gets the same sortable template
                    // column, 40–140 wide, with the cell_style_percent_aver style. Adding a plain
                    // numeric field only needs a new case label here plus its "_head" and "cell_"
                    // resources.
                    case MarketFieldName.MARKET_SETTLEPRICE://结算价
                    case MarketFieldName.STOCK_HIGH://最高
                    case MarketFieldName.STOCK_LOW://最低
                    case MarketFieldName.STOCK_OPEN://今开
                    case MarketFieldName.STOCK_PRECLOSEPX://昨收
                    case MarketFieldName.MARKET_CHANGERATIO:
                    case MarketFieldName.MARKET_UPPR://涨停价
                    case MarketFieldName.MARKET_DOWNPR://跌停价
                    case MarketFieldName.STOCK_NEWORDER:
                    case MarketFieldName.STOCK_CLOSETIME:
                    case MarketFieldName.MARKET_PADTIME:
                    case MarketFieldName.STOCK_TIME:
                    case MarketFieldName.STOCK_HICVOL:
                    case MarketFieldName.MARKET_BUYTOTALVOL://委买量
                    case MarketFieldName.MARKET_SELLTOTALVOL://委卖量
                    case MarketFieldName.STOCK_CLOSE:
                    case MarketFieldName.MARKET_ENTRUSTDIFF:
                    case MarketFieldName.MARKET_DELTA:
                    case MarketFieldName.MARKET_STOCKRIGHT:
                    case MarketFieldName.MARKET_OPENINTERESTPERC:
                    case MarketFieldName.STOCK_PRICE:
                    case MarketFieldName.MARKET_INCREASEPERC:
                    case MarketFieldName.STOCK_HIGHHIT:
                    case MarketFieldName.MARKET_UPPX://涨停价
                    case MarketFieldName.MARKET_DOWNPX://跌停价
                    case MarketFieldName.MARKET_TIMEVAL:
                    case MarketFieldName.MARKET_WARRANTRIGHT:
                    case MarketFieldName.MARKET_NEWWARRANTINTOSTOCK:
                    case MarketFieldName.STOCK_INCREASE:
                    case MarketFieldName.MARKET_MONTHWARRANTINTOSTOCK:
                    case MarketFieldName.MARKET_THREEMONWARRANTINTOSTOCK:
                    case MarketFieldName.MARKET_SETTLEQTY://结算量
                    case MarketFieldName.STOCK_INNER://内盘
                    case MarketFieldName.STOCK_OUTER://外盘
                    case MarketFieldName.MARKET_OPENTICK:
                    case MarketFieldName.MARKET_CLOSETICK:
                    case MarketFieldName.MARKET_CLOSETODAYTICK:
                    case MarketFieldName.MARKET_SHORTOPENTICK:
                    case MarketFieldName.MARKET_SHORTCLOSETICK:
                    case MarketFieldName.MARKET_PREEQUIPRICE://均价
                    case MarketFieldName.MARKET_LESSTICK:
                    case MarketFieldName.MARKET_NEWWARRANTOR:
                        var item =new DataGridTemplateColumn();                        
                        item.Width = width; 
                        item.MinWidth = 40;
                        item.MaxWidth = 140;
                        item.Header = configCol.Header;
                        item.CanUserSort = true;
                        item.SortMemberPath = configCol.Name;
                        item.HeaderStyle = FindResource(configCol.Name + "_head") as System.Windows.Style;
                        item.CellTemplate = FindResource("cell_" + configCol.Name) as System.Windows.DataTemplate;
                        item.CellStyle = Application.Current.FindResource("cell_style_percent_aver") as System.Windows.Style;
                        PDisplayColumns.Add(configCol.Name, item);
                        break;
                }
            }
            // Only built columns are returned. The caller decides which to add to the grid and in
            // what order.
            return PDisplayColumns;
        }

        #endregion

        #region 校准表格样式

        /// <summary>
        /// 调整表格列的样式
        /// </summary>
        /// <param name="DGTC_TextColumn"></param>
        /// <param name="headerKey"></param>
        public void SetDatagridColumnColor(ref DataGridTextColumn DGTC_TextColumn, string headerKey)
        {           
            // The method sets Foreground from the field name. TryFindResource returns null for a
            // missing key, so a missing brush leaves the foreground null instead of throwing. The
            // brush found at call time is stored directly, so later resource changes do not reach
            // this column. Fields not listed keep their current Foreground.
            switch (headerKey)
            {
                // Volume- and count-style fields use the general market text color.
                case MarketFieldName.STOCK_HICVOL:
                case MarketFieldName.MARKET_ENTRUSTDIFF:
                case MarketFieldName.MARKET_DELTA:
                case MarketFieldName.MARKET_STOCKRIGHT:
                case MarketFieldName.MARKET_WARRANTRIGHT:
                case MarketFieldName.MARKET_NEWWARRANTINTOSTOCK:
                case MarketFieldName.MARKET_MONTHWARRANTINTOSTOCK:
                case MarketFieldName.MARKET_THREEMONWARRANTINTOSTOCK:
                case MarketFieldName.MARKET_SETTLEQTY://结算量
                case MarketFieldName.STOCK_INNER://内盘
                case MarketFieldName.STOCK_OUTER://外盘
                case MarketFieldName.MARKET_OPENTICK:
                case MarketFieldName.MARKET_CLOSETICK:
                case MarketFieldName.MARKET_CLOSETODAYTICK:
                case MarketFieldName.MARKET_SHORTOPENTICK:
                case MarketFieldName.MARKET_SHORTCLOSETICK:
                case MarketFieldName.MARKET_BUYTOTALVOL://委买量
                case MarketFieldName.MARKET_SELLTOTALVOL://委卖量
                case MarketFieldName.MARKET_LESSTICK:
                case MarketFieldName.MARKET_NEWWARRANTOR:
                    DGTC_TextColumn.Foreground = TryFindResource(ResourceKey.Market_foreColor) as System.Windows.Media.Brush;
                    break;
                // These two fields use the same price-increase brush as the price group further
                // down.
                case MarketFieldName.MARKET_TIMEVAL:
                case MarketFieldName.MARKET_PREEQUIPRICE://均价
                    DGTC_TextColumn.Foreground = TryFindResource(ResourceKey.Market_priceIncreaseUpColor) as System.Windows.Media.Brush;
                    break;
                case MarketFieldName.MARKET_UPPX://涨停价   
                    DGTC_TextColumn.Foreground = TryFindResource(ResourceKey.Market_upPriceColor) as System.Windows.Media.Brush;
                    break;
                case MarketFieldName.MARKET_DOWNPX://跌停价    
                    DGTC_TextColumn.Foreground = TryFindResource(ResourceKey.Market_DownPriceColor) as System.Windows.Media.Brush;
                    break;
                // The price group shares the price-increase brush with the time-value and
                // average-price fields above.
                case MarketFieldName.STOCK_CLOSE:
                case MarketFieldName.MARKET_OPENINTERESTPERC:
                case MarketFieldName.STOCK_PRICE://价格               
                case MarketFieldName.MARKET_INCREASEPERC://涨幅
                case MarketFieldName.STOCK_HIGHHIT:
                case MarketFieldName.STOCK_INCREASE://涨跌
                    DGTC_TextColumn.Foreground = TryFindResource(ResourceKey.Market_priceIncreaseUpColor) as System.Windows.Media.Brush;
                    break;
            }
        }

        /// <summary>
        /// 根据字段设置列绑定的转换器
        /// </summary>
        /// <param name="DGTC_TextColumn"></param>
        /// <param name="headerKey"></param>
        public void SetDatagridConvert(ref DataGridTextColumn DGTC_TextColumn, string headerKey)
        {
            // For listed fields the column's Binding is replaced by a new Binding on the same
            // field path with one of three converters. Any binding set earlier, such as one from
            // InitDisplayColumns, is discarded. Fields not listed keep their existing binding.
            switch (headerKey)
            {
                // Both percentage fields share one converter type, but each call creates a new
                // converter instance.
                case MarketFieldName.MARKET_INCREASEPERC://涨幅
                case MarketFieldName.MARKET_OPENINTERESTPERC://持仓增幅
                    var Binding = new Binding(headerKey);
                    PercentageConvert conv = new EIRT.Controls.Converter.PercentageConvert();
                    Binding.Converter = conv;
                    DGTC_TextColumn.Binding = Binding;
                    break;

                case MarketFieldName.MARKET_STOCKRIGHT://正股含权单位
                case MarketFieldName.MARKET_DELTA://虚拟折算值
                case MarketFieldName.MARKET_BUYTOTALVOL://委买量
                case MarketFieldName.MARKET_SELLTOTALVOL://委卖量
                case MarketFieldName.STOCK_HIGHHIT:
                case MarketFieldName.MARKET_NEWWARRANTINTOSTOCK://新失权入股
                case MarketFieldName.STOCK_HICVOL://现量
                case MarketFieldName.MARKET_MONTHWARRANTINTOSTOCK://月失权入股
                case MarketFieldName.MARKET_LESSTICK:
                case MarketFieldName.MARKET_NEWWARRANTOR:
                case MarketFieldName.MARKET_THREEMONWARRANTINTOSTOCK://3月失权入股
                case MarketFieldName.MARKET_SETTLEQTY://结算量
                case MarketFieldName.STOCK_INNER://内盘
                case MarketFieldName.STOCK_OUTER://外盘
                case MarketFieldName.MARKET_OPENTICK:
                case MarketFieldName.MARKET_CLOSETICK:
                case MarketFieldName.MARKET_CLOSETODAYTICK:
                case MarketFieldName.MARKET_SHORTOPENTICK:
                case MarketFieldName.MARKET_SHORTCLOSETICK:
                case MarketFieldName.MARKET_WARRANTRIGHT://权证含权单位
                case MarketFieldName.MARKET_ENTRUSTDIFF://委托变化值

                    // Every count- and volume-style field in the group above is shown through
                    // ConvertCount.
                    var BindingCount = new Binding(headerKey);
                    ConvertCount convCount = new EIRT.Controls.Converter.ConvertCount();
                    BindingCount.Converter = convCount;
                    DGTC_TextColumn.Binding = BindingCount;

                    break;
                case MarketFieldName.MARKET_TIMEVAL:
                case MarketFieldName.MARKET_UPPX:
                case MarketFieldName.MARKET_DOWNPX:
                case MarketFieldName.STOCK_CLOSE:
                case MarketFieldName.STOCK_PRICE:
                case MarketFieldName.STOCK_INCREASE:
                case MarketFieldName.MARKET_PREEQUIPRICE:
                    // Price-like fields are shown through ConvertFormat. STOCK_CLOSE and
                    // STOCK_INCREASE also belong to the price group in SetDatagridColumnColor.
                    var BindingOriginal = new Binding(headerKey);
                    ConvertFormat convLong = new EIRT.Controls.Converter.ConvertFormat();
                    BindingOriginal.Converter = convLong;
                    DGTC_TextColumn.Binding = BindingOriginal;

                    break;
            }
        }
        #endregion
        #region 选择行情股票代码
        /// <summary>
        /// 行情列表被修改将被修改到DataBase的QuoteStock
        /// 行情列表被修改在datagrid的SelectionChanged进行触发
        /// </summary>
        public virtual void ChangeQuoteStock(HsDataGrid ssDataGrid, List<Stock> StockSourceBefSort)
        {
            // No selection clears the shared quote stock, so anything reading Database.QuoteStock
            // then sees null.
            if (ssDataGrid.SelectedItem == null)
            {
                Database.QuoteStock = null;
                return;
            }

            var SelectedItem = ssDataGrid.SelectedItem as Stock;
            // The match is on both ProdCode and HqTypeCode against the pre-sort list. The stored
            // object is therefore the list's own Stock, not the grid's row item. It becomes null
            // when no entry matches.
            Database.QuoteStock = StockSourceBefSort.Where(q => q.ProdCode == SelectedItem.ProdCode && q.HqTypeCode == SelectedItem.HqTypeCode).FirstOrDefault();
        }

        #endregion        
     

        #region 滚动条，宽度处理，获取 数据

        /// <summary>
        /// 基础数据
        /// count：能展示的个数，firstrow第一个显示行在表格中所处位置（下标，从0开始）
        /// </summary>
        /// <param name="count"></param>
        /// <param name="firstrow"></param>
        /// <param name="ssDataGrid"></param>
        /// <param name="DataGridScrollView"></param>
        public void GetRowData(ref int count, ref int firstrow, HsDataGrid  ssDataGrid, ScrollViewer DataGridScrollView)
        {
            // Visible row count is the space under the header divided by the row height, rounded
            // by Convert.ToInt32 (half to even). For example, (310 - 25) / 25 = 11.4 gives 11, and
            // (312.5 - 25) / 25 = 11.5 gives 12.
            count = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);
            firstrow = 0;//总体的第一行行号

            // Without a ScrollViewer the first visible row stays 0.
            if (DataGridScrollView != null)
            {
                // The vertical offset is floored and used as the index of the first visible row,
                // so an offset of 12.6 gives row 12.
                double FirstRow = DataGridScrollView.VerticalOffset;
                firstrow = Convert.ToInt32(Math.Floor(FirstRow));
            }
        }

        /// <summary>
        /// 滚动横向滚动条
        /// rate目标跳转位置比例, key左方向键或右方向键
        /// </summary>
        public Double? MoveColumn(double rate, Key key, HsDataGrid ssDataGrid, ScrollViewer DataGridScrollView)
        {
            // PackWidth collects the widths of visible scrolling columns. FixedWidth collects the
            // order, code and name columns, identified by SortMemberPath, and counts them whether
            // or not they are visible.
            double PackWidth = 0;
            double FixedWidth = 0;
            var ColumnList = new List<DataGridColumn>(ssDataGrid.Columns);
            // The copy is sorted by DisplayIndex so the walk follows on-screen order even after
            // the user drags columns. ssDataGrid.Columns itself is not reordered.
            orderColumnSort(ColumnList);
            foreach (var PackColumn in ColumnList)
            {
                if (PackColumn.SortMemberPath == MarketFieldName.STOCK_ORDER || PackColumn.SortMemberPath == MarketFieldName.STOCK_CODE || PackColumn.SortMemberPath == MarketFieldName.STOCK_NAME)
                    FixedWidth += PackColumn.ActualWidth; 
                else
                {
                    if (PackColumn.Visibility == Visibility.Visible)
                        PackWidth += PackColumn.ActualWidth;
                }
            }
            

            // This turns PackWidth into the distance the scrolling columns can move: their total
            // width minus the part of the grid not taken by fixed columns. For example, 800 - 500
            // + 150 = 450.
            PackWidth = PackWidth - ssDataGrid.ActualWidth + FixedWidth;
            // The target is the requested fraction of that distance, rounded up. With rate 0.5 and
            // PackWidth 450, targetPos is ceil(225) = 225.
            double targetPos = Math.Ceiling(PackWidth * rate);
            double CLeftPakingPos = 0;

            DataGridColumn TargetColumn = null;

            // The walk keeps CLeftPakingPos as the left edge of the current scrolling column
            // inside the scrolling area. Each visible scrolling column covers [left, left +
            // width). Fixed and hidden columns do not move the edge.
            foreach (var WebColumn in ColumnList)
            {
                if (WebColumn.Visibility == Visibility.Visible && WebColumn.SortMemberPath != MarketFieldName.STOCK_ORDER && WebColumn.SortMemberPath != MarketFieldName.STOCK_CODE && WebColumn.SortMemberPath != MarketFieldName.STOCK_NAME)
                {
                    double CRightPakingPos = CLeftPakingPos + WebColumn.ActualWidth;
                    //按键右方向
                    if (key == Key.Right)
                    {
                        // With a right key at ratio 0, the method jumps past the first scrolling
                        // column. It takes the column after the name column in display order and
                        // scrolls by that column's width.
                        if (targetPos == 0)
                        {
                            TargetColumn = ColumnList.FirstOrDefault(q => q.SortMemberPath == MarketFieldName.STOCK_NAME);
                            // Without a name column the walk stops with the edge still at 0, so
                            // the returned offset is 0.
                            if (TargetColumn == null)
                                break;
                            int Tindex = ColumnList.IndexOf(TargetColumn);//下一列下标
                            TargetColumn = ColumnList[Tindex + 1];//下一个展示列                           
                            CLeftPakingPos = TargetColumn.ActualWidth;

                            break;
                        }


                        // Right key: the column containing the target is found, and the edge moves
                        // to its right edge so that the next column lines up. With 100-wide
                        // columns and target 225, the third column [200, 300) matches and the edge
                        // becomes 300.
                        if (CLeftPakingPos <= targetPos && targetPos < CRightPakingPos)
                        {
                            TargetColumn = WebColumn;
                            CLeftPakingPos = CRightPakingPos;//下一列宽度
                            break;
                        }
                        else
                        {
                            // Not the target column, so the edge advances past it. If no column
                            // contains the target, the edge ends at the total right edge of all
                            // scrolling columns.
                            CLeftPakingPos = CRightPakingPos;//下一列宽度
                        }
                    }
                    //btn left
                    else if (key == Key.Left)
                    {
                        // Left key: when the target column is found, the edge moves back by that
                        // column's own width. With target 225 in [200, 300), the edge becomes 200
                        // - 100 = 100.
                        if (CLeftPakingPos <= targetPos && targetPos < CRightPakingPos)
                        {

                            // At ratio 1 the edge stays at the left edge of the column that
                            // contains the target, and no step back is taken.
                            if (rate == 1) { }
                            else
                            {
                                TargetColumn = WebColumn;

                                CLeftPakingPos -= TargetColumn.ActualWidth;

                            }

                            break;
                        }
                        else
                        {
                            CLeftPakingPos = CRightPakingPos;
                        }
                    }
                }

            }


             // The edge is converted back to a fraction of the scrolling width and scaled to the
             // ScrollViewer's scrollable width. With edge 300, PackWidth 450 and ScrollableWidth
             // 900, the result is 600. This expression is a plain double, so the nullable return
             // always carries a value here.
             return  (DataGridScrollView.ScrollableWidth * (CLeftPakingPos / PackWidth));
           

        }

        //对dataGridColumn排序
        private void orderColumnSort(List<DataGridColumn> ColumnList)
        {
            // Exchange sort in place by ascending DisplayIndex. Position i takes any later column
            // with a smaller index, so after pass i it holds the smallest remaining one. Cost
            // grows with the square of the column count. For example, indexes [2, 0, 1] become [0,
            // 2, 1] after the first pass and [0, 1, 2] after the second.
            for (int IndexI = 0; IndexI < ColumnList.Count; IndexI++)
            {
                for (int IndexG = IndexI + 1; IndexG < ColumnList.Count; IndexG++)
                {
                    // Only strictly smaller DisplayIndex values cause a swap, so columns with
                    // equal indexes keep their relative order within a pass.
                    if (ColumnList[IndexG].DisplayIndex < ColumnList[IndexI].DisplayIndex)
                    {                   
                        var temp = ColumnList[IndexG];
                        ColumnList[IndexG] = ColumnList[IndexI];
                        ColumnList[IndexI] = temp;
                    }
                }
            }
        }
        #endregion
        
    }
}
