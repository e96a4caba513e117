namespace Bramenex.Api.Client.Enums;

/// <summary>
/// Every member has a fixed number. DataFrequency2 is its own code, 7, separate from DataFrequency
/// at 3.
/// </summary>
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

    // Other spellings of the trial kinds used across the app; each shares its kind's code.
    Score = Data, TRS = Data, Scoring = Data, SCORE = Data, Score_Trial = Data,
    Frequency = DataFrequency, TRF5 = DataFrequency, FREQUENCY = DataFrequency, Frequency_Trial = DataFrequency,
    TimeSampling = DataSampling, TTS = DataSampling, TIME_SAMPLING = DataSampling, Time_Sampling_Trial = DataSampling,
    PercentIndependent = DataPrompt, TPI = DataPrompt, Interval = DataPrompt, PERCENT_INDEPENDENT = DataPrompt, Percent_Independent_Trial = DataPrompt,
    Rate = DataFrequency2, TRRA = DataFrequency2, RateTrial = DataFrequency2, RATE = DataFrequency2, Rate_Trial = DataFrequency2,
    Duration = DataDuration, TRD = DataDuration, DURATION = DataDuration, Duration_Trial = DataDuration,
    TaskAnalysis = DataTask, TTA = DataTask, TASK_ANALYSIS = DataTask, Task_Analysis_Trial = DataTask,
    PercentCorrect = DataPercent, TPC = DataPercent, Accuracy = DataPercent, PERCENT_CORRECT = DataPercent, Percent_Correct_Trial = DataPercent,
    RatingScale = DataRating, TRRT = DataRating, RateScale = DataRating, RATING_SCALE = DataRating, Rating_Scale_Trial = DataRating,
    GraphCombined = DataCombined,
    LearningVideo = Video,
}
