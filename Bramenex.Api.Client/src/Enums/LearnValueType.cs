/*
 * Member names are lowercase, so ToString yields lowercase text; values run 0 to 8.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnValueType
{
    unknown = 0,
    baseline = 1,
    intervention = 2,
    generalization = 3,
    maintenance = 4,
    next = 5,
    previous = 6,
    none = 7,
    remove = 8,
}
