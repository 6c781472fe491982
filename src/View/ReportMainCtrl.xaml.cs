/*
 * Hosts one ReportDataGrid created for menu 11114, places it in reportGrid and opens its
 * subscriptions, then forwards market status changes to it as resume or pause and unsubscribes it
 * on close.
 */
using System.Windows.Controls;
using H5SDK.QuotaModule.Base;

namespace H5SDK.QuotaModule.View
{
    public partial class ReportMainCtrl : UserControl
    {
        private QuotationBase delist_QuotaGrid;

        public ReportMainCtrl()
        {
            InitializeComponent();

            //初始化挂摘牌区域
            this.delist_QuotaGrid = new ReportDataGrid(11114) { Name = "挂摘牌" };
            Panel.SetZIndex(delist_QuotaGrid, 0);
            this.reportGrid.Children.Add(delist_QuotaGrid);
            // Called before the grid has loaded, so subscriptions open ahead of its first query.
            delist_QuotaGrid.ShowGridEvent();
        }

        /// <summary>
        /// 行情状态变更：交易状态时恢复，否则暂停
        /// </summary>
        /// <param name="status"></param>
        public void OnMarketStatusChanged(int status)
        {
            // Only a ReportDataGrid has pause and resume; status 1 resumes, any other value
            // pauses.
            if (!(this.delist_QuotaGrid is ReportDataGrid dataGrid))
            {
                return;
            }
            if(status == 1)
            {
                dataGrid.ResumeTrading();
            }
            else
            {
                dataGrid.PauseTrading();
            }
        }

        /// <summary>
        /// 关闭事件，取消订阅
        /// </summary>
        public void MainCloseEvent()
        {
            if (null != this.delist_QuotaGrid)
            {
                this.delist_QuotaGrid.HideGridEvent();
            }
        }
    }
}
