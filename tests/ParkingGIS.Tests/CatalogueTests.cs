/*
 * Checks the local sign catalogue: once its file is removed, Init fills it again, and the category
 * queries and the lookup by id read the signs back. The second test stores each sign model in a
 * table of its own and reads its text id back unchanged.
 */
using ParkingGIS.Models;
using ParkingGIS.Services;
using SQLite;

namespace ParkingGIS.Tests
{
    public class CatalogueTests : AppTest
    {
        public CatalogueTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task InitOnAnEmptyFolderTakesTheNewerServerCatalogueAndReadsItsSigns()
        {
            await LoginAs("admin", "admin123");
            var file = Path.Combine(Server.DataFolder, "SignsData209261.db");
            File.Delete(file);
            // Deleting the file and closing the pooled connections makes Init start from nothing,
            // not from a connection still open on the old file.
            SQLiteAsyncConnection.ResetPool();
            var signs = Service<ISqliteDatabaseService>();

            // Init returns an empty string when it succeeds.
            Assert.Equal(string.Empty, await signs.Init());

            using (var connection = new SQLiteConnection(file))
            {
                Assert.Equal(2, connection.Find<ConfigSqlLiteData>(1).Version);
            }
            Assert.Equal(new[] { "M1", "M2", "M3", "M4" }, (await signs.GetMandatorySignsAsync()).Select(s => s.Id));
            Assert.Equal(new[] { "PRO1", "PRO2", "PRO3", "PRO4" }, (await signs.GetProhibitorySignsAsync()).Select(s => s.Id));
            Assert.Equal(new[] { "PRI1", "PRI2", "PRI3" }, (await signs.GetPrioritySignsAsync()).Select(s => s.Id));
            Assert.Equal(new[] { "W1", "W2", "W3", "W4", "W5" }, (await signs.GetWarningSignsAsync()).Select(s => s.Id));
            // The common list mixes the four categories in this order: priority, prohibitory,
            // mandatory, warning.
            Assert.Equal(new[] { "PRI1", "PRI2", "PRO1", "PRO2", "PRO3", "M1", "M3", "W3", "W5" },
                (await signs.GetAllCommonSignsAsync()).Select(s => s.Id));

            foreach (var (id, number) in new[] { ("M1", "Ρ-50"), ("PRO2", "Ρ-39"), ("PRI1", "Ρ-1"), ("W5", "Κ-17") })
            {
                Assert.Contains($">{number}</text>", await signs.GetSignByIdAsync(id));
            }
            // An id not in the catalogue gives an empty string, whether its prefix is known, as
            // with W9, or not, as with X1.
            Assert.Equal(string.Empty, await signs.GetSignByIdAsync("W9"));
            Assert.Equal(string.Empty, await signs.GetSignByIdAsync("X1"));
        }

        [Fact]
        public void EachSignTableIsCreatedAndKeepsItsTextIds()
        {
            using var connection = new SQLiteConnection(Path.GetTempFileName());

            Assert.Equal("M9", Created(connection, new MandatorySignsModel { Id = "M9" }).Id);
            Assert.Equal("PRO9", Created(connection, new ProhibitorySignsModel { Id = "PRO9" }).Id);
            Assert.Equal("PRI9", Created(connection, new PrioritySignsModel { Id = "PRI9" }).Id);
            Assert.Equal("W9", Created(connection, new WarningSignsModel { Id = "W9" }).Id);
        }

        /// <summary>
        /// Single throws unless exactly one row is stored, which the fresh temporary file
        /// guarantees for each new table.
        /// </summary>
        private static T Created<T>(SQLiteConnection connection, T sign) where T : new()
        {
            connection.CreateTable<T>();
            connection.Insert(sign);
            return connection.Table<T>().Single();
        }
    }
}
