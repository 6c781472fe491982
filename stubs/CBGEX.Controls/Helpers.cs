// Stand-in for the client's CBGEX.Controls helpers: visual-tree lookups, the order-price rule,
// the quote converters and the constants the module reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CBGEX.Controls.CONST;
using COM.Model;

namespace CBGEX.Controls
{
    public enum ShiGeGridName
    {
        ssDataGrid
    }
}

namespace CBGEX.Controls.CONST
{
    public enum EntrustType
    {
        Buyin,
        Sellout
    }
}

namespace CBGEX.Controls.UIHelp
{
    public static class UICommerHelp
    {
        /// <summary>The first descendant of type T named name, or null.</summary>
        public static T GetChildObject<T>(this DependencyObject obj, string name) where T : FrameworkElement
        {
            return Descendants(obj).OfType<T>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>Every descendant of type T.</summary>
        public static List<T> GetChildObjects<T>(this DependencyObject obj, Type type) where T : FrameworkElement
        {
            return Descendants(obj).OfType<T>().Where(e => type.IsInstanceOfType(e)).ToList();
        }

        /// <summary>The T under the point (relative to reference), or null.</summary>
        public static T TryFindFromPoint<T>(this UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject hit = reference.InputHitTest(point) as DependencyObject;
            while (hit != null && !(hit is T))
            {
                hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            }
            return hit as T;
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            if (parent is FrameworkElement element)
            {
                element.ApplyTemplate();
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (DependencyObject inner in Descendants(child))
                {
                    yield return inner;
                }
            }
        }
    }

    /// <summary>Whether the client is busy with a modal operation (order windows are then not opened).</summary>
    public static class LoadingHelper
    {
        public static bool IsLock { get; set; }
    }
}

namespace CBGEX.Controls.BizHelper
{
    public static class PriceHelper
    {
        /// <summary>The best price of the given side's levels, else the first non-zero fallback.</summary>
        public static decimal GetPrice(List<PriceLevel> priceGroup, EntrustType type, params decimal[] fallbacks)
        {
            PriceLevel best = priceGroup?.FirstOrDefault(l => l.Price > 0);
            if (best != null)
            {
                return best.Price;
            }
            return fallbacks.FirstOrDefault(p => p > 0);
        }
    }
}

namespace CBGEX.Controls.Converter
{
    /// <summary>A percentage figure, e.g. 1.5 as "1.50%".</summary>
    public class PercentageConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : System.Convert.ToDecimal(value).ToString("0.00") + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A volume or amount, in 万 above ten thousand.</summary>
    public class ConvertCount : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            decimal count = System.Convert.ToDecimal(value);
            return Math.Abs(count) >= 10000 ? (count / 10000).ToString("0.00") + "万" : count.ToString("0.##");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A price with two decimals; zero shows as "--".</summary>
    public class ConvertFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            decimal number = System.Convert.ToDecimal(value);
            return number == 0 ? "--" : number.ToString("0.00");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
