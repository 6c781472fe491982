/*
 * Shows a quote panel that switches, through a tab control, between buy and sell order-level grids
 * and a trend chart, with tab index 1 meaning the chart. The panel follows the layout's current
 * plugin. Only while that plugin ID is 1006 does it listen for quote stock changes. Each change
 * stores the stock on the view model and runs RefreshAllData. RefreshAllData either redraws the
 * chart or reloads product info and pushes CanCrossDelist into both child grids before refreshing
 * them. Loaded and Unloaded attach and detach the shared layout and quote events, and each
 * subscription removes the handler before adding it, so repeated loads keep a single subscription.
 */
using Eirt.Continuous.T2;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.ViewModel;
using HSUCF.WPF.Core;
using COM.Model;
using DB.Database;
using COM.Layout;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using H5SDK.QuotaModule.Model;
using H5SDK.QuotaModule.Control.View;
using COM.XmlOperate;

namespace H5SDK.QuotaModule.View
{
    public partial class EntrustMatchDataGrid : QuotationBase
    {
        /// <summary>
        /// Reads and writes DataContext, so a DataContext of any other type makes this return null.
        /// </summary>
        public EntrustMatchDataGridViewModel ViewModel
        {
            get { return this.DataContext as EntrustMatchDataGridViewModel; }
            set { this.DataContext = value; }
        }
        public EntrustMatchDataGrid()
        {
            InitializeComponent();
            this.ViewModel = new EntrustMatchDataGridViewModel();
            // ShowGridEvent runs after InitializeComponent so the named buy and sell grids already
            // exist; before it they are null and registration would do nothing.
            ShowGridEvent();
            LayoutOperation.CurLayout.curPluginIdChanged -= new LayoutOperation.CurPluginIdChanged(PluginIdChanged);
            LayoutOperation.CurLayout.curPluginIdChanged += new LayoutOperation.CurPluginIdChanged(PluginIdChanged);
        }

        private void PluginIdChanged()
        {
            // Any other plugin ID detaches the quote handler, so stock changes made while another
            // plugin is current do not refresh this panel; on switching back the stock is read
            // again from Database.QuoteStock and everything is refreshed.
            if (LayoutOperation.CurLayout.CurPluginId == 1006)// 报价面板插件ID
            {
                Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
                Database.OnQuoteStockChangeEvent += QuoteStockChangeEvent;
                if (this.ViewModel != null)
                {
                    this.ViewModel.CurrentStock = Database.QuoteStock;
                }
                RefreshAllData();
            }
            else
            {
                Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
            }
        }

        /// <summary>
        /// 加载事件
        /// </summary>
        private void EntrustMatchQuotation_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded releases the shared events; a panel loaded again takes them again.
            LayoutOperation.CurLayout.curPluginIdChanged -= new LayoutOperation.CurPluginIdChanged(PluginIdChanged);
            LayoutOperation.CurLayout.curPluginIdChanged += new LayoutOperation.CurPluginIdChanged(PluginIdChanged);
            // Unlike PluginIdChanged, this does not refresh directly; the refresh comes from
            // ApplyTopViewBySelectedIndex after the tab is reset to 0.
            if (LayoutOperation.CurLayout.CurPluginId == 1006)
            {
                Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
                Database.OnQuoteStockChangeEvent += QuoteStockChangeEvent;
            }
            if (this.ViewModel != null)
            {
                this.ViewModel.CurrentStock = Database.QuoteStock;
            }
            if (topViewTabControl != null)
            {
                topViewTabControl.SelectedIndex = 0;
            }
            ApplyTopViewBySelectedIndex();
        }
        /// <summary>
        /// 卸载事件: the shared layout and quote events would keep a closed panel alive and called
        /// </summary>
        private void EntrustMatchQuotation_Unloaded(object sender, RoutedEventArgs e)
        {
            LayoutOperation.CurLayout.curPluginIdChanged -= new LayoutOperation.CurPluginIdChanged(PluginIdChanged);
            Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
        }
        /// <summary>
        /// 产品改变事件
        /// </summary>
        private void QuoteStockChangeEvent(Stock stock, EventArgs args)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.CurrentStock = stock;
            }
            RefreshAllData();
        }

        /// <summary>
        /// 刷新所有数据(走势页签选中时刷新分析主控件,否则刷新买卖盘数据)
        /// </summary>
        public void RefreshAllData(bool refreshTrend = true)
        {
            // Both conditions are needed: with the trend tab selected and refreshTrend false,
            // product info and both grids are reloaded instead of the chart.
            if (IsTrendPanelSelected() & refreshTrend)
            {
                RefreshAnalyseMainControls();
                return;
            }
            // Product info is fetched first because it sets CanCrossDelist, which
            // RefreshBuyAndSellEntrustData then copies into each grid.
            GetGoodInfo(this.ViewModel.CurrentStock);
            RefreshBuyAndSellEntrustData();
        }

        /// <summary>
        /// 刷新买卖盘数据(挡位行情)
        /// </summary>
        public void RefreshBuyAndSellEntrustData()
        {
            // 刷新买盘
            if (buy_entrustMatchGrid != null)
            {
                // Each grid gets the flag before RefreshData so its refresh sees the current
                // product's value.
                buy_entrustMatchGrid.ViewModel.CanCrossDelist = this.ViewModel.CanCrossDelist;
                buy_entrustMatchGrid.RefreshData();
            }
            // 刷新卖盘
            if (sell_entrustMatchGrid != null)
            {
                sell_entrustMatchGrid.ViewModel.CanCrossDelist = this.ViewModel.CanCrossDelist;
                sell_entrustMatchGrid.RefreshData();
            }
        }

        /// <summary>
        /// 刷新分析主控件
        /// </summary>
        private void RefreshAnalyseMainControls()
        {
            // Returns without drawing unless the trend tab is showing, the chart and its view
            // model exist and Database.QuoteStock is set.
            if (!IsTrendPanelSelected() || trendChart == null || trendChart.ViewModel == null || Database.QuoteStock == null)
            {
                return;
            }
            try
            {
                trendChart.SetAnalyseZIndexFormer();
            }
            catch (Exception ex)
            {
                // Failures are logged instead of thrown, so a chart error does not break the
                // stock-change or tab-switch path that called this.
                UcfContext.LogError(string.Format("刷新分析主控件失败: {0}", ex.Message), null);
            }
        }

        /// <summary>
        /// 获取产品详情
        /// </summary>
        public void GetGoodInfo(Stock stock)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.GetGoodInfo(stock);
            }
        }


        /// <summary>
        /// 设置浏览盘
        /// </summary>
        /// <param name="isBrowseMarket">true:浏览盘,false:非浏览盘</param>
        public void setBrowshMarket(bool isBrowseMarket)
        {
            // Both grids change browse state before RefreshAllData so the reload uses the new
            // mode.
            buy_entrustMatchGrid.SetBrowseStatus(isBrowseMarket);
            sell_entrustMatchGrid.SetBrowseStatus(isBrowseMarket);
            RefreshAllData();
        }

        /// <summary>
        /// 页签切换事件
        /// </summary>
        private void TopViewTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyTopViewBySelectedIndex();
        }

        /// <summary>
        /// 根据选中的页签切换买卖盘与走势图的显示
        /// </summary>
        private void ApplyTopViewBySelectedIndex()
        {
            if (topViewTabControl == null || entrustMatchGridDetail == null || trendChartGrid == null)
            {
                return;
            }
            // Index 1 shows the chart and hides the grids; every other index, including -1 when
            // nothing is selected, shows the grids.
            bool showTrend = topViewTabControl.SelectedIndex == 1;
            entrustMatchGridDetail.Visibility = showTrend ? Visibility.Collapsed : Visibility.Visible;
            trendChartGrid.Visibility = showTrend ? Visibility.Visible : Visibility.Collapsed;
            RefreshAllData();
        }

        /// <summary>
        /// 切换走势图视图
        /// </summary>
        /// <param name="showKLine">true:K线,false:分时</param>
        public void SwitchTrendChartView(bool showKLine)
        {
            // The panel ID is set first so it is already in place when the refresh below runs.
            LayoutOperation.CurLayout.CurPanelId = showKLine
                ? Convert.ToInt32(LayoutOperation.PANELTYPE.KLINE)
                : Convert.ToInt32(LayoutOperation.PANELTYPE.TREND);
            // Changing SelectedIndex raises the tab's selection change, whose handler runs
            // ApplyTopViewBySelectedIndex, so returning here avoids a second refresh; when the tab
            // is already at 1 the refresh is called directly.
            if (topViewTabControl != null && topViewTabControl.SelectedIndex != 1)
            {
                topViewTabControl.SelectedIndex = 1;
                return;
            }
            ApplyTopViewBySelectedIndex();
        }

        /// <summary>
        /// 显示走势图页签
        /// </summary>
        public void ShowTrendChartView()
        {
            if (topViewTabControl != null && topViewTabControl.SelectedIndex != 1)
            {
                topViewTabControl.SelectedIndex = 1;
                return;
            }
            ApplyTopViewBySelectedIndex();
        }

        private bool IsTrendPanelSelected()
        {
            // A missing tab control counts as the grid view.
            return topViewTabControl != null && topViewTabControl.SelectedIndex == 1;
        }

        /// <summary>
        /// Both overrides act only on child grids that exist; the constructor calls this one after
        /// InitializeComponent.
        /// </summary>
        public override void ShowGridEvent()
        {
            RegisterBuyAndSellEntrustEvents();
        }

        public override void HideGridEvent()
        {
            UnregisterBuyAndSellEntrustEvents();
        }

        private void RegisterBuyAndSellEntrustEvents()
        {
            if (buy_entrustMatchGrid != null)
            {
                buy_entrustMatchGrid.RegeditDataGridEvent();
            }
            if (sell_entrustMatchGrid != null)
            {
                sell_entrustMatchGrid.RegeditDataGridEvent();
            }
        }

        private void UnregisterBuyAndSellEntrustEvents()
        {
            if (buy_entrustMatchGrid != null)
            {
                buy_entrustMatchGrid.UnRegeditDatagridEvent();
            }
            if (sell_entrustMatchGrid != null)
            {
                sell_entrustMatchGrid.UnRegeditDatagridEvent();
            }
        }
    }
}
