/*
 * Session list filters 0 to 4; All, not Unknown, is the zero default.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnSessionListFilter
{
    All = 0,
    Complete = 1,
    InComplete = 2,
    Deleted = 3,
    Unknown = 4,
}
