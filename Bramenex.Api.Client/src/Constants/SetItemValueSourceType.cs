/*
 * Groups three lowercase string constants used as set item value sources.
 */
namespace Bramenex.Api.Client.Constants;

public static class SetItemValueSourceType
{
    public const string Session = "session";
    public const string Bundle = "bundle";
    public const string GoalCreator = "goalcreator";
}
