using COM.XmlOperate;
using System;
using System.Windows;
using System.Windows.Controls;

namespace H5SDK.QuotaModule.Base
{
	/// <summary>
	/// 行情模块基类
	/// </summary>
    public class QuotationBase : UserControl
    {
        /// <summary>
        /// 隐藏主控件事件
        /// </summary>
        public virtual void HideMainCtrlEvent()
        {

        }

        /// <summary>
        /// 展示主控件事件
        /// </summary>
        public virtual void ShowMainCtrlEvent()
        {

        }

        /// <summary>
        /// 隐藏数据列表菜单事件（不隐藏主菜单）
        /// </summary>
        public virtual void HideGridEvent()
        {

        }

		/// <summary>
		/// 重新登录隐藏数据列表菜单事件（不隐藏主菜单）
		/// </summary>
		public virtual void ReLoginHideGridEvent()
		{

		}
		/// <summary>
		/// 展示数据列表菜单事件（不展示主菜单）
		/// </summary>
		public virtual void ShowGridEvent()
        {

        }
		/// <summary>
		/// 初始化行情数据，如果不为0即指定行情表格菜单
		/// </summary>
		public virtual void InitialQuotationData(int menuId)
		{

		}

		/// <summary>
		/// 初始化行情设置结构
		/// </summary>
		public virtual void InitialMarketMenu()
		{

		}

		/// <summary>
		/// 快捷买卖
		/// </summary>
		public virtual void RegeditQuickBuySell(Action<decimal> quickBuy,Action<decimal> quickSell)
		{

		}

		/// <summary>
		/// 获得组件xml配置文件信息
		/// </summary>
		public virtual ConfigGroup GetConfigGroup()
		{
			// The base screen has no settings group and always returns null here, so anything
			// reading this value must handle null unless the derived screen overrides this method
			// to return its own group.
			return null;
		}
	}
}
