using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>
        /// Every column of the row, and of the rows under it, becomes read-only: the next
        /// save writes none of their changes (a voucher already used stays as it is).
        /// </summary>
        public void SetLectureAll()
        {
            foreach (var t in Arbre()) t._Comportement.ForceAll(RepCommon.TypeRW.Lecture);
        }

        /// <summary>
        /// The instructions that insert this row as a new one (after CloneNew), with new
        /// copies of the rows whose key it carries (its barcode row...): their computed columns
        /// (AddAutoCalcul: codes, numbers) are computed again for the copy. Sent in the
        /// transaction given, the copy takes its own keys.
        /// </summary>
        public Instructions GetNewList(ContextTransaction Transaction)
        {
            var ctx = Transaction?.ContexteMetier;
            var schema = ctx != null ? InfoColonnes.Get(ctx.SqlConnection, ctx.SqlTransaction) : InfoColonnes.Dernier;
            if (!IsCreation) CloneNew();
            foreach (var l in _Liees)
            {
                string cl = l._Comportement.NomNo_Interne;
                bool portee = schema != null && schema.ExisteColonne(Table, cl) && !schema.ExisteColonne(l.Table, _Comportement.NomNo_Interne);
                if (!portee || l.IsDeleted) continue;
                // A new copy at each call (copies made one after the other before any is written).
                l.CloneNew();
                l.OublieCalculs();
                l._Remplie = true;
                _Valeurs.Remove(cl);
            }
            OublieCalculs();
            var liste = new List<Instruction>();
            Ecritures(liste, true);
            return new Instructions(liste);
        }

        /// <summary>The computed columns of a new row are computed again at its insert.</summary>
        void OublieCalculs()
        {
            if (!IsCreation) return;
            foreach (var a in _AutoCalculs) _Valeurs.Remove(a.Name);
        }
    }
}
