/*
 * Named group with an integer id and a collection of application users.
 */
using ParkingGIS.Data;

namespace ParkingGIS.Models
{
    public class Group
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ICollection<ApplicationUser> Users { get; set; }
    }
}
