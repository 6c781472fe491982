using System.Collections.ObjectModel;

namespace H5SDK.QuotaModule.Controller
{
    /// <summary>
    /// What a market-menu tab of the delist screen stands for: a market ("SG" system board group),
    /// a system board ("SS") or a custom board ("CS").
    /// </summary>
    public class MarketMenuTag
    {
        public string MarketCode { get; set; }

        public string BoardType { get; set; }

        public string BoardId { get; set; }

        public string BoardName { get; set; }

        /// <summary>The entries the tab's split button lists (a custom board: the watchlist plates and their management entry).</summary>
        public ObservableCollection<string> OptionalTabItems { get; set; }
    }
}
