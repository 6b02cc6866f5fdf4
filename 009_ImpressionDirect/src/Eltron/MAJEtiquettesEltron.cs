using System.Collections.Generic;
using IOLicence;
using LoadResources;
using norteRo.Metier.Mouvement;
using piu_Ventes.Metier.Documents;
using RepGestionBase.Utilitaire;
using TemplateObjet.API;

namespace ImpressionDirect.Eltron
{
    /// <summary>
    /// The price labels of a movement document (reception, transfer...: mvtent number given as
    /// the argument, e.g. --maj ETIQUETTES "16384"): its lines are handed to EltronBon, which prints
    /// them on the label printer of the station (ParamIDirect.PortEltron).
    /// </summary>
    public class MAJEtiquettesEltron : MAJGeneric
    {
        private long _NoMvtEnt;

        protected override void SetParams(string Args)
        {
            _NoMvtEnt = long.Parse(Args.Trim());
        }

        public override CSTRights[] NeedRights()
        {
            return new CSTRights[0];
        }

        public override string GetTraitmentName()
        {
            return LoadPack.Translate("Étiquettes d'un mouvement");
        }

        protected override ULogInfo Run()
        {
            var options = new OptionBons { Ligne = new List<string>() };
            _ContexteReplicateur.SQLReader("SELECT l.no_mvtlig, mm.typeent FROM mvtlig AS l JOIN mvtmagasin AS mm ON (mm.no_mvtmagasin = l.no_mvtmagasin) WHERE mm.no_mvtent = {0} ORDER BY l.code_ligne, l.no_mvtlig", r =>
            {
                while (r.DataReader.Read())
                {
                    options.Ligne.Add(r.DataReader.GetInt64(0).ToString());
                    options.TypeMvt = (MetierMvt.TypeRealMvt)r.DataReader.GetInt32(1);
                }
            }, _NoMvtEnt);
            new EltronBon { NomPort = ParamIDirect.OptionIDirect.PortEltron }.Print(_ContexteReplicateur, options);
            return new ULogInfo(_ContexteReplicateur.Logs);
        }
    }
}
