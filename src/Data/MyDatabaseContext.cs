/*
 * Entity Framework Core context that keeps Payment records in a SQLite file, mapping the Payment
 * entity to a table named Payment.
 */
using SoldaNex.app.models.clover;
using Microsoft.EntityFrameworkCore;

namespace SoldaNex.app.Data
{
    class MyDatabaseContext : DbContext
    {
        public DbSet<Payment> Payments { get; set; }

        /// <summary>
        /// The data source is a relative path, so local.db resolves against the process working
        /// directory.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite("Data Source=local.db;");


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Table: Payment
            modelBuilder.Entity<Payment>().ToTable("Payment");
        }

    }
}
