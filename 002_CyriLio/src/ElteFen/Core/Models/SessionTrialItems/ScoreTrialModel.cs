using System.Collections.Generic;
using Bramenex.Api.Client.Enums;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

public class ScoreTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.Score;

    public decimal ScoreValue { get; set; }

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
