/*
 * Turns a space-separated argument string into an inventory entry number and two flags, then runs
 * the inventory update through MetierInventaire.MAJInvBar with the replication context, requiring
 * user-management rights.
 */
using System;
using IOLicence;
using TemplateObjet.API;
using LoadResources;
using norteRo.Utilitaire.Inventaires;

namespace RepGestionBase.Utilitaire
{
    public class MAJInvBar : MAJGeneric
    {
        private const int _CodeBarreMaxParBlocInstructions = 50;

        private bool _ForceMaj;
        private bool _Nur;
        protected override void SetParams(string Args)
        {
            // Expected form is "number on|off [nur]", e.g. "0042 on nur"; fewer than two tokens
            // throws IndexOutOfRangeException.
            string[] _Param = Args.Split(' ');
            if (_Param[1].ToLower() == "on")
            {
                this._ForceMaj = true;
            }
            else
            {
                this._ForceMaj = false;
            }
            if (_Param.Length > 2 && _Param[2].ToLower() == "nur")
            {
                this._Nur = true;
            }
            else
            {
                this._Nur = false;
            }
            // Round-tripping through Int64 normalises the number, so "0042" is stored as "42";
            // non-numeric text throws FormatException.
            this._NoEntInvBar = Convert.ToString(Convert.ToInt64(_Param[0]));
        }

        public override CSTRights[] NeedRights()
        {
            return new CSTRights[1]
            {
                CSTRights.RightGestnUtili
            };
        }

        public override string GetTraitmentName()
        {
            return LoadPack.Translate("Mise à jour de fichier d'inventaire");
        }

        protected override ULogInfo Run()
        {
            return MetierInventaire.MAJInvBar(_ContexteReplicateur, _NoEntInvBar, _ForceMaj, _Nur);
        }

        private string _NoEntInvBar = "";
    }
}
