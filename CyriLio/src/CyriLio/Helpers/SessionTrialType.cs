namespace CyriLio.Helpers;

/// <summary>Where a bundle item's trial card is listed (BundleItemModel.SessionType).</summary>
public static class SessionTrialType
{
    public const int Inline = 1;
    public const int Pinned = 2;
}
