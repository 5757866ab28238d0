/*
 * EF Core context for the UPS monitoring store. It exposes one set per entity, applies each
 * entity's configuration class (these set up indexes, required columns, relationships and seed
 * rows from the smart enums), and then registers SmartEnum conversions.
 */
using Microsoft.EntityFrameworkCore;
using Lorlara.PowerAssist.DataManagement.Database.Entities;
using SmartEnum.EFCore;

namespace Lorlara.PowerAssist.DataManagement.Database
{
    public class PowerAssistDbContext : DbContext
    {
        public PowerAssistDbContext()
        {
        }

        /// <summary>
        /// The options carry the provider and connection settings and are passed straight to
        /// DbContext.
        /// </summary>
        public PowerAssistDbContext(DbContextOptions<PowerAssistDbContext> options)
            : base(options)
        {
        }
        
        /// <summary>
        /// The null! initializers only satisfy nullable analysis, because DbContext assigns these
        /// set properties when it is constructed.
        /// </summary>
        public virtual DbSet<DataType> DataType { get; set; } = null!;
        public virtual DbSet<Event> Event { get; set; } = null!;
        public virtual DbSet<EventType> EventType { get; set; } = null!;
        public virtual DbSet<Reading> Reading { get; set; } = null!;
        public virtual DbSet<ReadingType> ReadingType { get; set; } = null!;
        public virtual DbSet<Ups> Ups { get; set; } = null!;

        /// <summary>
        /// The configuration classes are internal and are applied explicitly one by one.
        /// ConfigureSmartEnum runs last, after every entity type has been added to the model.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new DataTypeConfiguration());
            modelBuilder.ApplyConfiguration(new EventConfiguration());
            modelBuilder.ApplyConfiguration(new EventTypeConfiguration());
            modelBuilder.ApplyConfiguration(new ReadingConfiguration());
            modelBuilder.ApplyConfiguration(new ReadingTypeConfiguration());
            modelBuilder.ApplyConfiguration(new UpsConfiguration());
            modelBuilder.ConfigureSmartEnum();
        }
    }
}
