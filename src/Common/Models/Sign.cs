namespace Common.Models
{
    /// <summary>
    /// A sign on a pole. SignCode is the catalogue id (M.., PRO.., PRI.., W..) and Position the
    /// slot, 1 to 6.
    /// </summary>
    public class Sign
    {
        public Guid Id { get; set; }
        public Guid PoleId { get; set; }
        public string SignCode { get; set; }
        public int Position { get; set; }
        public int Condition { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
    }
}
