/*
 * Wraps one lazily opened SQLite connection behind a single lock. Each public call goes through
 * Locked, which opens the connection on first use, creating tables for all StoredTypes. Locked
 * then makes sure the table for the given type exists and runs the work while holding _gate. The
 * async methods only move that same locked work onto the thread pool with Task.Run. Because a C#
 * lock is re-entrant on the same thread, the sync methods called inside a RunInTransactionAsync
 * action take the lock again without blocking and use the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models;
using ElteFen.Core.Models.AbcData;
using ElteFen.Core.Models.SessionDataSet;
using ElteFen.Core.Models.SessionTrialItems;
using SQLite;

namespace ElteFen.Core.Database;

/// <summary>
/// IDatabaseProxy over one sqlite-net connection to the file given to the constructor. Every call
/// holds one re-entrant lock, so the sync methods called from a RunInTransactionAsync action run
/// inside that transaction, and no other call can slip into it.
/// </summary>
public class DatabaseProxy : IDatabaseProxy
{
    /// <summary>The models the app stores; their tables are created when the database is first used.</summary>
    public static readonly IReadOnlyList<Type> StoredTypes = new[]
    {
        typeof(BundleItemModel),
        typeof(SessionHierarchyModel),
        typeof(SessionBundleLoadItems_CriterionModel),
        typeof(SessionBundleLoadItems_CriteriaAdditionalModel),
        typeof(SessionBundleLoadItems_DatumModel),
        typeof(SessionBundleLoadItems_DataAdditionalModel),
        typeof(SessionBundleLoadItems_TaskModel),
        typeof(SessionBundleLoadItemDetailsGetResponseModel),
        typeof(SessionBundleLoadItemDetails_CommentsModel),
        typeof(SessionBundleLoadItemDetails_DataModel),
        typeof(SessionBundleLoadItemDetails_NotesModel),
        typeof(SessionItemFileInfoModel),
        typeof(CombinedGraphMappingModel),
        typeof(SessionItemAbcTemplateModel),
        typeof(AbcTemplateModel),
        typeof(SessionTimerModel),
        typeof(TrialTimerModel),
        typeof(ScoreTrialModel),
        typeof(RateTrialModel),
        typeof(FrequencyTrialModel),
        typeof(RatingScaleTrialModel),
        typeof(DurationTrialModel),
        typeof(PercentCorrectTrialModel),
        typeof(PercentIndependentTrialModel),
        typeof(TaskAnalysisTrialModel),
        typeof(TimeSamplingTrialModel),
    };

    /// <summary>
    /// Guards _connection and _tables and is held for the whole of each unit of work, so database
    /// calls run one at a time.
    /// </summary>
    private readonly object _gate = new object();
    /// <summary>
    /// Types whose table is known to exist, so CreateTable is skipped for them; it is read and
    /// written only under _gate.
    /// </summary>
    private readonly HashSet<Type> _tables = new HashSet<Type>();
    private SQLiteConnection _connection;

    public DatabaseProxy(string databasePath)
    {
        // A whitespace-only path is rejected as well, before any connection is attempted.
        if (string.IsNullOrWhiteSpace(databasePath))
            throw new ArgumentException("A database file path is required.", nameof(databasePath));

        DatabasePath = databasePath;
    }

    public string DatabasePath { get; }

    /// <summary>
    /// Where materialises the query into a list, so all rows are read while the lock is held rather
    /// than lazily afterwards.
    /// </summary>
    public Task<IEnumerable<T>> WhereAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        => Task.Run(() => Where(predicate));

    public Task<T> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        => Task.Run(() => Locked(typeof(T), c => c.Table<T>().Where(predicate).FirstOrDefault()));

    public Task<int> SaveAsync(DatabaseEntity item)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));

        // The table is picked by runtime type, so a subclass saved through a base reference goes
        // to the subclass's table. InsertOrReplace replaces any row with the same DbId primary
        // key.
        return Task.Run(() => Locked(item.GetType(), c => c.InsertOrReplace(item)));
    }

    public Task<int> SaveAsync(IEnumerable<DatabaseEntity> items)
    {
        if (items == null)
            throw new ArgumentNullException(nameof(items));

        return Task.Run(() => SaveAll(items));
    }

    public Task<int> DeleteAsync(DatabaseEntity item)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));

        return Task.Run(() => Locked(item.GetType(), c => c.Delete(item)));
    }

    public Task<int> DeleteWhereAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        => Task.Run(() => DeleteWhere(predicate));

    public Task RunInTransactionAsync(Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // A null table skips the per-type check; the action's own calls ensure their tables.
        return Task.Run(() => Locked(null, c =>
        {
            // The action runs on this thread with _gate held, so its sync calls re-enter the lock.
            // If the action throws, RunInTransaction rolls back and rethrows.
            c.RunInTransaction(action);
            return 0;
        }));
    }

    public IEnumerable<T> Where<T>(Expression<Func<T, bool>> predicate) where T : new()
        => Locked(typeof(T), c => c.Table<T>().Where(predicate).ToList());

    public int Save(IEnumerable<DatabaseEntity> items)
    {
        if (items == null)
            throw new ArgumentNullException(nameof(items));

        return SaveAll(items);
    }

    public int DeleteWhere<T>(Expression<Func<T, bool>> predicate) where T : new()
        => Locked(typeof(T), c => c.Table<T>().Delete(predicate));

    /// <summary>Each item goes to its own runtime type's table; null items are skipped.</summary>
    private int SaveAll(IEnumerable<DatabaseEntity> items) => Locked(null, c =>
    {
        // Sums the rows changed per item; for example, three non-null items each inserted or
        // replaced give 3.
        var count = 0;
        c.RunInTransaction(() =>
        {
            foreach (var item in items.Where(i => i != null))
            {
                // One call may mix item types, so each item's table is checked separately.
                EnsureTable(c, item.GetType());
                count += c.InsertOrReplace(item);
            }
        });
        return count;
    });

    /// <summary>
    /// A null table means no table is ensured before the work runs.
    /// </summary>
    private TResult Locked<TResult>(Type table, Func<SQLiteConnection, TResult> work)
    {
        lock (_gate)
        {
            var connection = Open();
            if (table != null)
                EnsureTable(connection, table);

            return work(connection);
        }
    }

    private SQLiteConnection Open()
    {
        // Only a successful attempt stores the connection. After a failure _connection stays null,
        // so the next call tries to open it again.
        if (_connection == null)
        {
            var connection = new SQLiteConnection(DatabasePath);
            try
            {
                foreach (var type in StoredTypes)
                    EnsureTable(connection, type);
            }
            catch
            {
                // _tables is cleared so that types recorded during the failed attempt go through
                // CreateTable again on the next connection.
                _tables.Clear();
                connection.Close();
                throw;
            }

            _connection = connection;
        }

        return _connection;
    }

    private void EnsureTable(SQLiteConnection connection, Type type)
    {
        if (_tables.Contains(type))
            return;

        // sqlite-net's CreateTable creates the table only if it is missing, so it also works on a
        // database file that already has the table.
        connection.CreateTable(type);
        _tables.Add(type);
    }
}
