// Stand-in for the client's COM.XmlOperate configuration readers: XmlGlobal and CBGEXConfig read
// the module's settings file (QuotaConfig.xml beside the program); XMLOperate saves the watchlists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using COM.Model;

namespace COM.XmlOperate
{
    public class ConfigCol
    {
        public string Name { get; set; }

        public string Header { get; set; }

        public double Width { get; set; }

        /// <summary>Display index; -1 hides the column.</summary>
        public int Order { get; set; }

        public bool Vis { get; set; }

        public string Tooltip { get; set; }
    }

    public class ConfigDatagrid
    {
        public string Name { get; set; }

        public List<ConfigCol> LstCols { get; set; } = new List<ConfigCol>();
    }

    public class ConfigGroup
    {
        public string GroupName { get; set; }

        public List<ConfigDatagrid> Datagrids { get; set; } = new List<ConfigDatagrid>();

        public ConfigDatagrid GetDatagrid(string gridName)
        {
            return Datagrids.FirstOrDefault(d => d.Name == gridName);
        }
    }

    public class HqDatagridHelper
    {
        public List<ConfigGroup> LstGroup { get; set; } = new List<ConfigGroup>();
    }

    internal static class Settings
    {
        private static XElement root;

        public static XElement Root
        {
            get
            {
                if (root == null)
                {
                    root = XElement.Load(Path.Combine(AppContext.BaseDirectory, "QuotaConfig.xml"));
                }
                return root;
            }
        }

        public static Dictionary<string, string> Items(string section)
        {
            return Root.Element(section)?.Elements("Item").ToDictionary(e => (string)e.Attribute("Key"), e => (string)e.Attribute("Value"))
                ?? new Dictionary<string, string>();
        }

        public static string Config(string name)
        {
            return (string)Root.Element("Config")?.Attribute(name);
        }
    }

    public static class XmlGlobal
    {
        public static List<MarketBelong> marketBelongList { get; } = Settings.Root.Element("MarketBelongs").Elements("MarketBelong")
            .Select(e => new MarketBelong { MenuID = (int)e.Attribute("MenuID"), MarketCode = (string)e.Attribute("MarketCode"), PlateName = (string)e.Attribute("PlateName") })
            .ToList();

        public static HqDatagridHelper HqDatagridHelper { get; } = new HqDatagridHelper
        {
            LstGroup = (Settings.Root.Element("HqDatagrid")?.Elements("ConfigGroup") ?? Enumerable.Empty<XElement>()).Select(g => new ConfigGroup
            {
                GroupName = (string)g.Attribute("GroupName"),
                Datagrids = g.Elements("Datagrid").Select(d => new ConfigDatagrid
                {
                    Name = (string)d.Attribute("Name"),
                    LstCols = d.Elements("Col").Select(c => new ConfigCol
                    {
                        Name = (string)c.Attribute("Name"),
                        Header = (string)c.Attribute("Header"),
                        Width = (double?)c.Attribute("Width") ?? 0,
                        Order = (int?)c.Attribute("Order") ?? -1,
                        Vis = (bool?)c.Attribute("Vis") ?? true,
                        Tooltip = (string)c.Attribute("Tooltip")
                    }).ToList()
                }).ToList()
            }).ToList()
        };

        public static Dictionary<string, string> GB_MessageBoxDic { get; } = Settings.Items("MessageBox");

        public static Dictionary<string, string> GB_RightMenuCell { get; } = Settings.Items("RightMenuCell");

        public static Dictionary<string, string> GB_DelistRightMenuCell { get; } = Settings.Items("DelistRightMenuCell");

        /// <summary>Block trees by market code.</summary>
        public static List<Tuple<string, BlockInfo>> GB_BlockDic { get; } = (Settings.Root.Element("Blocks")?.Elements("Block") ?? Enumerable.Empty<XElement>())
            .Select(b => Tuple.Create((string)b.Attribute("Market"), ReadBlock(b)))
            .ToList();

        private static BlockInfo ReadBlock(XElement block)
        {
            return new BlockInfo
            {
                Name = (string)block.Attribute("Name"),
                Children = block.Elements("Block").Select(ReadBlock).ToList(),
                MemChildren = block.Elements("Member").Select(m => new BlockMber { marketCode = (string)m.Attribute("market"), code = (string)m.Attribute("code") }).ToList()
            };
        }
    }

    public static class XMLForTxtHelper
    {
        public static string GetMainContent(string xpath, string key)
        {
            return Settings.Root.Element("MainContent")?.Elements("Text")
                .Where(e => (string)e.Attribute("Path") == xpath && (string)e.Attribute("Key") == key)
                .Select(e => (string)e.Attribute("Value")).FirstOrDefault();
        }
    }

    /// <summary>The brand controls' settings, from the Config element of the settings file.</summary>
    public static class CBGEXConfig
    {
        public static string MsgInfo { get; } = Settings.Config("MsgInfo");

        public static bool PushSort { get; } = Settings.Config("PushSort") == "true";

        public static int SortSpan { get; } = int.Parse(Settings.Config("SortSpan") ?? "3");

        public static bool UseBlock { get; } = Settings.Config("UseBlock") == "true";

        public static bool IsDevelopMode { get; } = Settings.Config("IsDevelopMode") == "true";
    }

    /// <summary>Saves the watchlists (plate name and product codes) to OptionalStock.xml.</summary>
    public class XMLOperate
    {
        public static XMLOperate Instance { get; } = new XMLOperate();

        private readonly string filePath = Path.Combine(AppContext.BaseDirectory, "OptionalStock.xml");

        public void SaveOptionalStock(Dictionary<string, ObservableCollection<CCERStock>> optionStockList)
        {
            SaveOptionalStock(optionStockList, 0);
        }

        public void SaveOptionalStock(Dictionary<string, ObservableCollection<CCERStock>> optionStockList, int menuId)
        {
            XElement root = new XElement("OptionalStock", new XAttribute("MenuID", menuId),
                optionStockList.Select(p => new XElement("Plate", new XAttribute("Name", p.Key),
                    p.Value.Select(s => new XElement("Stock", new XAttribute("Code", s.ProdCode), new XAttribute("HqTypeCode", s.HqTypeCode ?? ""))))));
            lock (this)
            {
                root.Save(filePath);
            }
        }
    }
}
