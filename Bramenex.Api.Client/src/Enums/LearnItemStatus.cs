/*
 * Item statuses 0 to 4; an unset value reads as Unknown.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnItemStatus
{
    Unknown = 0,
    Active = 1,
    Archived = 2,
    Deleted = 3,
    Draft = 4,
}
