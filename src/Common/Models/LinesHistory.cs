namespace Common.Models
{
    /// <summary>
    /// One history entry of a line or a sign.
    /// </summary>
    public class LinesHistory
    {
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
        public int Condition { get; set; }
    }
}
