using System.Linq;
using Xamarin.Forms;

namespace CyriLio.Behaviors;

/// <summary>
/// Keeps an Entry's text a non-negative number: digits with at most one '.', at most
/// MaxDecimalPlaces digits after it and at most MaxLength characters (the '.' counted only when
/// IncludeDecimalPointInLength). Text that breaks this is replaced by the previous text.
/// </summary>
public class NumberOnlyEntryBehavior : Behavior<Entry>
{
    public bool IncludeDecimalPointInLength { get; set; }
    public int MaxDecimalPlaces { get; set; }
    public int MaxLength { get; set; } = int.MaxValue;

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        entry.TextChanged += OnTextChanged;
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(entry);
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (!IsAllowed(e.NewTextValue))
            ((Entry)sender).Text = e.OldTextValue;
    }

    private bool IsAllowed(string text)
    {
        if (string.IsNullOrEmpty(text))
            return true;

        var point = text.IndexOf('.');
        if (text.Any(c => c != '.' && (c < '0' || c > '9')) || point != text.LastIndexOf('.'))
            return false;

        if (point >= 0 && text.Length - point - 1 > MaxDecimalPlaces)
            return false;

        var length = point >= 0 && !IncludeDecimalPointInLength ? text.Length - 1 : text.Length;
        return length <= MaxLength;
    }
}
