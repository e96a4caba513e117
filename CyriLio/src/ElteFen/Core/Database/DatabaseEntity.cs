using System;
using SQLite;

namespace ElteFen.Core.Database;

/// <summary>
/// Base of every locally stored row. The id is made when the object is built, so a child can
/// record its parent's DbId before either is saved.
/// </summary>
public abstract class DatabaseEntity
{
    [PrimaryKey]
    public Guid DbId { get; set; } = Guid.NewGuid();
}
