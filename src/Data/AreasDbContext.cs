/*
 * EF Core context with no entity sets; it only passes its options to DbContext.
 */
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using Common.Models;

namespace ParkingGIS.Data
{
    public class AreasDbContext : DbContext
    {
        public AreasDbContext(DbContextOptions<AreasDbContext> options)
            : base(options)
        {
        }
    }
}
