/*
 * Tests PowerAssistDbContext against an in-memory SQLite database that lives as long as one open
 * connection, shared by every context the tests create. Each step builds a fresh context on that
 * connection, so reads go to the database rather than to entities a context already tracks. A
 * small SeverityContext is defined alongside to check how ConfigureSmartEnum stores smart enum
 * properties.
 */
using Lorlara.PowerAssist.DataManagement.Database;
using Lorlara.PowerAssist.DataManagement.Database.Entities;
using Lorlara.PowerAssist.DataManagement.Database.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using SmartEnum.EFCore;
using UpsEntity = Lorlara.PowerAssist.DataManagement.Database.Entities.Ups;

namespace PowerAssist.Tests;

/// <summary>
/// PowerAssistDbContext and ConfigureSmartEnum on an in-memory SQLite database.
/// </summary>
public sealed class DatabaseTests : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database exists only while a connection to it is open, so this one
    /// connection is opened in the constructor and kept until Dispose; closing it discards the
    /// schema and data.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");

    public DatabaseTests()
    {
        _connection.Open();
        using var db = NewContext();
        // EnsureCreated builds the schema and the seeded lookup rows for each test, since xUnit
        // creates a new instance of the class for every test.
        db.Database.EnsureCreated();
    }

    private PowerAssistDbContext NewContext() => new(new DbContextOptionsBuilder<PowerAssistDbContext>().UseSqlite(_connection).Options);

    public void Dispose() => _connection.Dispose();

    [Fact]
    public void TheLookupTablesAreSeededFromTheEnums()
    {
        using var db = NewContext();

        // Each lookup row's Id is the enum Value and its Name the enum Name; long.CreateChecked
        // widens the Value for comparison and throws if it does not fit.
        Assert.Equal(DataTypes.List.OrderBy(t => t.Value).Select(t => (long.CreateChecked(t.Value), t.Name)), db.DataType.OrderBy(t => t.Id).AsEnumerable().Select(t => (t.Id, t.Name)));
        Assert.Equal(EventTypes.List.OrderBy(t => t.Value).Select(t => (long.CreateChecked(t.Value), t.Name)), db.EventType.OrderBy(t => t.Id).AsEnumerable().Select(t => (t.Id, t.Name)));
        Assert.Equal(ReadingTypes.List.OrderBy(t => t.Value).Select(t => (long.CreateChecked(t.Value), t.Name, long.CreateChecked(t.DataType.Value))),
            db.ReadingType.OrderBy(t => t.Id).AsEnumerable().Select(t => (t.Id, t.Name, t.DataTypeId)));
        // Looks up by the stored name text and follows the DataType navigation to show the foreign
        // key points at the Numeric row.
        Assert.Equal("Numeric", db.ReadingType.Include(t => t.DataType).Single(t => t.Name == "RuntimeToEmpty").DataType.Name);
    }

    [Fact]
    public void AUpsKeepsItsReadingsAndEventsAndTakesThemAlongWhenDeleted()
    {
        using (var db = NewContext())
        {
            var ups = new UpsEntity { Manufacturer = "Altaria", Model = "GXT5" };
            ups.Reading.Add(new Reading { ReadingTypeId = ReadingTypes.RunTimeToEmpty.Value, Value = "12", InitialReadingTimestamp = DateTime.UtcNow, LatestReadingTimestamp = DateTime.UtcNow });
            ups.Event.Add(new Event { EventTypeId = EventTypes.Critical.Value, Note = "Shutdown", Timestamp = DateTime.UtcNow });
            db.Ups.Add(ups);
            db.SaveChanges();
        }

        // A second context has nothing tracked, so the Include chains really load the readings,
        // events and their type names from the database.
        using (var db = NewContext())
        {
            var ups = db.Ups.Include(u => u.Reading).ThenInclude(r => r.ReadingType).Include(u => u.Event).ThenInclude(e => e.EventType).Single();
            Assert.Equal(("RuntimeToEmpty", "12"), (ups.Reading.Single().ReadingType.Name, ups.Reading.Single().Value));
            Assert.Equal(("Critical", "Shutdown"), (ups.Event.Single().EventType.Name, ups.Event.Single().Note));

            db.Ups.Remove(ups);
            db.SaveChanges();
        }

        using (var check = NewContext())
        {
            // Removing only the UPS also cleared its readings and events, so these relationships
            // cascade on delete.
            Assert.Equal((0, 0), (check.Reading.Count(), check.Event.Count()));
        }
    }

    [Fact]
    public void AReadingTypeNameIsUnique()
    {
        using var db = NewContext();
        // Id 999 is new, so the failure can only come from the duplicate Name.
        db.ReadingType.Add(new ReadingType { Id = 999, Name = "RuntimeToEmpty", DataTypeId = DataTypes.String.Value });

        Assert.Throws<DbUpdateException>(() => db.SaveChanges());
    }

    [Fact]
    public void ASmartEnumPropertyIsStoredAsItsValueAndReadBackAsTheSameInstance()
    {
        var options = new DbContextOptionsBuilder<SeverityContext>().UseSqlite(_connection).Options;
        using (var db = new SeverityContext(options))
        {
            // The database already has tables, so EnsureCreated would do nothing here;
            // CreateTables adds the Notes table to it.
            db.GetService<IRelationalDatabaseCreator>().CreateTables();
            db.Notes.Add(new Note { Id = 1, Severity = EventTypes.Warning });
            db.SaveChanges();
        }

        using var command = _connection.CreateCommand();
        command.CommandText = "SELECT Severity FROM Notes";
        // Raw SQL reads the column to show that the smart enum is stored as its number; a new
        // context then resolves that number to the very same EventTypes instance.
        Assert.Equal(2L, command.ExecuteScalar());
        using var read = new SeverityContext(options);
        Assert.Same(EventTypes.Warning, read.Notes.Single().Severity);
    }

    public sealed class Note
    {
        public long Id { get; set; }
        public EventTypes Severity { get; set; } = EventTypes.Informational;
    }

    public sealed class SeverityContext(DbContextOptions<SeverityContext> options) : DbContext(options)
    {
        public DbSet<Note> Notes => Set<Note>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Note>().ToTable("Notes");
            modelBuilder.ConfigureSmartEnum();
        }
    }
}
