using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepCommon;

namespace RepGestionBase.Replication
{
    // mod part: the codes of a criterion made in one go.
    public partial class InstArticle
    {
        /// <summary>
        /// Instructions that give the criterion a code of the type (its value computed by Auto at
        /// the insert) for the size: a code row and the critcode row that ties it to the criterion
        /// and size (plus the Autres columns of critcode, e.g. no_dispotaille).
        /// </summary>
        public static Instructions CreateCritCode(string No_CritMod, string No_LibTaille, TTypeDeCode Type, Field Autre, AutoCalcul Auto)
        {
            var magicCode = new MagicNumber();
            var code = new List<Field> { new MagicField("no_code", "", magicCode), new Field("type", (int)Type) };
            if (Auto != null) code.Add(Auto);
            var critcode = new List<Field>
            {
                new MagicField("no_critcode"),
                new MagicField("no_code", "", magicCode),
                new Field("no_critmod", No_CritMod),
                new Field("no_libtaille", No_LibTaille),
            };
            if (Autre != null) critcode.Add(Autre);
            return new Instructions(new Instruction[] { new InsInsertMagic("code", code.ToArray()), new InsInsertMagic("critcode", critcode.ToArray()) });
        }
    }
}
