using NetTopologySuite.Geometries;

namespace Common.Models
{
    public class Municipality
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Polygon BorderPoints { get; set; }
    }

    /// <summary>
    /// Links a user to a municipality; the pair is the key.
    /// </summary>
    public class MunicipalityUser
    {
        public Guid MunicipalityId { get; set; }
        public string UserId { get; set; }
    }
}
