using System.Diagnostics.CodeAnalysis;

namespace Bramenex.Api.Client.Enums;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum LookupOptionCondition
{
    /// <summary>
    /// Default is zero, the value an unset condition takes, distinct from Bypass.
    /// </summary>
    Default = 0,
    Bypass = 1,
    Matches = 2,
    Differs = 3,
    MatchesOrOptional = 4,
}
