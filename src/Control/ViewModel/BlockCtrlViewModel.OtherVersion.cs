/*
 * Holds the bindable state of a block control: its text, its members, the selected block and the
 * full set of blocks, and a button's visibility. No property has a backing field; each one reads
 * and writes through ViewModelBase's GetValue and SetValue, passing a lambda that names the
 * property itself.
 */
using System;
using System.Collections.Generic;
using HSUCF.WPF.Core;
using COM.Model;
using System.Windows;
using H5SDK.QuotaModule.Control;

namespace H5SDK.QuotaModule.Control.ViewModel
{
    public class BlockCtrlViewModel : ViewModelBase
    {
        public String BlockContent
        {
            get { return GetValue(() => BlockContent); }
            set { SetValue(() => BlockContent, value); }
        }
        public List<BlockMber> Blockmembers
        {
            get { return GetValue(() => Blockmembers); }
            set { SetValue(() => Blockmembers, value); }
        }
        /// <summary>
        /// Nothing here ties this value to an entry in BlockAllInfos, so callers must set the two
        /// separately.
        /// </summary>
        public BlockInfo BlockInfo
        {
            get { return GetValue(() => BlockInfo); }
            set { SetValue(() => BlockInfo, value); }
        }
        public List<BlockInfo> BlockAllInfos
        {
            get { return GetValue(() => BlockAllInfos); }
            set { SetValue(() => BlockAllInfos, value); }
        }
        /// <summary>
        /// This is a WPF Visibility, so Hidden still keeps the button's layout space while
        /// Collapsed frees it.
        /// </summary>
        public Visibility BtVisible
        {
            get { return GetValue(() => BtVisible); }
            set { SetValue(() => BtVisible, value); }
        }
    }
}
