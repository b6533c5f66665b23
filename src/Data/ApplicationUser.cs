/*
 * Identity user with no fields beyond those IdentityUser already defines.
 */
using Microsoft.AspNetCore.Identity;

namespace ParkingGIS.Data
{
    public class ApplicationUser : IdentityUser
    {

    }
}
