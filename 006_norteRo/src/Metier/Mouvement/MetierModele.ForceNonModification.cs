using System.Linq;

namespace norteRo.Metier.Mouvement
{
    // What the model import of 012 asks of a model.
    public partial class MetierModele
    {
        /// <summary>
        /// The model row of an existing model keeps the values read: the changes made to it since
        /// (by an import that must not overwrite the model) are taken back. Its colours and
        /// articles are not concerned.
        /// </summary>
        public void ForceNonModification()
        {
            if (_Modele == null || _Modele.IsCreation) return;
            foreach (string c in _Modele.Colonnes.ToList())
                _Modele[c] = _Modele.GetOldValue(c);
        }
    }
}
