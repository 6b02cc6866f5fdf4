/*
 * Two contracts. `IOptionOArondi` gets and sets a rounding setting. `IWebServiceSession` describes
 * a web-service session with a unified ID, profile number, granted API names, rights, a typed
 * key-value store, a settable name, and `Close` and `Dispose`.
 */
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon;
using RepMetier;
using TemplateObjet;
using LoadResources;
using logger;
using IOLicence;
using RepGestionSQL;
using TemplateObjet.API;
using RepGestionSQL.ServerSide;
using static RepGestionBase.ContexteReplicateur;
using ralrifen_Systeme.Utilitaire;

namespace norteRo.Metier
{
    public interface IOptionOArondi
    {
        TemplateObjet.ParamsControl.TypeParametre.Arrondi GetArrondi();
        void SetArrondi(TemplateObjet.ParamsControl.TypeParametre.Arrondi Arrondi);
    }

    public interface IWebServiceSession
    {
        string GetUnifiedID();

        string NoProfil { get; }

        HashSet<string> GrantedApi { get; }

        Rights Rights { get; }

        /// <summary>
        /// Returns `defaultValue` when the key is absent, while `GetMandatoryData` has no fallback
        /// value for a missing key.
        /// </summary>
        T GetData<T>(string key, T defaultValue = default(T));
        T GetMandatoryData<T>(string key);
        void SetData(string key, object data);
        void SetData<T>(string key, T data);

        string SessionName { get; set; }

        void Close();
        void Dispose();
    }
}
