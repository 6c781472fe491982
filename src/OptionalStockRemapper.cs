using System.Linq;
using COM.Model;
using DB.Database;

namespace H5SDK.QuotaModule
{
    /// <summary>
    /// Points each watchlist entry at the product object of Database.AllStockList with the same
    /// code, so that reference lookups (Contains, IndexOf) on the current market's list find them.
    /// </summary>
    public static class OptionalStockRemapper
    {
        public static void RemapOptionalStockRefs()
        {
            foreach (var plate in Database.OptionStockList.Values)
            {
                for (int i = 0; i < plate.Count; i++)
                {
                    CCERStock current = Database.AllStockList.FirstOrDefault(s => s.ProdCode == plate[i].ProdCode);
                    if (current != null && !ReferenceEquals(current, plate[i]))
                    {
                        plate[i] = current;
                    }
                }
            }
        }
    }
}
