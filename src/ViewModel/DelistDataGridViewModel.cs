using System;
using System.Collections.Generic;
using System.Linq;
using COM.Model;
using DB.Database;

namespace H5SDK.QuotaModule.ViewModel
{
    /// <summary>
    /// The delist screen's view model: the quotation view model's market, plate and watchlist lists,
    /// the buy/sell delist tab, and the area, project-type and issue-year filters.
    /// </summary>
    public class DelistDataGridViewModel : QuotationGridViewModel
    {
        /// <summary>The chosen delist tab's tag: "Delist" before a tab is chosen, then "BuyDelist" or "SellDelist".</summary>
        public string selectItemFlag { get; set; }

        /// <summary>
        /// The products of a market, plate, system board or watchlist, kept to the given areas, project
        /// types and issue years. A system board tab passes "SS.market.boardId..." as typeCode, the
        /// board id third, as the client's board keys are read elsewhere (SystemBoardList by board id).
        /// </summary>
        public List<CCERStock> SelectStockCodeList(string typeName, string typeCode, List<string> strAreaCode, List<string> strProjectType, string strCCERStartDate, string strCCEREndDate)
        {
            IEnumerable<CCERStock> stocks;
            string[] codes = (typeCode ?? string.Empty).Split('.');
            if (codes[0] == "SS" && codes.Length > 2 && Database.SystemBoardList.ContainsKey(codes[2]))
            {
                stocks = Database.SystemBoardList[codes[2]].StockList;
            }
            else
            {
                stocks = SelectStockCodeList(typeName, typeCode);
            }
            if (strAreaCode != null && strAreaCode.Count > 0)
            {
                stocks = stocks.Where(q => strAreaCode.Contains(q.AreaCode));
            }
            if (strProjectType != null && strProjectType.Count > 0)
            {
                stocks = stocks.Where(q => strProjectType.Contains(q.ProjectType));
            }
            if (!string.IsNullOrEmpty(strCCERStartDate))
            {
                stocks = stocks.Where(q => string.Compare(q.IssuedYear, strCCERStartDate, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (!string.IsNullOrEmpty(strCCEREndDate))
            {
                stocks = stocks.Where(q => string.Compare(q.IssuedYear, strCCEREndDate, StringComparison.OrdinalIgnoreCase) <= 0);
            }
            return stocks.ToList();
        }
    }
}
