/*
 * Searches for articles matching typed text in a list-and-choose dialog and returns the code of
 * the chosen line. Each search in Rechercher runs one query through Lire, which returns one row
 * per code with its display columns and an Article tag. Choisir then copies the code from the
 * chosen row's tag into Ret. The store number, sales date and options given to the constructor
 * shape the query and hide the columns that the options turn off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LienSGBDM;
using RepGestionBase;

namespace Ventes.GestionVente
{
    /// <summary>
    /// F7 help of the till: the articles whose code, model code, label, colour or brand holds the
    /// text typed, with their price and their stock in the store of the day; ListeDesMagasin adds
    /// the stock of the other stores, LigneVente the quantity sold on the day of the sale
    /// (DateMvt) in the store. Ret is the code of the article chosen, to be typed in the search
    /// box.
    /// </summary>
    public class AideArticle : ChoixListeNF525
    {
        protected readonly bool _ListeDesMagasin;
        protected readonly bool _LigneCommande;
        protected readonly bool _LigneDateCommande;
        protected readonly bool _LigneVente;
        protected readonly DateTime _DateMvt;
        protected readonly string _MonnaieVente;
        protected readonly long _No_Magasin;

        /// <summary>Code of the article chosen ("" when none).</summary>
        public string Ret { get; private set; } = "";

        public AideArticle(bool ParamListeDesMagasin, bool ParamLigneCommande, bool ParamLigneDateCommande, bool ParamLigneVente, DateTime ParamDateMvt, string ParamMonnaieVente, string NoMagasin)
            : this("Aide article", ParamListeDesMagasin, ParamLigneCommande, ParamLigneDateCommande, ParamLigneVente, ParamDateMvt, ParamMonnaieVente, NoMagasin)
        {
        }

        protected AideArticle(string Titre, bool ParamListeDesMagasin, bool ParamLigneCommande, bool ParamLigneDateCommande, bool ParamLigneVente, DateTime ParamDateMvt, string ParamMonnaieVente, string NoMagasin)
            : base(Titre, true, "Code", "Modèle", "Libellé", "Coloris", "Taille", "Prix", "Stock", "Autres magasins", "Vendu le jour")
        {
            _ListeDesMagasin = ParamListeDesMagasin;
            _LigneCommande = ParamLigneCommande;
            _LigneDateCommande = ParamLigneDateCommande;
            _LigneVente = ParamLigneVente;
            _DateMvt = ParamDateMvt;
            _MonnaieVente = ParamMonnaieVente;
            // A store number that does not parse leaves _No_Magasin at 0, and the query then uses
            // 0 as the store for the stock columns and the day's sales.
            long.TryParse(NoMagasin, out _No_Magasin);
            // Columns are hidden by zero width rather than removed, so Lire can fill all nine
            // cells whatever the options; indexes 7 and 8 are the other-store stock and the day's
            // sales.
            if (!_ListeDesMagasin) vListe.Columns[7].Width = 0;
            if (!_LigneVente) vListe.Columns[8].Width = 0;
            vInfo.Text = LoadResources.LoadPack.Translate("Tapez une partie du code ou du libellé puis Entrée");
        }

        /// <summary>An article found: its code and colour line, then the columns shown.</summary>
        protected class Article
        {
            public string Code = "";
            public long No_CritMod;
            public long? No_SequencePhoto;
        }

        protected override void Rechercher(string Texte)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            // Empty text clears the list without querying the database.
            if (Texte.Length == 0)
            {
                Remplir(lignes);
                return;
            }
            SGBDM.Action(this, c => lignes = Lire(c, Texte));
            Remplir(lignes);
        }

        /// <summary>Whether an article without photo is listed (always for the list help).</summary>
        protected virtual bool SansPhoto => true;

        internal List<KeyValuePair<object, string[]>> Lire(ContexteMetier Contexte, string Texte)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            // The trailing arguments bind {0} to the text, {1} to the store, {2} to the sales date
            // and {3} to SansPhoto. Code and model code match by prefix, while labels and brand
            // match anywhere, case-insensitively. IS NOT DISTINCT FROM pairs lines whose size is
            // null. The price is the pvttc of the lowest-numbered valorisation not in quarantine,
            // or zero when there is none. At most 500 rows come back, ordered by model, colour and
            // size label.
            Contexte.SQLReader("SELECT c.code, COALESCE(m.code_modele, ''), TRIM(COALESCE(ma.nom, '') || ' ' || COALESCE(m.libelle, '')), COALESCE(cm.libelle, ''), "
                + "COALESCE(lt.libelle, ''), COALESCE(v.pvttc, 0), COALESCE(a.stock, 0), "
                + "COALESCE((SELECT sum(a2.stock) FROM article AS a2 WHERE a2.no_critmod = cc.no_critmod AND a2.no_libtaille IS NOT DISTINCT FROM cc.no_libtaille AND a2.no_magasin <> {1} AND a2.quarantaine = 0), 0), "
                + "COALESCE((SELECT sum(d.qt_vte) FROM detvte AS d JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON (e.no_entvte = l.no_entvte) "
                + "WHERE d.no_critmod = cc.no_critmod AND e.no_magasin = {1} AND e.date_vte::date = {2}::date AND l.quarantaine = 0), 0), cc.no_critmod, cm.no_sequencephoto "
                + "FROM critcode AS cc JOIN code AS c ON (c.no_code = cc.no_code) JOIN critmod AS cm ON (cm.no_critmod = cc.no_critmod) "
                + "JOIN modele AS m ON (m.no_modele = cm.no_modele) LEFT JOIN marque AS ma ON (ma.no_marque = m.no_marque) "
                + "LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) "
                + "LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille IS NOT DISTINCT FROM cc.no_libtaille AND a.no_magasin = {1}) "
                + "LEFT JOIN LATERAL (SELECT va.pvttc FROM valorisation AS va WHERE va.no_critmod = cc.no_critmod AND va.quarantaine = 0 ORDER BY va.no_valorisation LIMIT 1) AS v ON true "
                + "WHERE cm.quarantaine = 0 AND m.quarantaine = 0 AND c.type = 0 "
                + "AND (c.code ILIKE {0} || '%' OR m.code_modele ILIKE {0} || '%' OR m.libelle ILIKE '%' || {0} || '%' OR cm.libelle ILIKE '%' || {0} || '%' OR ma.nom ILIKE '%' || {0} || '%') "
                + "AND ({3} OR cm.no_sequencephoto IS NOT NULL) "
                + "ORDER BY m.libelle, cm.libelle, lt.libelle LIMIT 500", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                    {
                        // Columns 9 and 10 are kept only on the tag and are not shown; a null
                        // photo sequence stays null.
                        var art = new Article { Code = r.GetString(0), No_CritMod = Convert.ToInt64(r.GetValue(9)), No_SequencePhoto = r.IsDBNull(10) ? (long?)null : Convert.ToInt64(r.GetValue(10)) };
                        // The price is formatted with two decimals in the current culture; for
                        // example, 12.5 becomes 12.50.
                        lignes.Add(Ligne(art, art.Code, r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4),
                            Convert.ToDecimal(r.GetValue(5)).ToString("N2"), r.GetValue(6), r.GetValue(7), r.GetValue(8)));
                    }
                }, Texte, _No_Magasin, _DateMvt, SansPhoto);
            return lignes;
        }

        protected override bool Choisir(object Tag)
        {
            // A row without an Article tag is refused, and Ret keeps its previous value.
            if (!(Tag is Article a))
                return false;
            Ret = a.Code;
            return true;
        }
    }
}
