/*
 * Carries one painted line's start and end coordinates, its type, colour, property and condition
 * codes, the area it belongs to, and who created and last changed it.
 */
namespace Common.Models
{
    /// <summary>
    /// A painted road line (διαγράμμιση) from its start to its end point.
    /// </summary>
    public class Line
    {
        public Guid Id { get; set; }
        public double StartLatitude { get; set; }
        public double StartLongitude { get; set; }
        public double EndLatitude { get; set; }
        public double EndLongitude { get; set; }
        public int LineType { get; set; }
        public string LineColor { get; set; }
        public int LineProperty { get; set; }
        public int Condition { get; set; }
        public Guid AreaCodeId { get; set; }
        public DateTime? CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
    }
}
