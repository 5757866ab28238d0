/*
 * Builds a fresh SQLite database through PowerAssistDbContext, saves one UPS with two readings and
 * an event, and then reads it back in a new context with the reading types, data types and event
 * types loaded. It prints the UPS, deletes it and prints how many readings and events are left. A
 * second context, NoteContext, then adds its own table to the same file and round-trips a Note
 * whose SmartEnum Severity goes through ConfigureSmartEnum. Each read uses a new context, so
 * values come from the file and not from instances the saving context still tracks.
 */
using Ardalis.SmartEnum;
using Lorlara.PowerAssist.DataManagement.Database;
using Lorlara.PowerAssist.DataManagement.Database.Entities;
using Lorlara.PowerAssist.DataManagement.Database.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using SmartEnum.EFCore;

namespace PowerAssistExample;

/// <summary>
/// The service's part: the PowerAssist database on SQLite, and a SmartEnum property stored through
/// ConfigureSmartEnum.
/// </summary>
internal static class DatabaseExample
{
    public static void Run(string file, Action<string, object?> print)
    {
        // The same options serve both PowerAssistDbContext instances, so both open the one file.
        var options = new DbContextOptionsBuilder<PowerAssistDbContext>().UseSqlite($"Data Source={file}").Options;
        using (var db = new PowerAssistDbContext(options))
        {
            // EnsureCreated does nothing when the database already exists, so deleting first gives
            // an empty schema on every run.
            db.Database.EnsureDeleted();
            db.Database.EnsureCreated();

            var ups = new Lorlara.PowerAssist.DataManagement.Database.Entities.Ups { Manufacturer = "Altaria", Model = "GXT5-3000", Name = "Rack 4", IpAddress = "127.0.0.1", LastConnectedTimestamp = DateTime.UtcNow };
            // The readings and the event point at their types only by id, taken from the SmartEnum
            // values; their navigation properties stay unset.
            ups.Reading.Add(new Reading { ReadingTypeId = ReadingTypes.RunTimeToEmpty.Value, Value = "12", InitialReadingTimestamp = DateTime.UtcNow, LatestReadingTimestamp = DateTime.UtcNow });
            ups.Reading.Add(new Reading { ReadingTypeId = ReadingTypes.RemainingCapacity.Value, Value = "87", InitialReadingTimestamp = DateTime.UtcNow, LatestReadingTimestamp = DateTime.UtcNow });
            ups.Event.Add(new Event { EventTypeId = EventTypes.Warning.Value, Note = "On battery", Timestamp = DateTime.UtcNow });
            // Adding the UPS also adds the readings and the event in its collections, because EF
            // Core tracks the whole graph reachable from it.
            db.Ups.Add(ups);
            db.SaveChanges();
        }

        using (var db = new PowerAssistDbContext(options))
        {
            // The Include and ThenInclude chain loads ReadingType, its DataType and EventType,
            // which the projections below dereference.
            foreach (var ups in db.Ups.Include(u => u.Reading).ThenInclude(r => r.ReadingType).ThenInclude(t => t.DataType).Include(u => u.Event).ThenInclude(e => e.EventType))
            {
                print("Ups", new { ups.Id, ups.Manufacturer, ups.Model, ups.Name, ups.IpAddress });
                print("Readings", ups.Reading.Select(r => new { ReadingType = r.ReadingType.Name, DataType = r.ReadingType.DataType.Name, r.Value }));
                print("Events", ups.Event.Select(e => new { EventType = e.EventType.Name, e.Note, e.Timestamp }));
                // Remove only marks the UPS as Deleted. The delete runs at SaveChanges after the
                // loop, and the counts printed next show what the model's delete behaviour did to
                // its readings and events.
                db.Ups.Remove(ups);
            }
            db.SaveChanges();
            print("After deleting the UPS: readings, events", new[] { db.Reading.Count(), db.Event.Count() });
        }

        var noteOptions = new DbContextOptionsBuilder<NoteContext>().UseSqlite($"Data Source={file}").Options;
        using (var notes = new NoteContext(noteOptions))
        {
            // EnsureCreated would skip here because the file already exists, so the Notes table is
            // created directly. This works on every run only because EnsureDeleted has removed the
            // file first.
            notes.GetService<IRelationalDatabaseCreator>().CreateTables();
            notes.Notes.Add(new Note { Text = "Battery test due", Severity = EventTypes.Critical });
            notes.SaveChanges();
        }
        using (var notes = new NoteContext(noteOptions))
        {
            // AsEnumerable moves the projection into memory, since Severity.Name is not a column
            // and only the value is stored.
            print("SmartEnum property read back", notes.Notes.AsEnumerable().Select(n => new { n.Text, Severity = n.Severity.Name }));
        }
    }

    /// <summary>
    /// An entity with a SmartEnum-typed property, stored as the enum's value.
    /// </summary>
    internal sealed class Note
    {
        public long Id { get; set; }
        public string Text { get; set; } = string.Empty;
        public EventTypes Severity { get; set; } = EventTypes.Informational;
    }

    internal sealed class NoteContext(DbContextOptions<NoteContext> options) : DbContext(options)
    {
        public DbSet<Note> Notes => Set<Note>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Note>().ToTable("Notes");
            modelBuilder.ConfigureSmartEnum();
        }
    }
}
