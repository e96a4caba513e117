/*
 * Filter states 0 to 3; Default, not All, is the zero value.
 */
namespace Bramenex.Api.Client.Enums;

public enum LookupState
{
    Default = 0,
    Active = 1,
    Inactive = 2,
    All = 3,
}
