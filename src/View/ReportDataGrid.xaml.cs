/*
 * Code-behind for a view with buy and sell quotation grids, filtered by checked project types,
 * checked areas and start and end years. The query button copies those filters into fields and
 * reloads both grids through MarketMenu_SelectionChanged. That method reloads only while
 * GlobalData.marketStatus is 1 and otherwise pauses the grids. PauseTrading and ResumeTrading
 * share the _isPausedByMarketStatus flag, so a repeated pause is skipped until a resume clears it.
 * Focus and key handlers on the filter controls set the shared
 * GlobalData.IsStopHandleKeyboardWizard flag true while a filter control has focus or takes a key
 * press, and false when it loses focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using COM.Model;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.ViewModel;
using HSUCF.WPF.Controls;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// 挂牌报价图
    /// </summary>
    public partial class ReportDataGrid : QuotationBase
    {
        /// <summary>
        /// 挂牌报价- 查询条件 - 项目类型选择了全部
        /// </summary>
        List<string> strProjectType = new List<string>();

        /// <summary>
        /// 挂牌报价-查询条件-开始日期
        /// </summary>
        string strCCERStartDate = string.Empty;

        /// <summary>
        /// 挂牌报价-查询条件-结束日期
        /// </summary>
        string strCCEREndDate = string.Empty;

        /// <summary>
        /// 挂牌报价-查询条件-项目地区-是否全部
        /// </summary>
        List<string> strAreaCode = new List<string>();

        /// <summary>
        /// 挂牌报价暂停由行情状态引起
        /// </summary>
        private bool _isPausedByMarketStatus;

        /// <summary>
        /// Reads and writes go through DataContext; the getter yields null when DataContext holds
        /// another type, so Loaded and MarketMenu_SelectionChanged depend on the constructor having
        /// assigned it.
        /// </summary>
        public ReportDataGridViewModel ViewModel
        {
            get { return DataContext as ReportDataGridViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReportDataGrid(int menuId)
        {
            InitializeComponent();
            // The view model is assigned before InitialQuotationData and the column header calls,
            // and before Loaded reads its BuyQuotationCol and SellQuotationCol.
            this.ViewModel = new ReportDataGridViewModel();
            this.ViewModel.MenuId = menuId;
            ViewModel.InitialQuotationData(menuId);
            ViewModel.ChangeBuyColumnHeader("BuyDelistDatagrid");
            ViewModel.ChangeSellColumnHeader("SellDelistDatagrid");
        }

        /// <summary>
        /// 鼠标获得焦点事件：停用键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the shared flag to true; the matching LostFocus handlers set it back to false,
            // so the flag follows whichever filter control last gained or lost focus.
            this.disableKeyboardWizardHandle();
            // Logs after the change, so the printed flag shows the new value, true.
            Console.WriteLine("{0} cmbProjectType_GotFocus {1}", DateTime.Now, GlobalData.IsStopHandleKeyboardWizard);
        }

        /// <summary>
        /// 失去焦点事件：开启键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
            Console.WriteLine("{0} cmbProjectType_LostFocus {1}", DateTime.Now, GlobalData.IsStopHandleKeyboardWizard);
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Sets the flag again on each key press, regardless of earlier focus events.
            this.disableKeyboardWizardHandle();
        }

        /// <summary>
        /// 进行选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbProjectType_Checked(object sender, HsCheckedEventArgs e)
        {
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        /// <summary>
        /// 鼠标获得焦点事件：停用键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbArea_GotFocus(object sender, RoutedEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }
        /// <summary>
        /// 失去焦点事件：开启键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbArea_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpStartDate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        /// <summary>
        /// 鼠标获得焦点事件：停用键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpStartDate_GotFocus(object sender, RoutedEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }
        /// <summary>
        /// 失去焦点事件：开启键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpStartDate_LostFocus(object sender, RoutedEventArgs e)
        {
            this.enableKeyboardWizardHandle();
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpEndDate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.disableKeyboardWizardHandle();
        }

        /// <summary>
        /// 鼠标获得焦点事件：停用键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpEndDate_GotFocus(object sender, RoutedEventArgs e)
        {
            // The flag is logged before it is changed, so the output shows its prior value.
            Console.WriteLine("{0} dpEndDate_GotFocus {1}", DateTime.Now, GlobalData.IsStopHandleKeyboardWizard);
            this.disableKeyboardWizardHandle();
        }
        /// <summary>
        /// 失去焦点事件：开启键盘向导功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpEndDate_LostFocus(object sender, RoutedEventArgs e)
        {
            // Logged before the change as well, so this prints the value the flag had while the
            // picker was focused.
            Console.WriteLine("{0} dpEndDate_LostFocus {1}", DateTime.Now, GlobalData.IsStopHandleKeyboardWizard);
            this.enableKeyboardWizardHandle();
        }

        /// <summary>
        /// 查询按钮点击事件：当该方法被触发，则记录所有查询条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQueryDelist_Click(object sender, RoutedEventArgs e)
        {
            //每次点击拿新的Code值去查询挂牌报价的表中的数据
            strProjectType = new List<string>();
            // All four filter fields are reset first, so a control left unchecked or empty
            // contributes nothing from an earlier query.
            strAreaCode = new List<string>();
            strCCERStartDate = string.Empty;
            strCCEREndDate = string.Empty;
            // CheckedItems may be null, as after the clear button; OfType<CodeName> skips any
            // checked item that is not a CodeName, and only each item's Code is kept.
            if (cmbProjectType.CheckedItems != null)
            {
                cmbProjectType.CheckedItems.OfType<CodeName>().ToList().ForEach(q =>
                {
                    strProjectType.Add(q.Code);
                });
            }
            if (cmbArea.CheckedItems != null)
            {
                cmbArea.CheckedItems.OfType<CodeName>().ToList().ForEach(q =>
                {
                    strAreaCode.Add(q.Code);
                });
            }
            // Only the year of DisplayDate is kept, as a four-digit string; the Value check just
            // decides whether the picker has a value at all, and an empty picker leaves the field
            // empty.
            if (dpEndDate.Value != null)
                strCCEREndDate = dpEndDate.DisplayDate.ToString("yyyy") + string.Empty;
            if (dpStartDate.Value != null)
                strCCERStartDate = dpStartDate.DisplayDate.ToString("yyyy") + string.Empty;
            // Passes null sender and args; the reload reads only the fields set above, and does
            // nothing but pause when marketStatus is not 1.
            MarketMenu_SelectionChanged(null, null);
        }


        /// <summary>
        /// 清空按钮点击事件：清空所有的查询条件，并且查询数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearQueryDelist_Click(object sender, RoutedEventArgs e)
        {
            strProjectType = new List<string>();
            strAreaCode = new List<string>();
            strCCERStartDate = string.Empty;
            strCCEREndDate = string.Empty;
            // Clears the checked items and both text properties of each combo box, and both date
            // values, so the query below rebuilds the fields from empty controls.
            cmbArea.CheckedItems = null;
            cmbArea.Text = string.Empty;
            cmbArea.InnerText = string.Empty;
            cmbProjectType.InnerText = string.Empty;
            cmbProjectType.CheckedItems = null;
            cmbProjectType.Text = string.Empty;
            dpEndDate.Value = null;
            dpStartDate.Value = null;
            // The query resets the four fields again and then reloads; with CheckedItems null and
            // both Values null, both lists and both year strings stay empty.
            btnQueryDelist_Click(null, null);
        }

        /// <summary>
        /// 滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuoteScroll_Scroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// 交易大类下拉菜单选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 自选菜单选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionalHsSplitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 禁用键盘指导功能方法
        /// </summary>
        private void disableKeyboardWizardHandle()
        {
            // Writes the GlobalData flag that all the focus and key handlers above share; there is
            // no nesting count, so the last write wins.
            GlobalData.IsStopHandleKeyboardWizard = true;
        }

        /// <summary>
        /// 开启键盘指导功能方法
        /// </summary>
        private void enableKeyboardWizardHandle()
        {
            GlobalData.IsStopHandleKeyboardWizard = false;
        }

        /// <summary>
        /// 控件加载完成事件
        /// 保证下拉列表为空时，执行查询操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportQuotation_Loaded(object sender, RoutedEventArgs e)
        {
            // Filter choices come from GlobalData.AllCDList under the CCERArea and CCERProject
            // keys; when that collection is empty the combo boxes get no source, but the grids are
            // still set up.
            if (GlobalData.AllCDList.Count > 0)
            {
                this.cmbArea.ItemsSource = GlobalData.AllCDList["CCERArea"];
                this.cmbProjectType.ItemsSource = GlobalData.AllCDList["CCERProject"];
            }
            // Each grid gets the column list of the ssDataGrid entry from the view model's column
            // settings and is initialised before any data load.
            this.buy_delistdatagrid.SetAllColumns(this.ViewModel.BuyQuotationCol.GetDatagrid("ssDataGrid").LstCols);
            this.buy_delistdatagrid.InitialDatagrid();

            this.sell_delistdatagrid.SetAllColumns(this.ViewModel.SellQuotationCol.GetDatagrid("ssDataGrid").LstCols);
            this.sell_delistdatagrid.InitialDatagrid();

            // When the market status is not 1, the flag is set without clearing anything and no
            // query runs; a later PauseTrading then returns at once, and only ResumeTrading clears
            // the flag and loads data. Otherwise the clear handler resets the filters and runs the
            // first query.
            if (GlobalData.marketStatus != 1)
            {
                _isPausedByMarketStatus = true;
            }
            else
            {
                this.btnClearQueryDelist_Click(null, null);
            }
        }

        /// <summary>
        /// 大类菜单索引改变,构建股票订阅列表，触发数据加载与列表刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guard for every reload path (query, clear, resume): a status other than 1 turns the
            // call into a pause.
            if (GlobalData.marketStatus != 1)
            {
                PauseTrading();
                return;
            }
            // Clearing first drops the previous subscriptions before new stock lists replace
            // StockSourceBefSort.
            this.buy_delistdatagrid.ClearDisplayStockAndUnsub();
            this.sell_delistdatagrid.ClearDisplayStockAndUnsub();
            //加载基础数据,重置数据
            this.buy_delistdatagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectBuyStockCodeList("ALL", string.Empty, strAreaCode, strProjectType, strCCERStartDate, strCCEREndDate);
            // The stock lists are selected with the fixed arguments ALL and an empty string plus
            // the four filter fields; optionalName is emptied on each grid.
            this.buy_delistdatagrid.optionalName = string.Empty;

            this.sell_delistdatagrid.ViewModel.StockSourceBefSort = this.ViewModel.SelectSellStockCodeList("ALL", string.Empty, strAreaCode, strProjectType, strCCERStartDate, strCCEREndDate);
            this.sell_delistdatagrid.optionalName = string.Empty;
            // CreateSourceData runs only after both StockSourceBefSort lists are assigned.
            this.buy_delistdatagrid.ViewModel.CreateSourceData();
            this.sell_delistdatagrid.ViewModel.CreateSourceData();
        }

        /// <summary>
        /// 打开订阅
        /// </summary>
        public override void ShowGridEvent()
        {
            // Publishes this menu's plates, which the grids' pushes are checked against.
            this.ViewModel.SetCurrentSourceData();
            // Registers the event handlers of both grids; HideGridEvent unregisters them in the
            // same order.
            this.buy_delistdatagrid.RegeditDataGridEvent();
            this.sell_delistdatagrid.RegeditDataGridEvent();
        }

        /// <summary>
        /// 关闭订阅
        /// </summary>
        public override void HideGridEvent()
        {
            // Handlers are unregistered before the displayed stocks are cleared and unsubscribed.
            this.buy_delistdatagrid.UnRegeditDatagridEvent();
            this.sell_delistdatagrid.UnRegeditDatagridEvent();
            this.buy_delistdatagrid.ClearDisplayStockAndUnsub();
            this.sell_delistdatagrid.ClearDisplayStockAndUnsub();
        }

        /// <summary>
        /// 暂停：取消订阅并清空数据
        /// </summary>
        public void PauseTrading()
        {
            // The flag makes pausing a one-time step: repeated non-1 status changes or reload
            // attempts return here without touching the grids.
            if (_isPausedByMarketStatus)
            {
                return;
            }
            _isPausedByMarketStatus = true;
            // Each grid, its view model and its StockDataSource are null-checked before use; after
            // unsubscribing, StockDataSource is cleared so the loaded quotes are dropped.
            if (null != this.buy_delistdatagrid)
            {
                this.buy_delistdatagrid.ClearDisplayStockAndUnsub();
                if (null != this.buy_delistdatagrid.ViewModel)
                {
                    if (null != this.buy_delistdatagrid.ViewModel.StockDataSource)
                    {
                        this.buy_delistdatagrid.ViewModel.StockDataSource.Clear();
                    }
                }
            }
            if (null != this.sell_delistdatagrid)
            {
                this.sell_delistdatagrid.ClearDisplayStockAndUnsub();
                if (null != this.sell_delistdatagrid.ViewModel)
                {
                    if (null != this.sell_delistdatagrid.ViewModel.StockDataSource)
                    {
                        this.sell_delistdatagrid.ViewModel.StockDataSource.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 恢复：重新加载数据
        /// </summary>
        public void ResumeTrading()
        {
            // The flag is cleared before the reload, so if the status is still not 1 the reload's
            // PauseTrading call runs its full pause again.
            _isPausedByMarketStatus = false;
            this.MarketMenu_SelectionChanged(null, null);
        }
    }
}
