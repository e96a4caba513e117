using Bramenex.Api.Client.Enums;
using ElteFen.Core.Database;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>
/// One locally recorded, not yet graphed response of a user to a session item. Rows are found by
/// SessionId, BundleItemId and UserId (plus the trial number for the per-trial kinds).
/// </summary>
public abstract class SessionTrialBaseModel : DatabaseEntity
{
    public int Id { get; set; }

    public int BundleItemId { get; set; }

    public int SessionId { get; set; }

    public int UserId { get; set; }

    /// <summary>The trial kind of the subclass, fixed so that even an unsaved placeholder has it.</summary>
    [Ignore]
    public abstract LearnItemType Type { get; }
}
