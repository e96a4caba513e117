using System;
using System.Linq;
using Bramenex.Api.Client.Enums;
using Xunit;

namespace CyriLio.Tests;

public class LearnItemTypeTests
{
    // Each row: the spellings the managers, mappers and trial lists use for one trial kind.
    private static readonly string[][] Kinds =
    {
        new[] { "Data", "Score", "TRS", "Scoring", "SCORE", "Score_Trial" },
        new[] { "DataFrequency2", "Rate", "TRRA", "RateTrial", "RATE", "Rate_Trial" },
        new[] { "DataFrequency", "Frequency", "TRF5", "FREQUENCY", "Frequency_Trial" },
        new[] { "DataDuration", "Duration", "TRD", "DURATION", "Duration_Trial" },
        new[] { "DataRating", "RatingScale", "TRRT", "RateScale", "RATING_SCALE", "Rating_Scale_Trial" },
        new[] { "DataPercent", "PercentCorrect", "TPC", "Accuracy", "PERCENT_CORRECT", "Percent_Correct_Trial" },
        new[] { "DataPrompt", "PercentIndependent", "TPI", "Interval", "PERCENT_INDEPENDENT", "Percent_Independent_Trial" },
        new[] { "DataSampling", "TimeSampling", "TTS", "TIME_SAMPLING", "Time_Sampling_Trial" },
        new[] { "DataTask", "TaskAnalysis", "TTA", "TASK_ANALYSIS", "Task_Analysis_Trial" },
    };

    [Fact]
    public void EverySpellingOfAKindSharesOneCodeAndKindsStayDistinct()
    {
        var codes = Kinds.Select(row => row.Select(n => (int)Enum.Parse<LearnItemType>(n)).Distinct().ToArray()).ToArray();

        Assert.All(codes, c => Assert.Single(c));
        Assert.Equal(9, codes.Select(c => c[0]).Distinct().Count());
        Assert.Equal(new[] { 2, 7, 3, 8, 13, 11, 5, 4, 10 }, codes.Select(c => c[0]));
    }
}
