namespace Common.Models
{
    /// <summary>
    /// One of a pole's six slots as the map script gets it.
    /// </summary>
    public class PayloadRow
    {
        public string Id { get; set; }
        public string Svg { get; set; }
        public string Condition { get; set; }
    }
}
