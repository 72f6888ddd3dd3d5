/*
 * Runs the framework's EF repositories over an in-memory SQLite database that lives as long as one
 * open connection, created fresh for each test. The tests check that each repository call is saved
 * at once, that reads come back untracked, and that the time repository stamps create and update
 * times. They also check how the command timeout is kept, and that the transaction proxy commits
 * or rolls back work done through the repository.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using TALDAREN.Framework.Repository;
using TALDAREN.Framework.Repository.EF;
using TALDAREN.Framework.Repository.Entities;

namespace Security.Tests;

public class RepositoryTests : IDisposable
{
    public class Item : TimeEntityBase
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    class ItemDbContext(DbContextOptions options) : DbContext(options)
    {
        public DbSet<Item> Items => Set<Item>();
    }

    class ItemRepository(DbContext dbContext) : TimeRepositoryBase<Item>(dbContext);

    /// <summary>
    /// An in-memory SQLite database exists only while a connection to it is open, so this
    /// connection is opened in the constructor and closed last in Dispose.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private readonly ItemDbContext _db;
    private readonly ITimeRepository<Item> _repository;

    public RepositoryTests()
    {
        _connection.Open();
        _db = new ItemDbContext(new DbContextOptionsBuilder().UseSqlite(_connection).Options);
        // The schema comes straight from the model, with no migrations.
        _db.Database.EnsureCreated();
        _repository = new ItemRepository(_db);
    }

    public void Dispose()
    {
        _db.Dispose();
        _connection.Dispose();
    }

    [Fact]
    public async Task Crud_saves_each_call_at_once_and_reads_untracked()
    {
        var a = _repository.Add(new Item { Name = "a" });
        var b = new Item { Name = "b" };
        await _repository.AddRangeAsync([b, new Item { Name = "c" }]);
        Assert.Equal(["a", "b", "c"], (await _repository.GetAllAsync()).Select(i => i.Name).Order());

        var found = _repository.Find(a.Id);
        // The Detached state shows that Find returns an untracked entity, so the change is stored
        // only through Update.
        Assert.Equal(EntityState.Detached, _db.Entry(found).State);
        found.Name = "a2";
        _repository.Update(found);
        Assert.Equal("a2", (await _repository.FindAsync(a.Id)).Name);

        await _repository.DeleteAsync(found);
        _repository.DeleteRange([b]);
        Assert.Equal(["c"], await _repository.AsAsyncEnumerable().Select(i => i.Name).ToListAsync());
        Assert.Null(_repository.Find(a.Id));
    }

    [Fact]
    public void Repository_keeps_the_shared_contexts_command_timeout_until_one_is_set()
    {
        // This second context uses the same open connection, so it sees the same database but has
        // its own timeout of 60.
        using var db = new ItemDbContext(new DbContextOptionsBuilder().UseSqlite(_connection, o => o.CommandTimeout(60)).Options);
        var repository = new ItemRepository(db);
        Assert.Equal(60, db.Database.GetCommandTimeout());
        repository.SetCommandTimeout(5);
        Assert.Equal(5, db.Database.GetCommandTimeout());
    }

    [Fact]
    public async Task Time_repository_stamps_create_and_update_time()
    {
        var before = DateTime.Now;
        var item = await _repository.AddAsync(new Item { Name = "t" });
        Assert.InRange(item.CreateTime, before, DateTime.Now);
        Assert.InRange(item.UpdateTime, before, DateTime.Now);

        var created = item.CreateTime;
        var beforeUpdate = DateTime.Now;
        // UpdateRange keeps CreateTime and moves UpdateTime to now or later.
        _repository.UpdateRange([item]);
        var stored = _repository.AsQueryable().Single();
        Assert.Equal(created, stored.CreateTime);
        Assert.True(stored.UpdateTime >= beforeUpdate);
    }

    [Fact]
    public async Task Transaction_proxy_commits_or_rolls_back()
    {
        using (ITransactionProxy transaction = new TransactionProxy(await _db.Database.BeginTransactionAsync()))
        {
            _repository.Add(new Item { Name = "kept" });
            // The Add was saved inside the open transaction, so the commit keeps it, while the
            // rollback below drops the second item.
            await transaction.CommitAsync();
        }
        using (ITransactionProxy transaction = new TransactionProxy(await _db.Database.BeginTransactionAsync()))
        {
            _repository.Add(new Item { Name = "dropped" });
            // Transcation exposes the wrapped transaction, which is the same object the context
            // holds as its current transaction.
            Assert.Same(_db.Database.CurrentTransaction, transaction.Transcation);
            await transaction.RollbackAsync();
        }
        Assert.Equal(["kept"], _repository.GetAll().Select(i => i.Name));
    }

    [Fact]
    public void Transaction_proxy_refuses_a_null_transaction_and_default_disposes_quietly()
    {
        Assert.Throws<ArgumentNullException>(() => new TransactionProxy(null!));
        // Disposing a default proxy that wraps no transaction is expected not to throw.
        default(TransactionProxy).Dispose();
    }
}
