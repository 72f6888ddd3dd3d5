/*
 * Walks a SQLite-backed NoteRepository through add, update, find, delete and two explicit
 * transactions, printing every row with its timestamps after each step; the database file is
 * deleted and recreated on each run, so ids restart at 1.
 */
using Microsoft.EntityFrameworkCore;
using TALDAREN.Framework.Repository;
using TALDAREN.Framework.Repository.EF;
using TALDAREN.Framework.Repository.Entities;

var dbPath = Path.Combine(AppContext.BaseDirectory, "repository-example.db");
using var db = new ExampleDbContext(dbPath);
// EnsureDeleted then EnsureCreated builds the schema afresh from the model, without migrations.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();
var repository = new NoteRepository(db);

void Print(string step)
{
    Console.WriteLine($"== {step}");
    foreach (var n in repository.GetAll())
        Console.WriteLine($"  #{n.Id} {n.Text} (created {n.CreateTime:HH:mm:ss.fff}, updated {n.UpdateTime:HH:mm:ss.fff})");
}

var first = repository.Add(new Note { Text = "first" });
var second = repository.Add(new Note { Text = "second" });
Print("added two rows");

second.Text = "second, updated";
repository.Update(second);
Print("updated one");

var found = repository.Find(first.Id);
Console.WriteLine($"== found #{found.Id}: {found.Text}");

repository.Delete(found);
Print("deleted one");

// The repository writes through the same DbContext whose Database began the transaction, so the
// insert joins it and the rollback undoes it; the next print shows no "rolled back" row.
using (ITransactionProxy transaction = new TransactionProxy(await db.Database.BeginTransactionAsync()))
{
    await repository.AddAsync(new Note { Text = "committed" });
    await transaction.CommitAsync();
}
Print("committed a transaction");

using (ITransactionProxy transaction = new TransactionProxy(await db.Database.BeginTransactionAsync()))
{
    await repository.AddAsync(new Note { Text = "rolled back" });
    await transaction.RollbackAsync();
}
Print("rolled a transaction back");

class Note : TimeEntityBase
{
    /// <summary>
    /// By EF convention the int Id is the key and SQLite generates its value.
    /// </summary>
    public int Id { get; set; }
    public string Text { get; set; } = string.Empty;
}

class ExampleDbContext(string path) : DbContext
{
    public DbSet<Note> Notes => Set<Note>();
    protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite($"Data Source={path}");
}

class NoteRepository(DbContext dbContext) : TimeRepositoryBase<Note>(dbContext);
