/*
 * Turns a list of column settings into styled WPF DataGrid columns for market-quote pages, and
 * handles the grid's selection, visible rows and horizontal scrolling. InitDisplayColumns creates
 * one column per known name, keyed by that name. Each column's header style, cell template and
 * cell style come from resources found by naming convention. A second pass then swaps in header
 * styles that carry tooltips. SetDatagridColumnColor and SetDatagridConvert adjust a text column's
 * foreground and binding converter by name. ChangeQuoteStock writes the selected stock into the
 * shared Database.QuoteStock, GetRowData works out the visible row window, and MoveColumn turns a
 * Left/Right key press into a horizontal offset aligned to column edges.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using COM.Layout;
using DB.Database;
using CBGEX.Controls.Converter;
using System.Linq;
using System;
using COM.Model;
using HSUCF.WPF.Controls;
using COM.XmlOperate;
using System.Windows.Media;
using System.Windows.Data;

namespace H5SDK.QuotaModule.Base
{
    /// <summary>
    /// 行情DataGrid页面基类
    /// </summary>
    public class MarketDatagridBase : UserControl
    {
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static MarketDatagridBase()
        {
            // Runs once per type before first use and fills the static orderStyle shared by every
            // Order column of every instance. The foreground setter holds a
            // DynamicResourceExtension, so the brush is looked up under "Order_Cell_FontColor"
            // when the style is applied and follows later changes to that resource.
            orderStyle = new Style();
            Setter orderForegroundSetter = new Setter(DataGridTextColumn.ForegroundProperty, new DynamicResourceExtension("Order_Cell_FontColor"));
            orderStyle.Setters.Add(orderForegroundSetter);
        }

        #region 列管理  

        /// <summary>
        /// 初始显示的列
        /// </summary>
        public Dictionary<string, DataGridColumn> InitDisplayColumns(List<ConfigCol> columns) 
        {
            // Keys are ConfigCol names. Dictionary.Add throws ArgumentException if the same name
            // appears twice in columns. Names that match no case below are skipped and get no
            // column.
            var dic = new Dictionary<string, DataGridColumn>();
            //初始化Datagrid的列
            foreach (var col in columns)
            {
                // A Width of 0 means "use 70". For example, Width 0 gives 70 and Width 120 gives
                // 120. MinWidth and MaxWidth set afterwards still clamp the result. For the Order
                // column, the default 70 is displayed as 40.
                var colWidth = col.Width == 0 ? 70 : col.Width;
                
                //添加序号列
                switch (col.Name)
                {
                    case "Order":
                        // Order is the only plain text column. It binds straight to the row's
                        // Order property, uses the shared orderStyle for its TextBlock, and is
                        // held at exactly 40 wide because MinWidth equals MaxWidth.
                        var DGTC_order = new DataGridTextColumn();
                        DGTC_order.Width = colWidth;
                        DGTC_order.ElementStyle = orderStyle;
                        DGTC_order.Header = col.Header;
                        #region
                        // SortMemberPath is still set to the name even though user sorting is off.
                        // MoveColumn reads SortMemberPath to recognise the Order, ProdCode and
                        // ProdName columns.
                        DGTC_order.SortMemberPath = col.Name; DGTC_order.CanUserSort = false;
                        //排序用的字段
                        DGTC_order.MinWidth = 40;
                        DGTC_order.MaxWidth = 40;
                        // FindResource throws if the key cannot be found, so every handled name
                        // needs a reachable "<Name>_Column_Header" resource. The header style is
                        // searched from this control upward, but the cell style is searched only
                        // in application resources.
                        DGTC_order.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        //设置与全局资源里的名字相同
                        DGTC_order.CellStyle = Application.Current.FindResource(col.Name + "_Cell") as Style;

                        // Binds to the item property with the same name as the column, so row
                        // objects must expose a property called Order.
                        DGTC_order.Binding = new Binding(col.Name);
                        dic.Add(col.Name, DGTC_order);
                        #endregion
                        break;
                    case "ProdCode":
                        // ProdCode and all later columns are template columns. Their content comes
                        // from a "Cell_<Name>" DataTemplate, and sorting relies on SortMemberPath
                        // because a template column has no binding to take a sort path from.
                        var DGTC_ProdCode = new DataGridTemplateColumn();
                        DGTC_ProdCode.CanUserSort = true;
                        DGTC_ProdCode.MinWidth = 70;
                        DGTC_ProdCode.MaxWidth = 400;
                        DGTC_ProdCode.Width = colWidth;
                        DGTC_ProdCode.Header = col.Header;
                        DGTC_ProdCode.SortMemberPath = col.Name;
                        DGTC_ProdCode.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_ProdCode.CellTemplate = this.FindResource(("Cell_" + col.Name)) as DataTemplate;
                        DGTC_ProdCode.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        dic.Add(col.Name, DGTC_ProdCode);
                        break;
                    // DateTime is held between 80 and 100, so the default width of 70 is displayed
                    // as 80. Its cells use the centred cell style instead of the stretched one.
                    case "DateTime"://定制列时间的模板
                        var DGTC_DateTime = new DataGridTemplateColumn();
                        DGTC_DateTime.CanUserSort = true;
                        DGTC_DateTime.Header = col.Header;
                        DGTC_DateTime.Width = colWidth;
                        DGTC_DateTime.MinWidth = 80;
                        DGTC_DateTime.MaxWidth = 100;
                        DGTC_DateTime.SortMemberPath = col.Name;
                        DGTC_DateTime.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_DateTime.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_DateTime.CellStyle = Application.Current.FindResource("centerCell") as Style;
                        dic.Add(col.Name, DGTC_DateTime);
                        break;
                    case "ProdName":
                        var DGTC_ProdName = new DataGridTemplateColumn();
                        #region
                        // ProdName cannot be sorted by the user. Together with Order and ProdCode,
                        // it counts as a fixed column in MoveColumn and is left out of horizontal
                        // step calculations.
                        DGTC_ProdName.CanUserSort = false;
                        DGTC_ProdName.Header = col.Header;
                        DGTC_ProdName.SortMemberPath = col.Name;
                        DGTC_ProdName.Width = colWidth;
                        DGTC_ProdName.MinWidth = 50;
                        DGTC_ProdName.MaxWidth = 400;
                        DGTC_ProdName.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_ProdName.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_ProdName.CellStyle = Application.Current.FindResource("centerCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_ProdName);
                        break;
                    // The price, change and rate columns below share one shape: sortable, a
                    // stretchCell cell style, and a width range that varies by name. For example,
                    // LastPx and HighPrice can reach 200, while most others stop at 140.
                    case "PxChangeRate":
                        var DGTC_PxChangeRate = new DataGridTemplateColumn();
                        DGTC_PxChangeRate.Header = col.Header;
                        DGTC_PxChangeRate.SortMemberPath = col.Name;
                        DGTC_PxChangeRate.Width = colWidth;
                        DGTC_PxChangeRate.MinWidth = 40;
                        DGTC_PxChangeRate.MaxWidth = 140;
                        DGTC_PxChangeRate.CanUserSort = true;
                        DGTC_PxChangeRate.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_PxChangeRate.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_PxChangeRate.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        dic.Add(col.Name, DGTC_PxChangeRate);
                        break;
                    case "LastPx":
                        #region
                        var DGTC_LastPx = new DataGridTemplateColumn();
                        DGTC_LastPx.Width = colWidth;
                        DGTC_LastPx.MinWidth = 30;
                        DGTC_LastPx.MaxWidth = 200;
                        DGTC_LastPx.Header = col.Header;
                        DGTC_LastPx.CanUserSort = true;
                        DGTC_LastPx.SortMemberPath = col.Name;
                        DGTC_LastPx.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_LastPx.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_LastPx.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_LastPx);
                        break;
                    case "PxChange":
                        #region
                        var DGTC_PxChange = new DataGridTemplateColumn();
                        DGTC_PxChange.Width = colWidth;
                        DGTC_PxChange.MinWidth = 40;
                        DGTC_PxChange.MaxWidth = 140;
                        DGTC_PxChange.Header = col.Header;
                        DGTC_PxChange.CanUserSort = true;
                        DGTC_PxChange.SortMemberPath = col.Name;
                        DGTC_PxChange.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_PxChange.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_PxChange.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_PxChange);
                        break;
                    case "EntrustRate":
                        #region
                        var DGTC_EntrustRate = new DataGridTemplateColumn();
                        DGTC_EntrustRate.Width = colWidth;
                        DGTC_EntrustRate.MinWidth = 40;
                        DGTC_EntrustRate.MaxWidth = 140;
                        DGTC_EntrustRate.Header = col.Header;
                        DGTC_EntrustRate.CanUserSort = true;
                        DGTC_EntrustRate.SortMemberPath = col.Name;
                        DGTC_EntrustRate.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_EntrustRate.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_EntrustRate.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_EntrustRate);
                        break;
                    case "EntrustDiff":
                        #region
                        var DGTC_EntrustDiff = new DataGridTemplateColumn();
                        DGTC_EntrustDiff.Width = colWidth;
                        DGTC_EntrustDiff.MinWidth = 40;
                        DGTC_EntrustDiff.MaxWidth = 140;
                        DGTC_EntrustDiff.Header = col.Header;
                        DGTC_EntrustDiff.CanUserSort = true;
                        DGTC_EntrustDiff.SortMemberPath = col.Name;
                        DGTC_EntrustDiff.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_EntrustDiff.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_EntrustDiff.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_EntrustDiff);
                        break;
                    case "HighPrice":
                        #region
                        var DGTC_HighPx = new DataGridTemplateColumn();
                        DGTC_HighPx.Width = colWidth;
                        DGTC_HighPx.MinWidth = 40;
                        DGTC_HighPx.MaxWidth = 200;
                        DGTC_HighPx.Header = col.Header;
                        DGTC_HighPx.CanUserSort = true;
                        DGTC_HighPx.SortMemberPath = col.Name;
                        DGTC_HighPx.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_HighPx.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_HighPx.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_HighPx);
                        break;
                    case "LowPrice":
                        #region
                        var DGTC_LowPx = new DataGridTemplateColumn();
                        DGTC_LowPx.Width = colWidth;
                        DGTC_LowPx.MinWidth = 40;
                        DGTC_LowPx.MaxWidth =140;
                        DGTC_LowPx.Header = col.Header;
                        DGTC_LowPx.CanUserSort = true;
                        DGTC_LowPx.SortMemberPath = col.Name;
                        DGTC_LowPx.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_LowPx.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_LowPx.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_LowPx);
                        break;
                    case "OpenPrice":
                        #region
                        var DGTC_OpenPx = new DataGridTemplateColumn();
                        DGTC_OpenPx.Width = colWidth;
                        DGTC_OpenPx.MinWidth = 40;
                        DGTC_OpenPx.MaxWidth = 140;
                        DGTC_OpenPx.Header = col.Header;
                        DGTC_OpenPx.CanUserSort = true;
                        DGTC_OpenPx.SortMemberPath = col.Name;
                        DGTC_OpenPx.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_OpenPx.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_OpenPx.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_OpenPx);
                        break;
                    case "WavgPx":
                        #region
                        var DGTC_WavgPx = new DataGridTemplateColumn();
                        DGTC_WavgPx.Width = colWidth;
                        DGTC_WavgPx.MinWidth = 40;
                        DGTC_WavgPx.MaxWidth = 140;
                        DGTC_WavgPx.Header = col.Header;
                        DGTC_WavgPx.CanUserSort = true;
                        DGTC_WavgPx.SortMemberPath = col.Name;
                        DGTC_WavgPx.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_WavgPx.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_WavgPx.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        #endregion
                        dic.Add(col.Name, DGTC_WavgPx);
                        break;
                    // All names in this group get the same setup: sortable, width 40 to 140,
                    // stretchCell. Only the resource keys differ, and they are built from the
                    // name. Any new name placed here needs its own "Cell_<Name>" template and
                    // "<Name>_Column_Header" style.
                    case "BuyOnePic":
                    case "BuyTwoPic":
                    case "BuyThreePic":
                    case "BuyFourPic":
                    case "BuyFivePic":
                    case "SellOnePic":
                    case "SellTwoPic":
                    case "SellThreePic":
                    case "SellFourPic":
                    case "SellFivePic":
                    case "BuyPic":
                    case "SellPic":
                    case "CirculationShares"://流通股本
                    case "BusinessAmountIn":
                    case "BusinessAmountOut":
                    case "PeRate":
                    case "BusinessBalance":
                    case "CurrenytAmount":
                    case "BusinessAmount"://成交量
                    case "Amplitude":
                    case "VolRatio":
                    case "TurnOverRatio":
                    case "SharesPerHand"://每手股数
                    case "DownPrice":
                    case "UpPrice":
                    case "PreclosePrice":
                    case "MarketValue"://总市值
                    case "CirculationValue"://流通市值
                    case "DynPbRate":
                    case "BuyOneAmount":
                    case "BuyTwoAmount":
                    case "BuyThreeAmount":
                    case "BuyFourAmount":
                    case "BuyFiveAmount":
                    case "SellOneAmount":
                    case "SellTwoAmount":
                    case "SellThreeAmount":
                    case "SellFourAmount":
                    case "SellFiveAmount":
                    case "PrevSettle":
                    case "BuyAmount":
                    case "SellAmount":
                        #region
                        var DGTC_CirculationShares = new DataGridTemplateColumn();
                        DGTC_CirculationShares.Width = colWidth;
                        DGTC_CirculationShares.MinWidth = 40;
                        DGTC_CirculationShares.MaxWidth = 140;
                        DGTC_CirculationShares.Header = col.Header;
                        DGTC_CirculationShares.CanUserSort = true;
                        DGTC_CirculationShares.SortMemberPath = col.Name;
                        DGTC_CirculationShares.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_CirculationShares.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_CirculationShares.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        dic.Add(col.Name, DGTC_CirculationShares);
                        #endregion
                        break;
                    // Both list price columns cannot be sorted by the user and may grow to 200
                    // wide.
                    case "UpPrice4List":
                    case "DownPrice4List":
                        #region
                        var DGTC_UpPrice4List = new DataGridTemplateColumn();
                        DGTC_UpPrice4List.CanUserSort = false;
                        DGTC_UpPrice4List.Header = col.Header;
                        DGTC_UpPrice4List.SortMemberPath = col.Name;
                        DGTC_UpPrice4List.Width = colWidth;
                        DGTC_UpPrice4List.MinWidth = 40;
                        DGTC_UpPrice4List.MaxWidth = 200;
                        DGTC_UpPrice4List.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_UpPrice4List.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_UpPrice4List.CellStyle = Application.Current.FindResource("stretchCell") as Style;
                        dic.Add(col.Name, DGTC_UpPrice4List);
                        #endregion
                        break;
                    // These text-like fields are centred, cannot be sorted by the user, and range
                    // from 100 to 400 wide. The default width of 70 is therefore displayed as 100.
                    case "AreaName":
                    case "ProjectTypeName":
                    case "AreaCode":
                    case "ProjectType":
                    case "ZixunContent":
                        #region
                        var DGTC_AreaName = new DataGridTemplateColumn();
                        DGTC_AreaName.CanUserSort = false;
                        DGTC_AreaName.Header = col.Header;
                        DGTC_AreaName.SortMemberPath = col.Name;
                        DGTC_AreaName.Width = colWidth;
                        DGTC_AreaName.MinWidth = 100;
                        DGTC_AreaName.MaxWidth = 400;
                        DGTC_AreaName.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_AreaName.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_AreaName.CellStyle = Application.Current.FindResource("centerCell") as Style;
                        dic.Add(col.Name, DGTC_AreaName);
                        #endregion
                        break;
                    // Date fields are fixed at 100 wide because MinWidth equals MaxWidth, whatever
                    // Width the settings give.
                    case "StartDate":
                    case "EndDate":
                    case "IssuedYear":
                        #region
                        var DGTC_StartDate = new DataGridTemplateColumn();
                        DGTC_StartDate.CanUserSort = false;
                        DGTC_StartDate.Header = col.Header;
                        DGTC_StartDate.SortMemberPath = col.Name;
                        DGTC_StartDate.Width = colWidth;
                        DGTC_StartDate.MinWidth = 100;
                        DGTC_StartDate.MaxWidth = 100;
                        DGTC_StartDate.HeaderStyle = this.FindResource(col.Name + "_Column_Header") as Style;
                        DGTC_StartDate.CellTemplate = this.FindResource("Cell_" + col.Name) as DataTemplate;
                        DGTC_StartDate.CellStyle = Application.Current.FindResource("centerCell") as Style;
                        dic.Add(col.Name, DGTC_StartDate);
                        #endregion
                        break;
                }
            }

            //  集中处理有提示文本的列，统一创建和设置 HeaderStyle
            // 这样可以覆盖上面创建列时设置的普通 HeaderStyle
            foreach (var col in columns)
            {
                // This runs as a separate pass after every column exists, so its tooltip style
                // replaces the header style set above. Only names that produced a column and have
                // a non-empty Tooltip take part. If no style comes back, the plain header style
                // stays.
                if (dic.ContainsKey(col.Name) && !string.IsNullOrEmpty(col.Tooltip))
                {
                    var tooltipText = col.Tooltip;
                    var tooltipHeaderStyle = CreateHeaderStyleWithTooltip(col.Name + "_Column_Header", tooltipText);
                    if (tooltipHeaderStyle != null)
                    {
                        dic[col.Name].HeaderStyle = tooltipHeaderStyle;
                    }
                }
            }            
            return dic;
        }

        /// <summary>
        /// 创建带提示文本的 HeaderStyle
        /// </summary>
        private Style CreateHeaderStyleWithTooltip(string styleKey, string tooltip)
        {
            // The same key has already been resolved for this column in the first pass, so this
            // lookup finds it again. When the tooltip is empty or the resource is not a Style, the
            // original is returned unchanged.
            var originalStyle = this.FindResource(styleKey) as Style;
            if (string.IsNullOrEmpty(tooltip) || originalStyle == null)
                return originalStyle;

            //  创建新的 Style，基于原始 Style
            var newStyle = new Style(typeof(DataGridColumnHeader), originalStyle);
            
            //  定义配色方案
            var borderColor = (Color)ColorConverter.ConvertFromString("#424a6b"); // 深灰蓝色
            // One colour feeds both the opaque 1-pixel border and the translucent fill below, so
            // the two always match.
            var borderBrush = new SolidColorBrush(borderColor);
            // 背景使用同色的半透明填充
            var backgroundBrush = new SolidColorBrush(
                Color.FromArgb(
                    (byte)190,  // 约75% 不透明
                    borderColor.R,
                    borderColor.G,
                    borderColor.B
                )
            );
            
            //  创建 ToolTip
            var toolTip = new ToolTip
            {
                Content = tooltip,
                Background = Brushes.Transparent, // 使用自定义 Border 的背景
                BorderBrush = Brushes.Transparent, // 使用自定义 Border 的边框
                Foreground = Brushes.White,
                Padding = new Thickness(10, 6, 10, 6)
            };

            //  创建 ToolTip 的 Style 来自定义其模板（带圆角）
            var toolTipStyle = new Style(typeof(ToolTip));
            // These setters clear the ToolTip's own chrome so only the rounded inner Border is
            // drawn. Values set directly on the ToolTip instance above take precedence over style
            // setters, so the main effect of this style is the Template it receives.
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.BackgroundProperty, Brushes.Transparent));
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.BorderBrushProperty, Brushes.Transparent));
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.BorderThicknessProperty, new Thickness(0)));
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.ForegroundProperty, Brushes.White));
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.PaddingProperty, new Thickness(10, 6, 10, 6)));
            
            //  使用 ControlTemplate 创建带圆角的边框
            var toolTipTemplate = new ControlTemplate(typeof(ToolTip));
            
            //  创建外层边框
            var outerBorderFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            // The outer Border is transparent and has no thickness. It only wraps the inner
            // Border, which draws the visible shape.
            outerBorderFactory.SetValue(System.Windows.Controls.Border.BackgroundProperty, Brushes.Transparent);
            outerBorderFactory.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(0));
            
            //  创建内层边框（实际显示的边框和背景）
            var borderFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            // The inner Border carries the visible look: a fill with alpha 190 of 255, about 74.5%
            // opaque, the same colour as a 1-pixel edge, and corners with a radius of 10.
            borderFactory.SetValue(System.Windows.Controls.Border.BackgroundProperty, backgroundBrush);
            borderFactory.SetValue(System.Windows.Controls.Border.BorderBrushProperty, borderBrush);
            borderFactory.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(1));
            borderFactory.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new CornerRadius(10));
            
            //  内容呈现器
            var contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            // Template-binds the presenter's Margin to ToolTip.Padding, so the 10,6,10,6 padding
            // becomes the space between the rounded edge and the text. Inside a ControlTemplate
            // for a ContentControl, the ContentPresenter picks up Content on its own.
            contentPresenterFactory.SetValue(ContentPresenter.MarginProperty, 
                new TemplateBindingExtension(System.Windows.Controls.ToolTip.PaddingProperty));
            // A Border holds a single child, so the tree is built as outer Border, then inner
            // Border, then ContentPresenter.
            borderFactory.AppendChild(contentPresenterFactory);
            
            outerBorderFactory.AppendChild(borderFactory);
            // The factory tree must be complete before the template is used, because WPF seals a
            // template once it is applied.
            toolTipTemplate.VisualTree = outerBorderFactory;
            
            // The template goes in through a setter on the ToolTip style, not onto the ToolTip
            // directly, so it is applied when the style takes effect.
            toolTipStyle.Setters.Add(new Setter(System.Windows.Controls.ToolTip.TemplateProperty, toolTipTemplate));
            // Each call builds a new ToolTip and Style, so every column header gets its own
            // instances.
            toolTip.Style = toolTipStyle;

            //  添加 ToolTip 到新 Style
            newStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, toolTip));
            
            //  设置初始延迟（悬停后立即显示）
            newStyle.Setters.Add(new Setter(ToolTipService.InitialShowDelayProperty, 0));
            
            //  设置显示持续时间(10000毫秒 = 10秒)
            newStyle.Setters.Add(new Setter(ToolTipService.ShowDurationProperty, 10000));

            // Besides the tooltip, the style sets InitialShowDelay to 0 and ShowDuration to 10000
            // ms. The caller applies it only when it is not null.
            return newStyle;
        }
        /// <summary>
        /// 列头颜色改变，行情列表刷新时调用
        /// </summary>
        public void SetDatagridColumnColor(ref DataGridTextColumn DGTC_TextColumn,string headerKey) 
        {

            
            // Picks a foreground brush by column name. TryFindResource returns null for a missing
            // key, and that null is then assigned. Names not listed leave Foreground as it was.
            // The column is changed only through its properties, so the caller's reference still
            // points to the same object.
            switch (headerKey)
            {
              
                case "CirculationShares":
                case "BusinessBalance":
                case "CurrenytAmount":
                case "BusinessAmount":
                case "MarketValue":
                case "CirculationValue":
                case "BuyOneAmount":
                case "BuyTwoAmount":
                case "BuyThreeAmount":
                case "BuyFourAmount":
                case "BuyFiveAmount":
                case "SellOneAmount":
                case "SellTwoAmount":
                case "SellThreeAmount":
                case "SellFourAmount":
                case "SellFiveAmount":
                case "BusinessAmountIn":
                case "BusinessAmountOut":
                case "BuyAmount":
                case "SellAmount":
                    // All volume and amount columns share the ProdCodeFontColor brush.
                    DGTC_TextColumn.Foreground = this.TryFindResource("ProdCodeFontColor") as Brush;
                    break;
                case "PreclosePrice":
                case "PrevSettle":
                    // Previous close and previous settle use the same brush.
                    DGTC_TextColumn.Foreground = this.TryFindResource("PreclosePriceColor") as Brush;
                    break;
                case "DownPrice":
                    // The DownPrice and UpPrice columns each have their own brush.
                    DGTC_TextColumn.Foreground = this.TryFindResource("DownPriceColor") as Brush;
                    break;
                case "UpPrice":
                    DGTC_TextColumn.Foreground = this.TryFindResource("UpPriceColor") as Brush;
                    break;
                case "PeRate":
                case "Amplitude":
                case "VolRatio":
                case "TurnOverRatio":
                case "SharesPerHand":
                case "DynPbRate":
                    
                    // Ratio-type columns reuse PreclosePriceColor instead of having a key of their
                    // own.
                    DGTC_TextColumn.Foreground = this.TryFindResource("PreclosePriceColor") as Brush;
                    break;
           
            }
        }
        /// <summary>
        /// 数据格式转换，行情列表刷新时调用
        /// </summary>
        public void SetDatagridConvert(ref DataGridTextColumn DGTC_TextColumn, string headerKey)
        {
          
            //根据不同列名显示不同格式数据
            switch (headerKey)
            {
                // Each matched name gets a new Binding to the property of that name, with one of
                // three converters. This replaces the column's whole Binding, so any earlier path,
                // format or mode settings are lost. Names not listed keep their existing binding.
                case "Amplitude":
                case "TurnOverRatio":
                    
                    // A new converter instance is created for every call and column.
                    System.Windows.Data.Binding binding_PercentageConvert = new Binding(headerKey);
                    PercentageConvert percentage = new PercentageConvert();
                    binding_PercentageConvert.Converter = percentage;
                    DGTC_TextColumn.Binding = binding_PercentageConvert;
                    break;
                case "CirculationShares":
                case "BusinessAmount":
                case "CurrenytAmount":
                case "MarketValue":
                case "CirculationValue":
                case "BusinessAmountIn":
                case "BusinessAmountOut":
                case "BusinessBalance":
                case "SharesPerHand":
                case "BuyOneAmount":
                case "BuyTwoAmount":
                case "BuyThreeAmount":
                case "BuyFourAmount":
                case "BuyFiveAmount":
                case "SellOneAmount":
                case "SellTwoAmount":
                case "SellThreeAmount":
                case "SellFourAmount":
                case "SellFiveAmount":
                case "BuyAmount":
                case "SellAmount":
                    // Count-type fields, meaning volumes, amounts, values and shares per hand, use
                    // ConvertCount.
                    Binding binding_ConvertCount = new Binding(headerKey);
                    ConvertCount convert = new ConvertCount();
                    binding_ConvertCount.Converter = convert;
                    DGTC_TextColumn.Binding = binding_ConvertCount;
                    break;
                case "DynPbRate":
                case "VolRatio":
                case "PrevSettle":
                case "DownPrice":
                case "UpPrice":
                case "PreclosePrice":
                case "PeRate":
                    // Price and ratio fields here use ConvertFormat. Amplitude and TurnOverRatio
                    // were handled above with PercentageConvert.
                    Binding binding_ConvertFormat = new Binding(headerKey);
                    ConvertFormat format = new ConvertFormat();
                    binding_ConvertFormat.Converter = format;
                    DGTC_TextColumn.Binding = binding_ConvertFormat;
                    break;
                
                
            }
        }
        /// <summary>
        /// 切换行情列表的列，行情Datagrid加载时调用
        /// </summary>
        public virtual void ChangeQuoteStock(HsDataGrid ssDataGrid, List<CCERStock> StockSourceBefSort)
        {
            // With no selection, the shared Database.QuoteStock is cleared, so other code that
            // reads it sees null instead of the stock chosen last.
            if (ssDataGrid.SelectedItem == null)
            {
                Database.QuoteStock = null;
                return;
            }
            // The selected grid item is only a key. The stock stored is the first entry in
            // StockSourceBefSort that matches both ProdCode and HqTypeCode. If none matches,
            // FirstOrDefault stores null. The method is virtual, so derived pages can change this
            // matching.
            CCERStock curstock = ssDataGrid.SelectedItem as CCERStock;
            Database.QuoteStock = StockSourceBefSort.Where(q => q.ProdCode == curstock.ProdCode && q.HqTypeCode == curstock.HqTypeCode).FirstOrDefault();
        }
        #endregion

        #region Datagrid根据窗口大小动态计算区域(只在HsDatagrid窗口OnSizeChanged中调用)
        /// <summary>
        /// Datagrid根据窗口大小动态计算区域(只在HsDatagrid窗口OnSizeChanged中调用)
        /// </summary>
        public void GetRowData(ref int count, ref int firstrow, HsDataGrid ssDataGrid, ScrollViewer DataGridScrollView)
        {
            //计算可以显示的行数
            count = Convert.ToInt32((ssDataGrid.ActualHeight - ssDataGrid.ColumnHeaderHeight) / ssDataGrid.RowHeight);

            //拿数据，第一行为 行索引
            firstrow = 0;
            // count above divides the height under the header by the row height and rounds to
            // nearest with ties to even. For example, (400 − 30) / 25 = 14.8 gives 15. firstrow
            // stays 0 when no ScrollViewer is passed in.
            if (DataGridScrollView != null)
            {
                // VerticalOffset is used as a row index. This holds when the ScrollViewer scrolls
                // by item rather than by pixel.
                double vpos = DataGridScrollView.VerticalOffset;//拿到滚动条的位置
                // Floor drops a partly scrolled row. For example, an offset of 12.6 gives a first
                // row of 12.
                firstrow = Convert.ToInt32(Math.Floor(vpos));
            }
        }
        #endregion


        #region        
        /// <summary>
        /// Returns a horizontal scroll offset for a Left or Right key press that lands on a column
        /// edge. rate is the position as a fraction of the overflow width. The result maps the
        /// chosen column edge back onto DataGridScrollView.ScrollableWidth.
        /// </summary>
        public double? MoveColumn(double rate, Key key, HsDataGrid ssDataGrid, ScrollViewer DataGridScrollView)
        {
            double columnSum = 0;

            double columnUnfix = 0;

            // Copies the grid's Columns so the sort below reorders only this list and not the
            // grid's own collection.
            List<DataGridColumn> columns = new List<DataGridColumn>(ssDataGrid.Columns);
            // Columns is in creation order, but users may drag columns around, so the walk has to
            // follow DisplayIndex to match what is on screen.
            SortByDisplayIndex(columns);
            foreach (DataGridColumn col in columns)
            {
                // Order, ProdCode and ProdName are recognised by the SortMemberPath that
                // InitDisplayColumns sets to the column name. Their widths are counted even when
                // hidden, because this test comes before the visibility check.
                if (col.SortMemberPath == "Order" || col.SortMemberPath == "ProdCode" || col.SortMemberPath == "ProdName")
                {
                    columnUnfix += col.ActualWidth;
                }
                else if (col.Visibility == Visibility.Visible)
                {
                    columnSum += col.ActualWidth;
                }
            }

            // Turns the sum into the overflow width: visible movable columns plus fixed columns
            // minus the grid's width. For example, movable 400 + fixed 190 − grid 390 = 200.
            columnSum = columnSum - ssDataGrid.ActualWidth + columnUnfix;
            // The target rounds up to a whole unit. With an overflow of 200 and a rate of 0.5, the
            // target is 100. A product of 66.3 would become 67.
            double targetWidth = Math.Ceiling(columnSum * rate);

            double factWidth = 0;
            DataGridColumn findColumn = null;

            //排序后的列可能和原来的不一样，造成索引错误，找到初始计算宽度的列
            foreach (DataGridColumn col in columns)
            {
                // Only visible, non-fixed columns are walked, in display order. max is the right
                // edge of the current column within that sequence.
                if (col.Visibility != Visibility.Visible || (col.SortMemberPath == "Order" || col.SortMemberPath == "ProdCode" || col.SortMemberPath == "ProdName")) continue;
                double max = factWidth + col.ActualWidth;
                if (key == Key.Right)//右键
                {
                    //点击的是固定列，不处理
                    if (targetWidth == 0)
                    {
                        // A zero target means stepping right from the start. The column after
                        // ProdName in display order is used, and its width becomes the step.
                        // Without a ProdName column, factWidth stays 0 and the result is 0.
                        findColumn = columns.FirstOrDefault(q => q.SortMemberPath == "ProdName");
                        if (findColumn == null) break;
                        int index = columns.IndexOf(findColumn);
                        findColumn = columns[index + 1];
                        factWidth = findColumn.ActualWidth;
                        break;
                    }
                    // Each column covers a half-open interval of left edge up to right edge. With
                    // widths of 100 each and a target of 100, the first column [0,100) misses and
                    // the second [100,200) matches, so factWidth becomes its right edge, 200.
                    if (factWidth <= targetWidth && targetWidth < max)
                    {
                        findColumn = col;
                        factWidth = max;
                        break;
                    }
                    factWidth = max;
                    continue;
                }
                else if (key == Key.Left)//左键
                {
                    // Same interval test as for Right, but the scroll goes back. With a target of
                    // 100, the second column matches and factWidth becomes 100 − 100 = 0, the left
                    // edge of the column before it.
                    if (factWidth <= targetWidth && targetWidth < max)
                    {
                        // At rate 1, the loop stops without picking a column, and factWidth is the
                        // left edge of the column that holds the target.
                        if (rate == 1) break;
                        findColumn = col;
                        factWidth -= findColumn.ActualWidth;
                        break;
                    }
                    factWidth = max;
                    continue;
                }
            }
            // Scales the chosen edge by the ratio of the two widths. In the example, Right gives
            // ScrollableWidth × 200/200, which is the far right, and Left gives ScrollableWidth ×
            // 0/200 = 0.
            return DataGridScrollView.ScrollableWidth * (factWidth / columnSum);
        }

        /// <summary>
        /// 列优先级排序
        /// </summary>
        /// <param name="columns"></param>
        private void SortByDisplayIndex(List<DataGridColumn> columns)
        {
            // Sorts in place by exchange. Each pass over i swaps in any later column with a
            // smaller DisplayIndex, so position i ends up holding the smallest remaining one. This
            // takes O(n²) comparisons.
            for (int i = 0; i < columns.Count; i++)
            {
                for (int j = i + 1; j < columns.Count; j++)
                {
                    if (columns[j].DisplayIndex < columns[i].DisplayIndex)
                    {
                        DataGridColumn t = columns[j];
                        columns[j] = columns[i];
                        columns[i] = t;
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Filled once by the static constructor and used as the ElementStyle of every Order column
        /// in every instance, so changes to it affect all of them.
        /// </summary>
        private static Style orderStyle;
    }
}
