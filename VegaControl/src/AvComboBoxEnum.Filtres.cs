using System;
using System.Linq;

namespace VegaControl
{
    public partial class AvComboBoxEnum
    {
        /// <summary>Keeps in the list only the members given (the selection stays if it is one of them).</summary>
        public void Filter(params Enum[] Membres)
        {
            object choisi = SelectedItem;
            var garder = Items.Cast<object>().Where(o => Membres.Any(m => m.Equals(o))).ToArray();
            Items.Clear();
            Items.AddRange(garder);
            SelectedItem = garder.Contains(choisi) ? choisi : garder.FirstOrDefault();
        }

        /// <summary>Takes out of the list the members given.</summary>
        public void IFilter(params Enum[] Membres)
        {
            object choisi = SelectedItem;
            var garder = Items.Cast<object>().Where(o => !Membres.Any(m => m.Equals(o))).ToArray();
            Items.Clear();
            Items.AddRange(garder);
            SelectedItem = garder.Contains(choisi) ? choisi : garder.FirstOrDefault();
        }
    }
}
