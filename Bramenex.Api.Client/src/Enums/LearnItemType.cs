/*
 * Codes item kinds 0 to 21, then adds readable aliases that reuse those codes, so each alias
 * equals its base member.
 */
namespace Bramenex.Api.Client.Enums;

public enum LearnItemType
{
    Unknown = 0,
    Target = 1,
    Data = 2,
    DataFrequency = 3,
    DataSampling = 4,
    DataPrompt = 5,
    Break = 6,
    DataFrequency2 = 7,
    DataDuration = 8,
    Event = 9,
    DataTask = 10,
    DataPercent = 11,
    Baseline = 12,
    DataRating = 13,
    DataCombined = 14,
    File = 15,
    Form = 16,
    Page = 17,
    Settings = 18,
    Test = 19,
    Video = 20,
    EvzvBehaviorVideo = 21,

    // Readable names of the trial kinds used across the app; each shares its kind's code.
    Score = Data,
    /// <summary>
    /// Because aliases share values, ToString on such a value may return either name. Rate maps to
    /// DataFrequency2 (7), not DataFrequency (3), so Rate differs from Frequency.
    /// </summary>
    Frequency = DataFrequency,
    TimeSampling = DataSampling,
    PercentIndependent = DataPrompt,
    Rate = DataFrequency2,
    Duration = DataDuration,
    TaskAnalysis = DataTask,
    PercentCorrect = DataPercent,
    RatingScale = DataRating,
    GraphCombined = DataCombined,
    LearningVideo = Video,
}
