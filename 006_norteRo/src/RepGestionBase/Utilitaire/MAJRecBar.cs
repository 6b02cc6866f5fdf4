using System;
using System.Collections.Generic;
using IOLicence;
using TemplateObjet.API;
using LoadResources;
using norteRo.Metier.Mouvement;

namespace RepGestionBase.Utilitaire
{
    /// <summary>
    /// Treatment MAJRECBAR: a downloaded barcode reception batch (entrecbar) becomes its reception
    /// (MetierEntrer.MAJBar "rec", "reccde" when lienrecbar links it to orders). MAJMvtBar and
    /// MAJPrixBar do the same for a supplier return (entmvtbar, "mvt") and a price change
    /// (entprixbar, "prix"). Args as 014 sends them: "NUMBER on|off" ("on" applies again the lines
    /// already applied). A batch with no line: "Rien a mettre à jour", as MAJTRABAR.
    /// </summary>
    public class MAJRecBar : MAJGeneric
    {
        protected string _Type = "rec";

        private long _NoEntBar;

        private bool _ForceMaj;

        protected override void SetParams(string Args)
        {
            string[] _Param = Args.Split(' ');
            this._ForceMaj = _Param.Length > 1 && _Param[1].ToLower() == "on";
            this._NoEntBar = Convert.ToInt64(_Param[0]);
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
            return LoadPack.Translate("Mise à jour de fichier de codes barres");
        }

        protected override ULogInfo Run()
        {
            // A batch with no line (or no batch) is answered as MAJTRABAR answers it.
            if (_ContexteReplicateur.SqlList<long>($"SELECT no_{_Type}code FROM {_Type}code WHERE no_ent{_Type}bar = {{0}}", _NoEntBar).Count == 0)
            {
                using (_ContexteReplicateur.UseLog(GetTraitmentName()))
                {
                    _ContexteReplicateur.Logs.Info(LoadPack.Translate("Rien a mettre à jour"));
                    return SUlogInfo.GetUlogInfo(_ContexteReplicateur.Logs);
                }
            }
            string type = _Type == "rec" && _ContexteReplicateur.SqlList<long>("SELECT no_entcde FROM lienrecbar WHERE no_entrecbar = {0}", _NoEntBar).Count > 0 ? "reccde" : _Type;
            return MetierEntrer.MAJBar(type, _ContexteReplicateur, _NoEntBar, _ForceMaj, new Dictionary<string, string>());
        }
    }

    /// <summary>Treatment MAJMVTBAR: a downloaded supplier return batch (entmvtbar).</summary>
    public class MAJMvtBar : MAJRecBar
    {
        public MAJMvtBar() { _Type = "mvt"; }
    }

    /// <summary>Treatment MAJPRIXBAR: a downloaded price change batch (entprixbar).</summary>
    public class MAJPrixBar : MAJRecBar
    {
        public MAJPrixBar() { _Type = "prix"; }
    }
}
