using Microsoft.EntityFrameworkCore;
using Npgsql;
using GalreMex.Data;

namespace GalreMex.Tests
{
    /// <summary>
    /// Gives each test a database of its own on the server of GALREMEX_DB, created from the model
    /// with EnsureCreated and dropped afterwards.
    /// </summary>
    public abstract class DbTest : IDisposable
    {
        private readonly string _connectionString;
        protected readonly ApplicationDbContext Db;

        protected DbTest()
        {
            var builder = new NpgsqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable("GALREMEX_DB")
                ?? "Host=localhost;Username=postgres;Password=postgres;Database=galremex");
            builder.Database = $"galremex_test_{Guid.NewGuid():N}";
            _connectionString = builder.ConnectionString;
            Db = NewContext();
            Db.Database.EnsureCreated();
        }

        /// <summary>
        /// A second context on the same database, to read what was written without the first
        /// one's tracked entities.
        /// </summary>
        protected ApplicationDbContext NewContext() =>
            new(new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(_connectionString).Options);

        public void Dispose()
        {
            Db.Database.EnsureDeleted();
            Db.Dispose();
        }
    }
}
