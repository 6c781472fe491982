/*
 * A list box item that shows one block and lets the user pick a sub-block from a button's context
 * menu. The constructor stores the block in a new view model and keeps the owning list box and its
 * selection handler. When the button loads, a menu tree is built from the block's children.
 * Picking an entry that has members updates the view model, selects this item in the list and runs
 * the stored handler once.
 */
using COM.Model;
using HSUCF.WPF.Controls;
using System.Windows;

using System.Windows.Controls;

using H5SDK.QuotaModule.Control.ViewModel;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// BlockItemCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class BlockItemCtrl : ListBoxItem
    {
        /// <summary>
        /// 模块控制器定义
        /// </summary>
        public BlockCtrlViewModel ViewModel
        {
            get { return this.DataContext as BlockCtrlViewModel; }
            set { this.DataContext = value; }
        }
        HsListBox blockmenu;
        SelectionChangedEventHandler blockxml_SelectionChanged;

        /// <summary>
        /// 模块控制器构造器
        /// </summary>
        public BlockItemCtrl(HsListBox marketmenu, SelectionChangedEventHandler MenuChangedCall,BlockInfo block)
        {
            InitializeComponent();
            this.ViewModel = new BlockCtrlViewModel();
            this.SetBlocks(block);
            blockmenu = marketmenu;
            blockxml_SelectionChanged = MenuChangedCall;       
        }

        /// <summary>
        /// 模块控制器设置模块
        /// </summary>
        public void SetBlocks(BlockInfo block)
        {
            // Any block with members fills Blockmembers and collapses the button. Otherwise only
            // the button is made visible and Blockmembers keeps its previous value.
            ViewModel.BlockInfo = block;
            this.ViewModel.BlockContent = block.Name;
            this.ViewModel.BlockAllInfos = block.Children;
            if (block.MemChildren.Count > 0)
            {
                this.ViewModel.Blockmembers = block.MemChildren;
                this.ViewModel.BtVisible = Visibility.Collapsed;
            }
            else
            {
                this.ViewModel.BtVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// 模块控制器按钮选中
        /// </summary>
        private void HsButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as HsButton).ContextMenu.IsOpen = true;
        }
             
        /// <summary>
        /// 模块控制器按钮加载完成
        /// </summary>
        private void HsButton_Loaded(object sender, RoutedEventArgs e)
        {
            HsButton bt = sender as HsButton;
            object tag = bt.Tag;
            HsContextMenu cm = new HsContextMenu();
            cm.IsPolygonVisible = Visibility.Collapsed;
            // Each time the button loads, the caption is reset to this item's own block name. A
            // name chosen earlier from the menu is replaced.
            this.ViewModel.BlockContent = this.ViewModel.BlockInfo.Name;
            this.ViewModel.BlockAllInfos = this.ViewModel.BlockInfo.Children;
            foreach (var item in this.ViewModel.BlockAllInfos)
            {
                MenuItem menu = new MenuItem();
                cm.Items.Add(menu);
                BuildMenu(item, menu);
            }


            bt.ContextMenu = cm;
            // The menu is attached closed. It opens only through HsButton_Click.
            cm.IsOpen = false;
        }

        private void BuildMenu(BlockInfo block, MenuItem menu)
        {
            menu.Header = block.Name;
            menu.Tag = block;
            // Only blocks with members react to a click. A block with only children acts as a
            // submenu heading.
            if (block.MemChildren.Count > 0)
            {
                menu.Click+=new RoutedEventHandler(meum_Click);
            }
            if(block.Children.Count>0)
            {
                // The recursion makes the submenus follow the block tree to any depth. Each
                // MenuItem's Tag holds its block, which meum_Click reads.
                foreach (var item in block.Children)
                {
                    MenuItem submenu = new MenuItem();
                    menu.Items.Add(submenu);
                    BuildMenu(item,submenu);
                }
            }
        }

        private void meum_Click(object sender, RoutedEventArgs e)
        {
            BlockInfo nextblock=(sender as MenuItem).Tag as BlockInfo;
            this.ViewModel.BlockContent=nextblock.Name;
            this.ViewModel.Blockmembers = nextblock.MemChildren;

            // The handler is detached while this item is selected, so the selection change does
            // not raise it. It is then called directly once, with null event args.
            blockmenu.SelectionChanged -= blockxml_SelectionChanged;
            blockmenu.SelectedItem = this;
            blockmenu.SelectionChanged += blockxml_SelectionChanged;   
            blockxml_SelectionChanged(blockmenu, null);   
        }

        private void HsButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {           
            // Marking the event handled stops the right-click menu from opening, so only a click
            // opens it.
            e.Handled = true;
        }

        private void blockctrl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no Tag, the press is swallowed and the child button named "HsButton" opens its
            // menu instead of the item taking the click.
            if(this.Tag==null)
            {
                e.Handled = true;
                var btn = TreeHelper.FindChild<HsButton>(this, "HsButton");
                HsButton_Click(btn, null);
            }            
        }

        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var s = e.Source as Border;
            // Only presses whose source is the border named "backGroung" are marked handled.
            if (s != null && s.Name == "backGroung")
            {
                e.Handled = true;
            }
        }


       
    }
}
