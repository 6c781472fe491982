/*
 * Defines a WPF UserControl base whose virtual members do nothing or return null, so derived
 * quotation controls override only the hooks they need.
 */
namespace H5SDK.QuotaModule.Base
{
    using COM.XmlOperate;
    using System.Windows.Controls;

    public class QuotationBase : UserControl
    {
        public virtual void HideGridEvent()
        {
        }

        public virtual void HideMainCtrlEvent()
        {
        }

        public virtual void InitialMarketMenu()
        {
        }

        public virtual void InitialQuotationData(int menuId)
        {
        }

        /// <summary>
        /// This base ignores both decimal callbacks, so neither runs unless a subclass stores and
        /// invokes them.
        /// </summary>
        public virtual void RegeditQuickBuySell(System.Action<decimal> quickBuy, System.Action<decimal> quickSell)
        {
        }

        public virtual void ShowGridEvent()
        {
        }

        public virtual void ShowMainCtrlEvent()
        {
        }

        /// <summary>
        /// Returns null unless overridden, so callers get no config group by default.
        /// </summary>
        public virtual ConfigGroup GetConfigGroup() => 
            null;
    }
}
