using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ElteFen.Core.Database;

namespace ElteFen.Core.Interfaces;

/// <summary>
/// The local store. Each row goes to the table of its runtime type; saving is an upsert by DbId.
/// The sync methods are meant for use inside RunInTransactionAsync, whose action runs on the
/// same connection.
/// </summary>
public interface IDatabaseProxy
{
    Task<IEnumerable<T>> WhereAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

    Task<T> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

    /// <summary>Inserts the row, or replaces the one with the same DbId.</summary>
    Task<int> SaveAsync(DatabaseEntity item);

    Task<int> SaveAsync(IEnumerable<DatabaseEntity> items);

    /// <summary>Deletes the row with the item's DbId; an item never saved deletes nothing.</summary>
    Task<int> DeleteAsync(DatabaseEntity item);

    Task<int> DeleteWhereAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

    /// <summary>Runs the action in one transaction: an exception rolls back everything it did.</summary>
    Task RunInTransactionAsync(Action action);

    IEnumerable<T> Where<T>(Expression<Func<T, bool>> predicate) where T : new();

    int Save(IEnumerable<DatabaseEntity> items);

    int DeleteWhere<T>(Expression<Func<T, bool>> predicate) where T : new();
}
