/*
 * Holds the bindable state of one product card. That state is the stock; the sell-side and
 * buy-side lowest and highest price and the smallest, largest and total quantity; and flags for
 * detail, optional and selection. Each setter stores its value, then raises change notifications
 * for itself and for every read-only property computed from it, so bound display texts refresh
 * with the raw value. Setters do not compare old and new values, so every assignment notifies.
 * Display texts are computed on each read: a positive amount appears with no decimals, and zero or
 * a negative amount appears as "--".
 */
using COM.Model;
using HSUCF.WPF.Core;

namespace H5SDK.QuotaModule.Model
{
    /// <summary>
    /// 商品卡片数据模型
    /// </summary>
    public class ProductCardModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields carry no validation, so nothing enforces that a minimum is at most its
        /// maximum or that totals agree with anything else.
        /// </summary>
        private Stock stock;
        private decimal sellMinPrice;
        private decimal sellMaxPrice;
        private decimal sellMinQuantity;
        private decimal sellMaxQuantity;
        private decimal sellTotalQuantity;
        private decimal buyMinPrice;
        private decimal buyMaxPrice;
        private decimal buyMinQuantity;
        private decimal buyMaxQuantity;
        private decimal buyTotalQuantity;
        /// <summary>
        /// All three flags start false, so a new card shows "+" and is unselected until
        /// ProductCardCtrl sets them.
        /// </summary>
        private bool _IsDetailExpanded = false;
        private bool _IsInOptional = false;
        private bool _IsSelected = false;

        /// <summary>
        /// 卡片对应的股票信息
        /// </summary>
        public Stock Stock
        {
            get { return stock; }
            // ProductName, ProductCode and DisplayName have no fields of their own, so this setter
            // also raises their names. Without that, a bound name would keep showing the previous
            // stock.
            set
            {
                stock = value;
                OnPropertyChanged("Stock");
                OnPropertyChanged("ProductName");
                OnPropertyChanged("ProductCode");
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName
        {
            // A null stock or a null name yields an empty string, never null.
            get { return Stock?.ProdName ?? string.Empty; }
        }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode
        {
            get { return Stock?.ProdCode ?? string.Empty; }
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // For a stock named A with code B the text is "A (B)". A null ProdName gives "
                // (B)", because string.Format writes null as empty, and a null code gives "A ()"
                // through ProductCode.
                return Stock == null ? string.Empty : string.Format("{0} ({1})", Stock.ProdName, ProductCode);
            }
        }

        /// <summary>
        /// 卖盘最低价
        /// </summary>
        public decimal SellMinPrice
        {
            get { return sellMinPrice; }
            // Every amount setter below repeats this store-then-notify pattern. The second name
            // must match its Text property exactly, or that text will not refresh when the amount
            // changes.
            set
            {
                sellMinPrice = value;
                OnPropertyChanged("SellMinPrice");
                OnPropertyChanged("SellMinPriceText");
            }
        }

        /// <summary>
        /// 卖盘最高价
        /// </summary>
        public decimal SellMaxPrice
        {
            get { return sellMaxPrice; }
            set
            {
                sellMaxPrice = value;
                OnPropertyChanged("SellMaxPrice");
                OnPropertyChanged("SellMaxPriceText");
            }
        }

        /// <summary>
        /// 卖盘最小数量
        /// </summary>
        public decimal SellMinQuantity
        {
            get { return sellMinQuantity; }
            set
            {
                sellMinQuantity = value;
                OnPropertyChanged("SellMinQuantity");
                OnPropertyChanged("SellMinQuantityText");
            }
        }

        /// <summary>
        /// 卖盘最大数量
        /// </summary>
        public decimal SellMaxQuantity
        {
            get { return sellMaxQuantity; }
            set
            {
                sellMaxQuantity = value;
                OnPropertyChanged("SellMaxQuantity");
                OnPropertyChanged("SellMaxQuantityText");
            }
        }

        /// <summary>
        /// 卖盘总数量
        /// </summary>
        public decimal SellTotalQuantity
        {
            get { return sellTotalQuantity; }
            set
            {
                sellTotalQuantity = value;
                OnPropertyChanged("SellTotalQuantity");
                OnPropertyChanged("SellTotalQuantityText");
            }
        }

        /// <summary>
        /// 卖盘最低价显示文本
        /// </summary>
        public string SellMinPriceText
        {
            // For example, 12.7 shows as "13", while 0 or -3 shows as "--". A genuine zero price
            // therefore never appears as a number.
            get { return SellMinPrice > 0 ? SellMinPrice.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 卖盘最高价显示文本
        /// </summary>
        public string SellMaxPriceText
        {
            get { return SellMaxPrice > 0 ? SellMaxPrice.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 卖盘最小数量显示文本
        /// </summary>
        public string SellMinQuantityText
        {
            // Quantities follow the same rule, so fractional quantities are rounded for display:
            // 2.4 shows as "2".
            get { return SellMinQuantity > 0 ? SellMinQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 卖盘最大数量显示文本
        /// </summary>
        public string SellMaxQuantityText
        {
            get { return SellMaxQuantity > 0 ? SellMaxQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 卖盘总数量显示文本
        /// </summary>
        public string SellTotalQuantityText
        {
            get { return SellTotalQuantity > 0 ? SellTotalQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 买盘最低价
        /// </summary>
        public decimal BuyMinPrice
        {
            get { return buyMinPrice; }
            set
            {
                // The buy-side properties mirror the sell side one for one, with the same
                // notification pairs.
                buyMinPrice = value;
                OnPropertyChanged("BuyMinPrice");
                OnPropertyChanged("BuyMinPriceText");
            }
        }

        /// <summary>
        /// 买盘最高价
        /// </summary>
        public decimal BuyMaxPrice
        {
            get { return buyMaxPrice; }
            set
            {
                buyMaxPrice = value;
                OnPropertyChanged("BuyMaxPrice");
                OnPropertyChanged("BuyMaxPriceText");
            }
        }

        /// <summary>
        /// 买盘最小数量
        /// </summary>
        public decimal BuyMinQuantity
        {
            get { return buyMinQuantity; }
            set
            {
                buyMinQuantity = value;
                OnPropertyChanged("BuyMinQuantity");
                OnPropertyChanged("BuyMinQuantityText");
            }
        }

        /// <summary>
        /// 买盘最大数量
        /// </summary>
        public decimal BuyMaxQuantity
        {
            get { return buyMaxQuantity; }
            set
            {
                buyMaxQuantity = value;
                OnPropertyChanged("BuyMaxQuantity");
                OnPropertyChanged("BuyMaxQuantityText");
            }
        }

        /// <summary>
        /// 买盘总数量
        /// </summary>
        public decimal BuyTotalQuantity
        {
            get { return buyTotalQuantity; }
            set
            {
                buyTotalQuantity = value;
                OnPropertyChanged("BuyTotalQuantity");
                OnPropertyChanged("BuyTotalQuantityText");
            }
        }

        /// <summary>
        /// 买盘最低价显示文本
        /// </summary>
        public string BuyMinPriceText
        {
            // Same positive-or-dash rule as the sell texts, using the buy-side values.
            get { return BuyMinPrice > 0 ? BuyMinPrice.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 买盘最高价显示文本
        /// </summary>
        public string BuyMaxPriceText
        {
            get { return BuyMaxPrice > 0 ? BuyMaxPrice.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 买盘最小数量显示文本
        /// </summary>
        public string BuyMinQuantityText
        {
            get { return BuyMinQuantity > 0 ? BuyMinQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 买盘最大数量显示文本
        /// </summary>
        public string BuyMaxQuantityText
        {
            get { return BuyMaxQuantity > 0 ? BuyMaxQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 买盘总数量显示文本
        /// </summary>
        public string BuyTotalQuantityText
        {
            get { return BuyTotalQuantity > 0 ? BuyTotalQuantity.ToString("F0") : "--"; }
        }

        /// <summary>
        /// 详情是否展开
        /// </summary>
        public bool IsDetailExpanded
        {
            get { return _IsDetailExpanded; }
            set
            {
                // Raising DetailButtonText alongside keeps a bound button label in step with the
                // flag.
                _IsDetailExpanded = value;
                OnPropertyChanged("IsDetailExpanded");
                OnPropertyChanged("DetailButtonText");
            }
        }

        /// <summary>
        /// 详情按钮文本
        /// </summary>
        public string DetailButtonText
        {
            get { return IsDetailExpanded ? "详" : "详"; }
        }

        /// <summary>
        /// 是否在自选列表中
        /// </summary>
        public bool IsInOptional
        {
            get { return _IsInOptional; }
            set
            {
                // ProductCardCtrl sets this from the optional list on load and after each toggle,
                // and OptionalButtonText follows it.
                _IsInOptional = value;
                OnPropertyChanged("IsInOptional");
                OnPropertyChanged("OptionalButtonText");
            }
        }

        /// <summary>
        /// 自选按钮文本
        /// </summary>
        public string OptionalButtonText
        {
            // Shows "-" while the product is in the list and "+" otherwise, which matches what the
            // next click on the optional button will do.
            get { return IsInOptional ? "-" : "+"; }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // ProductCardCtrl clears this on every card model in the parent ItemsControl
                // before setting it on the clicked one, so after a click through that handler only
                // one card there stays selected.
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
