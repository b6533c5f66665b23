namespace Common.Data.Models
{
    /// <summary>
    /// A map view. Zoom defaults to 19, the zoom used for the user's own position.
    /// </summary>
    public class GeolocationResult
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Zoom { get; set; } = 19;
    }
}
