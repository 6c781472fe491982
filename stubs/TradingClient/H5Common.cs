// Stand-in for the client's Hundsun.Framework.H5Common market descriptions.
using System.Collections.Generic;

namespace Hundsun.Framework.H5Common
{
    public class TradeSection
    {
        /// <summary>Minutes since midnight.</summary>
        public int OpenMin { get; set; }

        public int CloseMin { get; set; }
    }

    public class HQType
    {
        public List<TradeSection> TradeSectionGroup { get; set; } = new List<TradeSection>();
    }

    public class MarketInfo
    {
        public string FinanceMic { get; set; }

        public string FinanceName { get; set; }

        public IList<HQType> HQTypeGroup { get; set; } = new List<HQType>();
    }

    public static class H5CommonData
    {
        /// <summary>Market code to the quote server's market number.</summary>
        public static Dictionary<string, int> MicMarketNoDic { get; } = new Dictionary<string, int>();
    }
}
