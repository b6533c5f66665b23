using Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;

namespace ParkingGIS.Data
{
    /// <summary>
    /// Identity tables use string keys for users and roles.
    /// </summary>
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole,string>
    {
        public DbSet<Municipality> Municipality { get; set; }
        public DbSet<MunicipalityUser> MunicipalityUsers { get; set; }

        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// The geography array column and the composite key are set on the model EF builds.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Fluent API. I am configuring the EF Model
            modelBuilder.Entity<Municipality>()
            .Property(p => p.BorderPoints)
            .HasColumnType("geography(Point, 4326)[]");
            // The pair is the key, so a user is linked to a given municipality at most once.
            modelBuilder.Entity<MunicipalityUser>()
            .HasKey(mu => new { mu.MunicipalityId, mu.UserId });
        }
    }
}
