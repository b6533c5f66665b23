using SQLite;

namespace ParkingGIS.Models
{
    [Table("prohibitory_signs")]
    public class ProhibitorySignsModel 
    {
        /// <summary>
        /// Ids are text. GetSignByIdAsync finds this table by the leading "PRO".
        /// </summary>
        [PrimaryKey, NotNull] // implies unique primary key, cannot be null
        public string Id { get; set; }
        public string Number { get; set; }
        public int Common { get; set; }
        public string Diagram_SVG { get; set; }
    }
}
