/*
 * Builds the context on the in-memory provider, which needs no database server, and checks two
 * things its model sets up: MunicipalityUser is keyed by the municipality id and then the user id,
 * and the border points map to an array column of geography points.
 */
using Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using ParkingGIS.Data;

namespace ParkingGIS.Tests
{
    public class ApplicationDbContextTests
    {
        [Fact]
        public void TheModelHasTheMunicipalityUserPairKeyAndTheBorderColumnType()
        {
            using var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseInMemoryDatabase("model").Options);

            var model = context.GetService<IDesignTimeModel>().Model;

            Assert.Equal(new[] { "MunicipalityId", "UserId" }, model.FindEntityType(typeof(MunicipalityUser))!.FindPrimaryKey()!.Properties.Select(p => p.Name));
            Assert.Equal("geography(Point, 4326)[]", model.FindEntityType(typeof(Municipality))!.FindProperty("BorderPoints")![RelationalAnnotationNames.ColumnType]);
        }
    }
}
