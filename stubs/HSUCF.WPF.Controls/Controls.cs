// Stand-in for the client's HSUCF.WPF.Controls: each control is the plain WPF control it extends,
// with the few members the module reads added; no theme of its own.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HSUCF.WPF.Controls
{
    public class HsButton : Button { }

    public class HsListBox : ListBox { }

    /// <summary>
    /// The client's quote grid: fixed header and row heights (the module counts rows by them) and no
    /// new-row placeholder (every row is a product).
    /// </summary>
    public class HsDataGrid : DataGrid
    {
        static HsDataGrid()
        {
            CanUserAddRowsProperty.OverrideMetadata(typeof(HsDataGrid), new FrameworkPropertyMetadata(false));
            ColumnHeaderHeightProperty.OverrideMetadata(typeof(HsDataGrid), new FrameworkPropertyMetadata(30.0));
            RowHeightProperty.OverrideMetadata(typeof(HsDataGrid), new FrameworkPropertyMetadata(22.0));
        }
    }

    /// <summary>A tab control that selects no tab by itself: the screen sets its starting tab.</summary>
    public class HsTabControl : TabControl
    {
        private bool selectedBeforeGenerated;

        protected override void OnInitialized(EventArgs e)
        {
            // TabControl selects its first tab once its tabs are made; the handler before its own
            // notes whether a tab was chosen, the one after undoes a choice it made alone.
            ItemContainerGenerator.StatusChanged += (s, a) => selectedBeforeGenerated = SelectedIndex >= 0;
            base.OnInitialized(e);
            ItemContainerGenerator.StatusChanged += (s, a) =>
            {
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && !selectedBeforeGenerated)
                {
                    SelectedIndex = -1;
                }
            };
        }
    }

    public class HsWindow : Window { }

    public class HsContextMenu : ContextMenu
    {
        public Visibility IsPolygonVisible { get; set; }

        public Thickness ItemMargin { get; set; }
    }

    /// <summary>A drop-down whose face shows Content; every choice raises SelectionChanged, the same one again too.</summary>
    public class HsSplitButton : ComboBox
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(HsSplitButton),
                new PropertyMetadata(null, (d, e) => ((HsSplitButton)d).Text = e.NewValue?.ToString()));

        public HsSplitButton()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Text = Content?.ToString();
            // A choice is a command, not a state: clearing it lets the same entry be chosen again.
            if (SelectedIndex >= 0)
            {
                SelectedIndex = -1;
            }
        }
    }

    public class HsCheckedEventArgs : RoutedEventArgs { }

    /// <summary>A drop-down of check boxes; the checked items are CheckedItems, shown joined as InnerText.</summary>
    public class HsComboBox : ComboBox
    {
        private IList checkedItems;

        public HsComboBox()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        public event EventHandler<HsCheckedEventArgs> Checked;

        public IList CheckedItems
        {
            get { return checkedItems; }
            set
            {
                checkedItems = value;
                InnerText = string.Join(",", (value ?? new ArrayList()).Cast<object>().Select(ShowText));
                Text = InnerText;
                // The boxes already made show what the screen sets.
                foreach (object item in Items)
                {
                    if ((ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem)?.Content is CheckBox box)
                    {
                        box.IsChecked = value != null && value.Contains(item);
                    }
                }
            }
        }

        public string InnerText { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            CheckBox box = new CheckBox { Content = ShowText(item), IsChecked = checkedItems != null && checkedItems.Contains(item) };
            box.Click += (s, e) =>
            {
                ArrayList items = new ArrayList((ICollection)checkedItems ?? new ArrayList());
                items.Remove(item);
                if (box.IsChecked == true)
                {
                    items.Add(item);
                }
                CheckedItems = items;
                Checked?.Invoke(this, new HsCheckedEventArgs());
            };
            // The box is the row itself: DisplayMemberPath's template would draw it as an empty text line.
            ComboBoxItem container = (ComboBoxItem)element;
            container.ContentTemplateSelector = null;
            container.ContentTemplate = null;
            container.Content = box;
        }

        private string ShowText(object item)
        {
            object text = string.IsNullOrEmpty(DisplayMemberPath) ? item : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item);
            return Convert.ToString(text);
        }
    }

    /// <summary>A date picker whose Value is empty until a date is chosen.</summary>
    public class HsDatePicker : DatePicker
    {
        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (SelectedDate.HasValue)
            {
                DisplayDate = SelectedDate.Value;
            }
        }
    }

    /// <summary>Previous / next page buttons over PageIndex (from 1), PageSize and TotalCount.</summary>
    public class HsPagination : UserControl
    {
        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register("PageIndex", typeof(int), typeof(HsPagination),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageChanged));
        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(HsPagination), new PropertyMetadata(1, OnPageChanged));
        public static readonly DependencyProperty TotalCountProperty =
            DependencyProperty.Register("TotalCount", typeof(int), typeof(HsPagination), new PropertyMetadata(0, OnPageChanged));

        private readonly TextBlock pageText = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };

        public HsPagination()
        {
            Button previous = new Button { Content = "上一页" };
            Button next = new Button { Content = "下一页" };
            previous.Click += (s, e) => MoveTo(PageIndex - 1);
            next.Click += (s, e) => MoveTo(PageIndex + 1);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(previous);
            panel.Children.Add(pageText);
            panel.Children.Add(next);
            Content = panel;
            RefreshText();
        }

        public event EventHandler PageIndexChanged;

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int TotalCount
        {
            get { return (int)GetValue(TotalCountProperty); }
            set { SetValue(TotalCountProperty, value); }
        }

        private int PageCount
        {
            get { return PageSize > 0 ? Math.Max(1, (TotalCount + PageSize - 1) / PageSize) : 1; }
        }

        private void MoveTo(int index)
        {
            if (index >= 1 && index <= PageCount && index != PageIndex)
            {
                PageIndex = index;
                PageIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HsPagination)d).RefreshText();
        }

        private void RefreshText()
        {
            pageText.Text = string.Format("{0} / {1}", PageIndex, PageCount);
        }
    }

    public static class HsMessageBox
    {
        public static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static MessageBoxResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static MessageBoxResult Show(Window owner, string text)
        {
            return owner == null ? MessageBox.Show(text) : MessageBox.Show(owner, text);
        }

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button)
        {
            return owner == null ? MessageBox.Show(text, caption, button) : MessageBox.Show(owner, text, caption, button);
        }

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return owner == null
                ? MessageBox.Show(text, caption, button, icon, defaultResult)
                : MessageBox.Show(owner, text, caption, button, icon, defaultResult);
        }
    }

    public static class TreeHelper
    {
        /// <summary>Depth-first search of the visual tree for a T named childName.</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (child as FrameworkElement)?.Name == childName)
                {
                    return found;
                }
                T inner = FindChild<T>(child, childName);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }
    }
}
