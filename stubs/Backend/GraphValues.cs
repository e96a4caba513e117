using System;
using System.Linq;
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Requests;

namespace Backend;

public static class SessionItemSetValuePutRequestExtensions
{
    /// <summary>
    /// The single graph value a request stands for, rounded to 2 places: for a multi-valued
    /// request the share of MultiValues above 0 in percent (nulls count in the denominator); for
    /// a rate the responses per minute over Duration seconds; for a duration its seconds;
    /// otherwise Value. Missing data gives 0.
    /// </summary>
    public static decimal GraphValue(this SessionItemSetValuePutRequest request)
    {
        if (request.IsMultiValued)
        {
            var values = request.MultiValues?.ToList();
            if (values == null || values.Count == 0)
                return 0m;
            return Math.Round(100m * values.Count(v => v.Value > 0m) / values.Count, 2);
        }

        switch (request.Type)
        {
            case LearnItemType.Rate:
                return request.Value.HasValue && request.Duration > 0
                    ? Math.Round(request.Value.Value / (request.Duration.Value / 60m), 2)
                    : 0m;
            case LearnItemType.Duration:
                return request.Duration ?? 0;
            default:
                return Math.Round(request.Value ?? 0m, 2);
        }
    }
}
