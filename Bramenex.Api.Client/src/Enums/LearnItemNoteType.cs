/*
 * Note field kinds numbered 0 to 8; Unknown is the zero default.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnItemNoteType
{
    Unknown = 0,
    Date = 1,
    Decimal = 2,
    Input = 3,
    Integer = 4,
    Multi = 5,
    Single = 6,
    TextArea = 7,
    YesNo = 8,
}
