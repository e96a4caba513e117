/*
 * Contact kinds with fixed sparse codes; Null is the zero default.
 */
namespace Bramenex.Api.Client.Enums;

public enum ContactType
{
    Null = 0,
    Client = 20,
    Provider = 572,
    Admin = 575,
    Generic = 810,
}
