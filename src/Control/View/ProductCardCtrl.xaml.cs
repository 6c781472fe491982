/*
 * Drives one product card whose ProductCardModel is the DataContext. On Loaded and on the optional
 * button, membership in the optional list is found the same way: pick a market id, look up its
 * plate name in XmlGlobal.marketBelongList, then search Database.OptionStockList under that plate
 * by ProdCode. The button toggles membership, updates IsInOptional and saves the whole
 * OptionStockList through XMLOperate. A left click makes this product the quote stock and leaves
 * only this card selected among the items of the nearest parent ItemsControl. The detail button
 * and a double-click switch the layout's plugin id, and errors are logged, with a message box on
 * the button and double-click paths.
 */
using COM.Layout;
using COM.Model;
using COM.XmlOperate;
using H5SDK.QuotaModule.Model;
using HSUCF.WPF.Controls;
using HSUCF.WPF.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DB.Database;

namespace H5SDK.QuotaModule.Control.View
{
	public partial class ProductCardCtrl : UserControl
	{
		/// <summary>
		/// As an as-cast this is null when DataContext is not a ProductCardModel, and every handler
		/// returns early on a null model or a null Stock.
		/// </summary>
		public ProductCardModel CurrCardModel
		{
			get
			{
				return base.DataContext as ProductCardModel;
			}
			set
			{
				base.DataContext = value;
			}
		}

		public ProductCardCtrl()
		{
			this.InitializeComponent();
			// 初始化控件状态
			this.Loaded += ProductCardCtrl_Loaded;
		}

		/// <summary>
		/// 控件加载完成后初始化状态
		/// </summary>
		private void ProductCardCtrl_Loaded(object sender, RoutedEventArgs e)
		{
			// 如果有卡片模型数据，检查自选状态
			if (CurrCardModel?.Stock != null)
			{
				CheckOptionalStatus();
			}
		}

		/// <summary>
		/// 检查当前商品是否在自选列表中
		/// </summary>
		private void CheckOptionalStatus()
		{
			if (CurrCardModel?.Stock == null) return;

			try
			{
				// 获取当前市场的自选列表
				int currentMarketId = (11116 == Database.CurMainMenuID) ? Database.BrowserMarketID : Database.CurMainMenuID;
				// When the main menu id equals 11116 the browser market id is used instead.
				// BtnOptional_Click repeats this choice, so both read the same list.
				var marketBelong = GlobalData.GetMarketBelongInfo(XmlGlobal.marketBelongList, currentMarketId);
				
				if (marketBelong == null) return;
				
				string block = marketBelong.PlateName;
				// A missing plate name, or no list for that plate, counts as not in the optional
				// list.
				if (string.IsNullOrEmpty(block) || !Database.OptionStockList.ContainsKey(block))
				{
					CurrCardModel.IsInOptional = false;
					return;
				}

				var optionalStocks = Database.OptionStockList[block];
				// Matching is by ProdCode, not by reference, so a different Stock instance with
				// the same code still counts as present.
				CurrCardModel.IsInOptional = optionalStocks.Any(s => s.ProdCode == CurrCardModel.Stock.ProdCode);
			}
			catch (Exception ex)
			{
				// Failures are only logged, and IsInOptional keeps its previous value.
				UcfContext.LogError(string.Format("检查自选状态失败: {0}", ex.Message));
			}
		}

		/// <summary>
		/// 自选按钮点击事件处理
		/// </summary>
		private void BtnOptional_Click(object sender, RoutedEventArgs e)
		{
			// Marks the click handled so the routed event does not reach handlers on ancestors.
			e.Handled = true;
			if (CurrCardModel?.Stock == null) return;

			try
			{
				// 获取当前市场信息
				int currentMarketId = (11116 == Database.CurMainMenuID) ? Database.BrowserMarketID : Database.CurMainMenuID;
				var marketBelong = GlobalData.GetMarketBelongInfo(XmlGlobal.marketBelongList, currentMarketId);
				
				if (marketBelong == null)
				{
					return;
				}
				
				string block = marketBelong.PlateName;
				// Unlike the check on load, nothing changes here when the plate has no list, so
				// adding never creates a new list.
				if (string.IsNullOrEmpty(block) || !Database.OptionStockList.ContainsKey(block))
				{
					return;
				}
				
				var optionalStocks = Database.OptionStockList[block];
				
				// The toggle direction comes from IsInOptional. If the flag says present but no
				// entry matches the code, nothing is removed and the flag stays true.
				if (CurrCardModel.IsInOptional)
				{
					// 从自选中移除
					var stockToRemove = optionalStocks.FirstOrDefault(s => s.ProdCode == CurrCardModel.Stock.ProdCode);
					if (stockToRemove != null)
					{
						// Only the first entry with a matching code is removed, and the flag and
						// the saved file change only after an actual removal.
						optionalStocks.Remove(stockToRemove);
						CurrCardModel.IsInOptional = false;
						
						// 保存自选数据
						XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList, Database.CurMainMenuID);
						
						UcfContext.LogInfo(string.Format("已从自选移除: {0}", CurrCardModel.Stock.ProdCode));
					}
				}
				else
				{
					// 添加到自选
					if (!optionalStocks.Any(s => s.ProdCode == CurrCardModel.Stock.ProdCode))
					{
						// The cast throws when Stock is not a CCERStock. Add is then never
						// reached, and the catch below logs the error and shows a message box.
						optionalStocks.Add((CCERStock)CurrCardModel.Stock);
						CurrCardModel.IsInOptional = true;
						
						// 保存自选数据
						XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList, Database.CurMainMenuID);
						
						UcfContext.LogInfo(string.Format("已添加到自选: {0}", CurrCardModel.Stock.ProdCode));
					}
				}
			}
			catch (Exception ex)
			{
				UcfContext.LogError(string.Format("自选操作失败: {0}", ex.Message));
				HsMessageBox.Show($"自选操作失败：{ex.Message}", "错误");
			}
		}

		/// <summary>
		/// 详情按钮点击事件处理
		/// </summary>
		private void BtnDetail_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (CurrCardModel?.Stock == null) return;

			try
			{
				// 设置当前行情股票为当前卡片的股票
				Database.SetQuoteStock(CurrCardModel.Stock, "ProductCardCtrl.BtnDetail_Click", true);
				
				// 跳转到F10菜单（ID: 1006）
				LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.Quote);
				LayoutOperation.CurLayout.CurPluginId = 1006; // F10菜单ID

				UcfContext.LogInfo(string.Format("跳转到F10菜单: {0}", CurrCardModel.Stock.ProdCode));
			}
			catch (Exception ex)
			{
				UcfContext.LogError(string.Format("跳转F10菜单失败: {0}", ex.Message));
				HsMessageBox.Show($"跳转F10菜单失败：{ex.Message}", "错误");
			}
		}

		/// <summary>
		/// 卡片左键点击事件处理
		/// </summary>
		private void Card_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (CurrCardModel?.Stock == null) return;

			try
			{
				// 设置当前行情股票
				Database.SetQuoteStock(CurrCardModel.Stock, "ProductCardCtrl.Card_MouseLeftButtonDown", true);
				
				// 更新卡片选中状态 - 清除其他卡片的选中状态
				ClearAllCardSelection();
				// Clearing runs before this card is marked because this card's own model is among
				// the items being cleared; in the other order it would be reset too.
				CurrCardModel.IsSelected = true;
				
				UcfContext.LogInfo(string.Format("选择商品: {0}", CurrCardModel.Stock.ProdCode));
			}
			catch (Exception ex)
			{
				UcfContext.LogError(string.Format("选择商品失败: {0}", ex.Message));
			}
		}

		/// <summary>
		/// 清除所有卡片的选中状态
		/// </summary>
		private void ClearAllCardSelection()
		{
			try
			{
				// 通过父级ItemsControl获取所有卡片数据项
				DependencyObject parent = VisualTreeHelper.GetParent(this);
				// Climbs the visual tree to the nearest ItemsControl. If none is found, no other
				// card is cleared.
				while (parent != null && !(parent is ItemsControl))
				{
					parent = VisualTreeHelper.GetParent(parent);
				}

				if (parent is ItemsControl itemsControl)
				{
					foreach (var item in itemsControl.Items)
					{
						// Items of any other type are skipped.
						if (item is ProductCardModel card)
						{
							card.IsSelected = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				UcfContext.LogError(string.Format("清除卡片选中状态失败: {0}", ex.Message));
			}
		}

		/// <summary>
		/// 卡片双击事件处理
		/// </summary>
		private void Card_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (CurrCardModel?.Stock == null) return;

			try
			{
				// 检查双击是否来自Header区域，如果是则不处理
				var originalSource = e.OriginalSource as DependencyObject;
				// Walks from the clicked element up to this control. If any element on the way is
				// a Grid named Header, the double-click is ignored.
				while (originalSource != null && originalSource != this)
				{
					if (originalSource is Grid && ((Grid)originalSource).Name == "Header")
					{
						// 如果来自Header区域，不处理双击事件
						return;
					}
					originalSource = VisualTreeHelper.GetParent(originalSource);
				}

				// Unlike the detail button, this path adds the stock to the global tabs and
				// changes only the plugin id, leaving the panel id as it was.
				Database.AddStockToGlobalTabs(CurrCardModel.Stock, "ProductCardCtrl.Card_MouseDoubleClick");
				// 双击卡片跳转到挂单信息菜单
				LayoutOperation.CurLayout.CurPluginId = 1006;

				UcfContext.LogInfo(string.Format("跳转到挂单信息菜单: {0}", CurrCardModel.Stock.ProdCode));
			}
			catch (Exception ex)
			{
				UcfContext.LogError(string.Format("跳转挂单信息菜单失败: {0}", ex.Message));
				HsMessageBox.Show($"跳转挂单信息菜单失败：{ex.Message}", "错误");
			}
		}
	}
}
