namespace TemplateObjet.ParamsControl
{
    // What the model import of 012 reads of the station's behaviour.
    public partial class LocalComportement
    {
        /// <summary>Use of the sub-family (classification) as the categories' UCategorieN (-1 = not used).</summary>
        public int USous_Famille => _Params.GetInt32("ParamsClassUseSousFamille");

        /// <summary>Largest side, in pixels, of a photo inserted in a sequence (0 = kept as it is).</summary>
        public int DiaporamaInsertClientPhotoMaxSize => _Params.GetInt32("DiaporamaInsertClientPhotoMaxSize");
    }
}
