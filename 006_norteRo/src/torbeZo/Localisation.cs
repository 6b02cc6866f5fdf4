namespace torbeZo
{
    /// <summary>
    /// Coordinates of a place in decimal degrees; 0,0 stands for "not found".
    /// </summary>
    public class Localisation
    {
        public double lat;

        public double lng;

        public Localisation() { }

        public Localisation(double lat, double lng)
        {
            this.lat = lat;
            this.lng = lng;
        }
    }
}
