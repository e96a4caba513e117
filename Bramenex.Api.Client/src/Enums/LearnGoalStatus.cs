/*
 * Goal statuses numbered 0 to 4, with NotActive as the zero default.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnGoalStatus
{
    NotActive = 0,
    Progress = 1,
    Hold = 2,
    Met = 3,
    Discontinued = 4,
}
