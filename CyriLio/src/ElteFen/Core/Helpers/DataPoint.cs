namespace ElteFen.Core.Helpers;

/// <summary>A (key or count, value) data point.</summary>
public class DataPoint<TKey, TValue>
{
    public TKey KeyCount { get; set; }

    public TValue Value { get; set; }
}
