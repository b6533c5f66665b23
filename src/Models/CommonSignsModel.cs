/*
 * Shapes for sign handling: a flat sign record that every sign table is copied into, a checkable
 * variant of it for selection, a six-slot stand keyed by Position, and a SQLite row that stores an
 * endpoint, a body and a method name.
 */
namespace ParkingGIS.Models
{
    public class CommonSignsModel 
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public int Common { get; set; }
        public string Diagram_SVG { get; set; }
        public int Condition { get; set; }
    }
    public class SignButtonsInfo : CommonSignsModel
    {
        public bool Checked { get; set; }
    }
    public class SignStand 
    {
        /// <summary>
        /// Starts with all six Position keys mapped to empty strings, so any slot can be read
        /// without first adding it.
        /// </summary>
        public Dictionary<Position, string> CurSignStand { get; set; } = new Dictionary<Position, string>
        {
            { Position.First, string.Empty },
            { Position.Second, string.Empty },
            { Position.Third, string.Empty },
            { Position.Fourth, string.Empty },
            { Position.Fifth, string.Empty },
            { Position.Sixth, string.Empty }
        };
    }
    [SQLite.Table("unsend_commands")]
    public class UnsendCommand
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.NotNull]
        public int Id { get; set; }
        public string Endpoint { get; set; }
        public string Body { get; set; }
        public string Method { get; set; }
    }
}
