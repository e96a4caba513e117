using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>Stores a list of prompt ids in one text column, as "3,7,12".</summary>
internal static class PromptIdList
{
    public static string Write(List<int> ids)
        => ids == null ? null : string.Join(",", ids.Select(i => i.ToString(CultureInfo.InvariantCulture)));

    public static List<int> Read(string text)
        => string.IsNullOrEmpty(text)
            ? new List<int>()
            : text.Split(',').Select(i => int.Parse(i, CultureInfo.InvariantCulture)).ToList();
}
