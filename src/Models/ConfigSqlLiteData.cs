using SQLite;

namespace ParkingGIS.Models
{
    /// <summary>
    /// Init reads the row with Id 1 as the local database version.
    /// </summary>
    [Table("dbase_config")]
    public class ConfigSqlLiteData
    {
        [PrimaryKey, AutoIncrement, NotNull] // implies unique primary key, cannot be null
        public int Id { get; set; }
        public int Version { get; set; } = 0;
    }
}
