/*
 * Timer commands Start, Stop and Reset as 1 to 3; Unknown is zero.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnSessionTimeCommand
{
    Unknown = 0,
    Start = 1,
    Stop = 2,
    Reset = 3,
}
