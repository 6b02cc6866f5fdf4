using System;
using System.Reflection;
using RepGestionBase;

namespace RepMetier.Util
{
    /// <summary>
    /// A reference to a business object kept in step with the base: the name of its generator (the
    /// kind of object, e.g. "TTMessage"), its number once it has one, and the context its changes
    /// are written through (given when the reference is created by a context, or by ForceSynchro of
    /// the front-end context).
    /// </summary>
    public class ReferenceMetier
    {
        object _Metier;

        public string Generateur { get; private set; }
        public long? No { get; set; }
        public ContexteMetier Contexte { get; set; }

        public ReferenceMetier(ContexteMetier Contexte, string Generateur)
        {
            this.Contexte = Contexte;
            this.Generateur = Generateur ?? "";
        }

        /// <summary>The reference of an object already in memory (its number may come later).</summary>
        public ReferenceMetier(string Generateur, long? No, object Metier)
        {
            this.Generateur = Generateur ?? "";
            this.No = No;
            _Metier = Metier;
        }

        /// <summary>
        /// The object the reference stands for, made on the first call by its generator: the class
        /// named after the generator followed by "Metier" (TTMessage: TTMessageMetier) with a
        /// constructor taking the reference.
        /// </summary>
        public object GetMetierSynchro()
        {
            if (_Metier != null)
                return _Metier;
            string nom = Generateur + "Metier";
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || t.Name != nom || t.IsAbstract)
                        continue;
                    ConstructorInfo ctor = t.GetConstructor(new[] { typeof(ReferenceMetier) });
                    if (ctor == null)
                        continue;
                    _Metier = ctor.Invoke(new object[] { this });
                    return _Metier;
                }
            }
            throw new InvalidOperationException("Aucun générateur de métier : " + Generateur);
        }

        /// <summary>The context of the reference; an error when it has none (not synchronised).</summary>
        public ContexteMetier GetContexte()
        {
            if (Contexte == null)
                throw new InvalidOperationException("Référence non synchronisée : " + this);
            return Contexte;
        }

        public override string ToString() => Generateur + ":" + (No.HasValue ? No.Value.ToString() : "");
    }
}
