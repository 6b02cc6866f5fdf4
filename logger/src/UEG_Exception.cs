using System;
using System.Data.Common;

namespace logger
{
    /// <summary>
    /// Exception carrying a numbered error (<see cref="UEG_Error"/>). The message shows the id and
    /// the arguments; the text behind an id is not decoded.
    /// </summary>
    [Serializable]
    public partial class UEG_Exception : Exception
    {
        /// <summary>Ids of errors whose text is given by the caller as the first argument.</summary>
        public enum RepErreur
        {
            /// <summary>Erreur libre : le texte est l'argument</summary>
            ERR_LIBRE = 150995031
        }

        public readonly UEG_Error UError;

        public UEG_Exception(int IdErr, params object[] Args) : base(new UEG_Error(IdErr, Args).Message)
        {
            UError = new UEG_Error(IdErr, Args);
        }
        public UEG_Exception(Enum IdErr, params object[] Args) : this(Convert.ToInt32(IdErr), Args) { }
        public UEG_Exception(Exception InnerException, int IdErr, params object[] Args)
            : base(new UEG_Error(IdErr, Args).Message, InnerException)
        {
            UError = new UEG_Error(IdErr, Args);
        }
        public UEG_Exception(Exception InnerException, Enum IdErr, params object[] Args) : this(InnerException, Convert.ToInt32(IdErr), Args) { }
        public UEG_Exception(UEG_Error Error) : base(Error.Message)
        {
            UError = Error;
        }
        public UEG_Exception(Exception InnerException, UEG_Error Error) : base(Error.Message, InnerException)
        {
            UError = Error;
        }

        /// <summary>
        /// First database error (DbException) found in the exception and its inner chain, or null.
        /// </summary>
        public static DbException ContainsDbError(Exception e)
        {
            for (Exception p = e; p != null; p = p.InnerException)
            {
                if (p is DbException dbe)
                    return dbe;
                if (p is AggregateException ag)
                    foreach (var i in ag.InnerExceptions)
                    {
                        var r = ContainsDbError(i);
                        if (r != null) return r;
                    }
            }
            return null;
        }

        /// <summary>
        /// First UEG_Exception of the chain whose error id is IdErr, or null.
        /// </summary>
        public static UEG_Exception SearchFirstMatchingException(Exception e, int IdErr)
        {
            for (Exception p = e; p != null; p = p.InnerException)
            {
                if (p is UEG_Exception u && u.UError.IdErr == IdErr)
                    return u;
                if (p is AggregateException ag)
                    foreach (var i in ag.InnerExceptions)
                    {
                        var r = SearchFirstMatchingException(i, IdErr);
                        if (r != null) return r;
                    }
            }
            return null;
        }
        public static UEG_Exception SearchFirstMatchingException(Exception e, Enum IdErr) => SearchFirstMatchingException(e, Convert.ToInt32(IdErr));
    }
}
