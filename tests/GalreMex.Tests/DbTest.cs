using Microsoft.EntityFrameworkCore;
using Npgsql;
using DorveLia_Models.Entities;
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

        /// <summary>
        /// An active user with a fresh id and mobile number, not yet added.
        /// </summary>
        protected static User NewUser(string role = "Doctor", Guid? createdBy = null) => new()
        {
            UserId = Guid.NewGuid(),
            UserRole = role,
            MobileNumber = Random.Shared.NextInt64(6000000000, 9999999999).ToString(),
            Email = $"{Guid.NewGuid():N}@example.com",
            CreatedBySalesExecutiveId = createdBy,
            IsActive = true,
            CreatedAt = DateTime.UtcNow
        };

        public void Dispose()
        {
            Db.Database.EnsureDeleted();
            Db.Dispose();
        }
    }
}
