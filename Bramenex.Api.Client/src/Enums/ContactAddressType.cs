/*
 * Sparse, non-sequential codes; Unknown is zero, the value an unset field reads as.
 */
namespace Bramenex.Api.Client.Enums;

public enum ContactAddressType
{
    Unknown = 0,
    Default = 1,
    Home = 7,
    Billing = 9,
    Work = 12,
    CreditCard = 16,
    Unused = 19,
    Scheduling = 20,
    Claims = 21,
}
