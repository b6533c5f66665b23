/*
 * Identity role that adds a free-text description and creator string.
 */
using Microsoft.AspNetCore.Identity;

namespace ParkingGIS.Data
{
    public class ApplicationRole : IdentityRole
    {
        public string Descripcion { get; set; }
        public string Creator { get; set; }
    }
}
