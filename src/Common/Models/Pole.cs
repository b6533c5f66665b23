namespace Common.Models
{
    /// <summary>
    /// A pole (στήλος) of a municipality, carrying up to six signs. Condition -2 marks a deleted
    /// pole, which the screens leave out.
    /// </summary>
    public class Pole
    {
        public Guid Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Guid AreaCodeId { get; set; }
        public int Condition { get; set; }
        public List<Sign> Signs { get; set; } = new List<Sign>();
        public DateTime? CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
    }
}
