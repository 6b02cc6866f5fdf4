/*
 * Reads ParamDynamique entries through the LecteurXML base and records each distinct GroupeId, so
 * callers can ask whether a group has an entry. Duplicates the base signals through EvDoublon are
 * logged as errors with the reader's message.
 */
using System;
using System.Collections.Generic;
using logger;
using LoadResources;
using TemplateObjet;
using TemplateObjet.SerializableRessouces;

namespace Filters.Dynamique
{
    public class FiltreDynamique : LecteurXML<ParamDynamique>
    {
        private Dictionary<String, Boolean> _DicGroupe = new Dictionary<string, bool>();

        public FiltreDynamique()
        {
            EvDoublon += new EventHandler((sender, e) => ULog.AppLog.Error(new UEG_Exception(16777350, new object[] { (sender as ILecteurXML).MessageErr })));
        }

        protected override void AddOK(ParamDynamique Donnee)
        {
            // The check keeps Add from throwing when a second entry shares a group id.
            if (!_DicGroupe.ContainsKey(Donnee.GroupeId))
            {
                _DicGroupe.Add(Donnee.GroupeId, true);
            }
        }

        public Boolean GetGroupeExiste(string GroupeName)
        {
            return _DicGroupe.ContainsKey(GroupeName);
        }
    }
}
