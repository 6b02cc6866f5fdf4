using System.Collections.Generic;
using System.IO;
using System.Reflection;
using mellaNia.NextGenEDI.Structure;

namespace mellaNia.NextGenEDI
{
    /// <summary>
    /// The EDIFACT engine: the dictionaries of the standard (segments, composite elements, simple
    /// elements, segment groups), read from the XML resources of the assembly whose names begin
    /// with the Chemin* prefixes, and the message being built (its data segments, _Segment). The
    /// structure classes (Structure/*) build a message's segments from these dictionaries.
    /// </summary>
    public partial class NextGenEDI
    {
        internal const string CheminRacine = "mellaNia.NextGenEDI.Ressources.";
        internal const string CheminMessage = CheminRacine + "Messages.";
        internal const string CheminOption = CheminRacine + "Options.";
        internal const string CheminAideSegment = CheminRacine + "Segments.";
        internal const string CheminAideSousSegment = CheminRacine + "SousSegments.";
        internal const string CheminAideElement = CheminRacine + "Elements.";
        internal const string CheminAideBloqueSegment = CheminRacine + "BloqueSegments.";

        /// <summary>Name of the dictionary files under each prefix.</summary>
        internal const string FichierDictionnaire = "Dictionnaire.xml";

        internal static readonly AideSegments _AideSegments = Charge(CheminAideSegment, AideSegments.LoadFromRecourceXML) ?? new AideSegments();
        internal static readonly AideSousSegments _AideSousSegments = Charge(CheminAideSousSegment, AideSousSegments.LoadFromRecourceXML) ?? new AideSousSegments();
        internal static readonly AideElements _AideElements = Charge(CheminAideElement, AideElements.LoadFromRecourceXML) ?? new AideElements();
        internal static readonly AideBloqueSegments _AideBloqueSegments = Charge(CheminAideBloqueSegment, AideBloqueSegments.LoadFromRecourceXML) ?? new AideBloqueSegments();

        /// <summary>
        /// A data segment with no value for its composite elements is written without them
        /// (instead of empty separators).
        /// </summary>
        internal bool _SansSousSeg;

        /// <summary>The dictionary of a prefix when the assembly carries it, else null.</summary>
        static T Charge<T>(string Chemin, System.Func<string, T> Lecture) where T : class
        {
            foreach (string nom in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (nom == Chemin + FichierDictionnaire)
                    return Lecture(FichierDictionnaire);
            }
            return null;
        }

        /// <summary>
        /// One data segment of the message: its code and the values of its elements in order
        /// (the first is the segment's own code).
        /// </summary>
        public class _Segment
        {
            public string Code = "";
            public readonly List<ChampSegment> ChampSegments = new List<ChampSegment>();

            public _Segment() { }

            public _Segment(string Code, params string[] Champs)
            {
                this.Code = Code;
                ChampSegments.Add(new ChampSegment(Code));
                foreach (string c in Champs) ChampSegments.Add(new ChampSegment(c));
            }
        }

        /// <summary>A value of a data segment.</summary>
        public class ChampSegment
        {
            public string Champ = "";

            public ChampSegment() { }

            public ChampSegment(string Champ) { this.Champ = Champ ?? ""; }
        }

        /// <summary>Segment code after which the export starts a new line, and its order.</summary>
        public class OrdreNewLigne
        {
            public string Code = "";
            public int Ordre;
        }

        /// <summary>
        /// The qualifier of an element: the value chosen among the codes its segment allows for it
        /// (Element.OptionDisponible); "" when the value is not one of them.
        /// </summary>
        public class TagOptions
        {
            readonly Element _Element;

            public TagOptions(Element Element)
            {
                _Element = Element;
            }

            public string GetKey()
            {
                if (_Element == null || !_Element.Donnee) return "";
                foreach (string code in _Element.OptionDisponible())
                {
                    if (code == _Element.Valeur) return code;
                }
                return "";
            }
        }
    }
}
