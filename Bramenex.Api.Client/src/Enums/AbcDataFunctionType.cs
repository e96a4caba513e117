/*
 * Four function kinds numbered 1 to 4; zero matches no member.
 */
namespace Bramenex.Api.Client.Enums;

public enum AbcDataFunctionType
{
    Escape = 1,
    Attention = 2,
    Tangible = 3,
    Sensory = 4,
}
