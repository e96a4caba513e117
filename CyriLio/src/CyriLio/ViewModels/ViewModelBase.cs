using FreshMvvm;

namespace CyriLio.ViewModels;

/// <summary>
/// Base of every screen's page model. The offline banner shows while the last backend sync failed,
/// unless the page hides it; the drawer gesture of the master-detail main page is set on appearing.
/// </summary>
public abstract class ViewModelBase : FreshBasePageModel
{
    private const string SyncReportedMessage = "SYNC_REPORTED";

    /// <summary>The sender of SYNC_REPORTED, so that static code can send it.</summary>
    private sealed class SyncState
    {
        public static readonly SyncState Instance = new SyncState();
    }

    private static bool _lastSyncFailed;
    private static DateTime? _lastSyncDateTime;

    private readonly bool _hideOfflineBanner;
    private readonly bool _drawerGestureEnabled;

    public ViewModelBase(bool hideOfflineBanner, bool drawerGestureEnabled)
    {
        _hideOfflineBanner = hideOfflineBanner;
        _drawerGestureEnabled = drawerGestureEnabled;

        // MessagingCenter holds this subscriber weakly, so page models that are gone drop out.
        MessagingCenter.Subscribe<SyncState>(this, SyncReportedMessage, _ =>
        {
            RaisePropertyChanged(nameof(ShowOfflineBanner));
            RaisePropertyChanged(nameof(LastSyncDateTime));
        });
    }

    public bool ShowOfflineBanner => !_hideOfflineBanner && _lastSyncFailed;

    /// <summary>Local time of the last successful backend sync; null until one succeeded.</summary>
    public DateTime? LastSyncDateTime => _lastSyncDateTime;

    /// <summary>
    /// Called after a backend sync: false when it failed for want of a connection (an
    /// HttpRequestException), true when it succeeded. Every live page model re-reads its banner.
    /// </summary>
    public static void ReportSync(bool succeeded)
    {
        _lastSyncFailed = !succeeded;
        if (succeeded)
            _lastSyncDateTime = DateTime.Now;

        MessagingCenter.Send(SyncState.Instance, SyncReportedMessage);
    }

    protected override void ViewIsAppearing(object sender, EventArgs e)
    {
        base.ViewIsAppearing(sender, e);
        SetGestureEnabled(_drawerGestureEnabled);
    }

    /// <summary>Opens or locks the swipe that shows the main page's drawer menu, if there is one.</summary>
    protected void SetGestureEnabled(bool isGestureEnabled)
    {
        if (Application.Current?.MainPage is MasterDetailPage masterDetailPage)
            masterDetailPage.IsGestureEnabled = isGestureEnabled;
    }
}
