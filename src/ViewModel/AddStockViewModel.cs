using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using COM.Model;
using DB.Database;
using HSUCF.WPF.Core;

namespace H5SDK.QuotaModule.ViewModel
{
    /// <summary>
    /// The watchlist window's plates: a working copy of Database.OptionStockList that the new, delete
    /// and rename buttons change. Apply (OK) puts the current product into the selected plate and
    /// writes the plates back; closing without Apply (Cancel) leaves the watchlists as they were.
    /// </summary>
    public class AddStockViewModel : ViewModelBase
    {
        private readonly Dictionary<string, ObservableCollection<CCERStock>> plates;

        private readonly CCERStock stock;

        public AddStockViewModel()
        {
            plates = new Dictionary<string, ObservableCollection<CCERStock>>(Database.OptionStockList);
            PlateNames = new ObservableCollection<string>(plates.Keys);
            stock = Database.QuoteStock;
        }

        /// <summary>The plate names, in the order OK keeps.</summary>
        public ObservableCollection<string> PlateNames { get; private set; }

        public string SelectedPlate
        {
            get { return GetValue(() => SelectedPlate); }
            set { SetValue(() => SelectedPlate, value); }
        }

        public void NewPlate(string name)
        {
            plates.Add(name, new ObservableCollection<CCERStock>());
            PlateNames.Add(name);
            SelectedPlate = name;
        }

        public void RenamePlate(string name)
        {
            string old = SelectedPlate;
            if (old == null)
            {
                return;
            }
            plates.Add(name, plates[old]);
            plates.Remove(old);
            PlateNames[PlateNames.IndexOf(old)] = name;
            SelectedPlate = name;
        }

        public void DeletePlate()
        {
            string old = SelectedPlate;
            if (old == null)
            {
                return;
            }
            plates.Remove(old);
            PlateNames.Remove(old);
            SelectedPlate = null;
        }

        public void Apply()
        {
            if (SelectedPlate != null && stock != null && !plates[SelectedPlate].Any(s => s.ProdCode == stock.ProdCode))
            {
                plates[SelectedPlate].Add(stock);
            }
            Database.OptionStockList = PlateNames.ToDictionary(name => name, name => plates[name]);
        }
    }
}
