/*
 * Task filters 0 to 4; Undefined, not All, is the zero default.
 */
namespace Bramenex.Api.Client.Enums;

public enum LookupTaskFilter
{
    Undefined = 0,
    All = 1,
    Assigned = 2,
    UnassignedMe = 3,
    UnassignedOther = 4,
}
