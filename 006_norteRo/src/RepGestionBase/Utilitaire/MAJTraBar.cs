using System;
using System.Collections.Generic;
using System.Linq;
using IOLicence;
using TemplateObjet.API;
using LoadResources;
using norteRo.Metier.Mouvement;

namespace RepGestionBase.Utilitaire
{
    /// <summary>
    /// Treatment MAJTRABAR: a downloaded barcode transfer batch (enttrabar) becomes its transfer
    /// (MetierMvt.MiseTransfertBarre). Args as 014 sends them: "NUMBER on|off [reliquat]
    /// [impression]"; "reliquat" keeps what was not received as a remainder.
    /// </summary>
    public class MAJTraBar : MAJGeneric
    {
        private string _NoEntTraBar = "";

        private bool _Reliquat;

        protected override void SetParams(string Args)
        {
            string[] _Param = Args.Split(' ');
            this._Reliquat = _Param.Skip(1).Any(p => p.ToLower() == "reliquat");
            this._NoEntTraBar = Convert.ToString(Convert.ToInt64(_Param[0]));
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
            return LoadPack.Translate("Mise à jour de fichier de transfert");
        }

        protected override ULogInfo Run()
        {
            return MetierMvt.MiseTransfertBarre(_ContexteReplicateur, _NoEntTraBar, _Reliquat, new List<long>());
        }
    }
}
