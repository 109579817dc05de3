/*
 * The Entity Framework Core context of the ordering system. It exposes one DbSet per entity and
 * configures the relationships that conventions alone cannot settle. Each DbSet property calls
 * Set<T>() every time it is read; nothing is held in a field.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;

namespace GalreMex.Data
{
    /// <summary>
    /// The PostgreSQL database of the ordering system. Tables and columns take the lower-case
    /// names that the raw SQL of the repositories reads (orders, users, tminventory ...).
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        public DbSet<User> Users => Set<User>();
        public DbSet<Order> Orders => Set<Order>();
        public DbSet<OrderDetail> OrderDetails => Set<OrderDetail>();
        public DbSet<ShippingAddress> ShippingAddresses => Set<ShippingAddress>();
        public DbSet<Cart> Cart => Set<Cart>();
        public DbSet<Product> Products => Set<Product>();
        public DbSet<TmInventory> TmInventories => Set<TmInventory>();
        public DbSet<FieldMaster> FieldMasters => Set<FieldMaster>();
        public DbSet<CfaMaster> CfaMasters => Set<CfaMaster>();
        public DbSet<DmlCmlUser> DmlCmlUsers => Set<DmlCmlUser>();
        public DbSet<NewsArticle> NewsArticles => Set<NewsArticle>();
        public DbSet<State> States => Set<State>();
        public DbSet<ErrorLog> ErrorLogs => Set<ErrorLog>();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The lower-case naming convention is added in OnConfiguring, so it applies on top of
            // the options passed to the constructor, including those the example builds with
            // UseNpgsql.
            optionsBuilder.UseLowerCaseNamingConvention();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This is a self-reference from User to User, so the foreign key is named explicitly.
            modelBuilder.Entity<User>()
                .HasOne(u => u.CreatedBySalesExecutive).WithMany().HasForeignKey(u => u.CreatedBySalesExecutiveId);

            modelBuilder.Entity<Order>(order =>
            {
                // Each of the four User navigations is tied to its own key property, which keeps
                // the links separate. WithMany() is called without an argument because User has no
                // collection of orders.
                order.HasOne(o => o.User).WithMany().HasForeignKey(o => o.UserId);
                order.HasOne(o => o.ApprovedByUser).WithMany().HasForeignKey(o => o.ApprovedBy);
                order.HasOne(o => o.SalesExecutive).WithMany().HasForeignKey(o => o.SalesExecutiveId);
                order.HasOne(o => o.Customer).WithMany().HasForeignKey(o => o.CustomerId);
                // OrderDetail has no navigation back to Order, so WithOne() is called empty and
                // only the OrderId key joins them.
                order.HasMany(o => o.OrderItems).WithOne().HasForeignKey(d => d.OrderId);
                // CartDetails is stored as PostgreSQL jsonb rather than plain text.
                order.Property(o => o.CartDetails).HasColumnType("jsonb");
            });

            // Without this call, the lower-cased DbSet name would give the table "tminventories";
            // the explicit name keeps the singular form.
            modelBuilder.Entity<TmInventory>().ToTable("tminventory");
        }
    }
}
