/*
 * Records one time-sampling interval per row; IsCorrect is nullable, so an interval can be left
 * unmarked.
 */
using Bramenex.Api.Client.Enums;
using SQLite;

namespace ElteFen.Core.Models.SessionTrialItems;

/// <summary>One row per interval (TrialNumber).</summary>
public class TimeSamplingTrialModel : SessionTrialBaseModel
{
    public override LearnItemType Type => LearnItemType.TimeSampling;

    public int TrialNumber { get; set; }

    /// <summary>Another name for TrialNumber.</summary>
    [Ignore]
    public int TrialIndex
    {
        // Not a column: reads and writes go to TrialNumber.
        get => TrialNumber;
        set => TrialNumber = value;
    }

    public bool? IsCorrect { get; set; }
}
