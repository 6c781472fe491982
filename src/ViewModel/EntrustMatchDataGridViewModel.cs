/*
 * Holds the stock shown by the quote panel and a cross-delist flag read from the goods query for
 * that stock.
 */
using HSUCF.WPF.Core;
using COM.Model;
using COM.Layout;
using H5SDK.Connection;
using System.Windows;
using HSUCF.WPF.Controls;
using COM.T2;
using COM.XmlOperate;
using Eirt.Continuous.T2;
using DB.Database;
using H5SDK.QuotaModule.Model;

namespace H5SDK.QuotaModule.ViewModel
{
    /// <summary>
    /// 买委托数据表格ViewModel
    /// </summary>
    public class EntrustMatchDataGridViewModel : ViewModelBase
    {
        public Stock CurrentStock
        {
            get { return GetValue(() => this.CurrentStock); }
            set { SetValue(() => this.CurrentStock, value); }
        }

        public bool CanCrossDelist { get; private set; }
        public bool isLoaded { get; private set; }


        public EntrustMatchDataGridViewModel()
        {

        }

        public void GetGoodInfo(Stock stock)
        {
            int value;

            // A null stock passes a null product code to the query. If the query returns false,
            // the helper is called with a null table. CanCrossDelist is then set from the out
            // value: nonzero gives true and 0 gives false.
            if (!T2Service.GetGoodsInfo2(stock?.ProdCode, out value))
            {
                COM.T2.T2Helper.ChangeCMDDateTable(305630, null);

                CanCrossDelist = false;
            }
            CanCrossDelist = value == 0 ? false : true;
        }
    }
}
