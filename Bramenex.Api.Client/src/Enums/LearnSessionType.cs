/*
 * Session kinds numbered 1 to 4; an unset value reads as Unknown.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnSessionType
{
    Unknown = 0,
    NET = 1,
    Pinned = 2,
    Trials = 3,
    Routine = 4,
}
