using System.Collections.Generic;
using Bramenex.Api.Client.Enums;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One row per trial number.</summary>
public class PercentCorrectTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.PercentCorrect;

    public int TrialIndex { get; set; }

    public bool? IsPositive { get; set; }

    [Ignore]
    public List<int> PositivePromptIds { get; set; } = new List<int>();

    [Ignore]
    public List<int> NegativePromptIds { get; set; } = new List<int>();

    /// <summary>Stored form of PositivePromptIds.</summary>
    public string PositivePromptIdsText
    {
        get => PromptIdList.Write(PositivePromptIds);
        set => PositivePromptIds = PromptIdList.Read(value);
    }

    /// <summary>Stored form of NegativePromptIds.</summary>
    public string NegativePromptIdsText
    {
        get => PromptIdList.Write(NegativePromptIds);
        set => NegativePromptIds = PromptIdList.Read(value);
    }
}
