using System.Collections.Generic;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>A trial whose prompts are marked positive or negative.</summary>
public abstract class PromptMarkedTrialModel : SessionTrialBaseModel
{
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
