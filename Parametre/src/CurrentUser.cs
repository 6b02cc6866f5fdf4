using System;
using TemplateObjet.ParamsControl;

namespace Parametre
{
    /// <summary>
    /// The user of this session: the parameters of the user (profile, store, station values),
    /// the comfort settings of the user's screens and the user's name ("rep") printed on tickets.
    /// Set once by the program's start after the user logged in (Init), read everywhere after.
    /// </summary>
    public static partial class CurrentUser
    {
        private static IParamsValues _Params;
        private static ConfortParams _ConfortParams;
        private static string _Rep = "";

        /// <summary>
        /// Parameters of the current user. Before Init (a treatment started without a user), the
        /// parameters hold their default values.
        /// </summary>
        public static IParamsValues Params
        {
            get
            {
                if (_Params == null)
                    _Params = new ParamsValues(new ParamsSet());
                return _Params;
            }
        }

        /// <summary>
        /// True once Init has been called.
        /// </summary>
        public static bool IsSet { get; private set; }

        /// <summary>
        /// Comfort settings of the current user (state of the check boxes and options of the
        /// screens), kept between sessions.
        /// </summary>
        public static ConfortParams ConfortParams
        {
            get
            {
                if (_ConfortParams == null)
                    _ConfortParams = new ConfortParams(_Rep);
                return _ConfortParams;
            }
        }

        /// <summary>
        /// Sets the user of the session: its parameters and its name.
        /// </summary>
        public static void Init(IParamsValues Params, string Rep)
        {
            _Params = Params ?? throw new ArgumentNullException(nameof(Params));
            IsSet = true;
            _Rep = Rep ?? "";
            _ConfortParams = new ConfortParams(_Rep);
        }

        /// <summary>
        /// Name of the current user as printed on tickets and messages.
        /// </summary>
        public static string GetRep()
        {
            return _Rep;
        }

        /// <summary>
        /// Parameters of the current user, for the objects that take them whole (mail settings...).
        /// </summary>
        public static IParamsValues GetParamsUser()
        {
            return Params;
        }
    }
}
