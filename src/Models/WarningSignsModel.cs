using SQLite;

namespace ParkingGIS.Models
{
    [Table("warning_signs")]
    public class WarningSignsModel 
    {
        /// <summary>
        /// Ids are text. GetSignByIdAsync finds this table by the leading "W".
        /// </summary>
        [PrimaryKey, NotNull] // implies unique primary key, cannot be null
        public string Id { get; set; } = string.Empty;
        public string Number { get; set; }
        public int Common { get; set; }
        public string Diagram_SVG { get; set; }
    }
}
