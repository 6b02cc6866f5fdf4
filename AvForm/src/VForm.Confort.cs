using System;

namespace AvForm
{
    public partial class VForm
    {
        bool _IUFaite;

        string _NomDeSauveGarde;

        /// <summary>
        /// Section under which the window keeps its user preferences (ConfortParams): the type
        /// name of the window unless the window names it.
        /// </summary>
        public string NomDeSauveGarde
        {
            get { return string.IsNullOrEmpty(_NomDeSauveGarde) ? GetType().FullName : _NomDeSauveGarde; }
            set { _NomDeSauveGarde = value; }
        }

        /// <summary>
        /// Applies the user's comfort settings to the window; called once when it is first shown.
        /// Windows override it to restore their stored preferences.
        /// </summary>
        public virtual void UpdateIU(UserConfort UserConfort)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!_IUFaite)
            {
                _IUFaite = true;
                UpdateIU(new UserConfort(Environment.UserName));
            }
        }
    }
}
