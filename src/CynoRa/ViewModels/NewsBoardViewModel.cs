/*
 * Drives the launcher home's news, events and update-notes panel. LoadAsync first paints any
 * cached feed, then applies the network feed, and finally adds a background image once its bytes
 * arrive. Logout goes through Reset, which bumps a generation counter so that any load still in
 * flight throws its result away. ApplyFeed is the single place a feed becomes visible. Refresh
 * picks the tab and copies that tab's entries into Items, and it runs on every feed, tab or
 * release-notes change. Link clicks pass through Open, which filters the URL before handing it to
 * the injected opener.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using CynoRa.Core;
using CynoRa.ViewModels.Common;

namespace CynoRa.ViewModels;

/// <summary>
/// The news/event panel at the top of the launcher home.
///
/// Content arrives from the launcher feed; this type only renders it and never shows anything it did
/// not receive. Release notes ride the same panel via <see cref="SetReleaseNotes"/> and take the panel
/// while the launcher is out of date and the player has not picked a tab.
///
/// The viewmodel keeps the last known feed in memory so switching back to News/Events is instant and
/// never re-downloads. A refresh failure simply leaves the panel showing what it already has rather
/// than erasing it.
/// </summary>
public sealed class NewsBoardViewModel : ViewModelBase
{
    /// <summary>
    /// Tab identifiers, which are also the parameter values SelectTabCommand accepts; any other
    /// string is ignored by SelectTab.
    /// </summary>
    public const string NewsTab = "news";
    public const string EventsTab = "events";
    public const string UpdatesTab = "updates";

    /// <summary>
    /// Called anew on every LoadAsync, so a null result just skips that load and leaves the panel
    /// as it is.
    /// </summary>
    private readonly Func<INewsSource?> _source;
    private readonly Action<Uri> _openLink;
    private readonly ObservableCollection<NewsEntry> _items = new();
    // The panel may be disabled (empty source); commands are built once in the constructor regardless,
    // so the launcher can already expose this viewmodel while its source is unusable.
    private NewsFeed _feed = NewsFeed.Empty;
    private IReadOnlyList<NewsEntry> _releaseNotes = Array.Empty<NewsEntry>();
    /// <summary>
    /// Overwritten by Refresh on every change until the player picks a tab.
    /// </summary>
    private string _selectedTab = NewsTab;

    // Sticky tab choice: once the player taps News/Events the update notes never re-take the panel, even
    // when a refresh lands. Before any interaction the launcher is in "show what needs attention" mode.
    private bool _tabChosenByPlayer;
    private bool _fetchedOnce;
    /// <summary>
    /// Incremented only by Reset. LoadAsync captures it before its first await and drops any result
    /// that arrives after it has changed.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Commands and Home are built here, so bindings work before Initialize or LoadAsync have run.
    /// </summary>
    public NewsBoardViewModel(
        Func<INewsSource?> source,
        Action<Uri>? openLink = null,
        // The home screen's play row; the same indirection as every other home surface.
        Func<string, ICommand?>? actions = null)
    {
        _source = source;
        _openLink = openLink ?? OpenInBrowser;

        // Without actions, every key resolves to no command. Home's own links go through the same
        // filtered Open as news entries.
        Home = new HomeUiViewModel(actions ?? (static _ => null), Open);

        SelectTabCommand = new RelayCommand(tab =>
        {
            // A non-string parameter falls back to the News tab, and it still counts as a player
            // choice.
            SelectTab(tab as string ?? NewsTab, byPlayer: true);
        });

        // The enable test only checks that a URL exists. Open still rejects URLs that SafeUrl
        // refuses.
        OpenEntryCommand = new RelayCommand(
            entry => Open((entry as NewsEntry)?.Url),
            entry => (entry as NewsEntry)?.Url is not null);
    }

    /// <summary>
    /// The play surface that fills the launcher's empty middle: characters and the play button.
    /// </summary>
    public HomeUiViewModel Home { get; }

    /// <summary>Raised when the resolved composition or assets change. The view applies them; nothing here touches the backend.</summary>
    public event EventHandler? UiChanged;

    public ObservableCollection<NewsEntry> Items => _items;

    /// <summary>Applies the empty feed so the panel starts in a consistent state; the real feed replaces it.</summary>
    public void Initialize() => ApplyFeed(NewsFeed.Empty);

    public RelayCommand SelectTabCommand { get; }
    public RelayCommand OpenEntryCommand { get; }

    public string SelectedTab => _selectedTab;
    /// <summary>
    /// These return "active" or an empty string, and exactly one of the three is "active" at a
    /// time.
    /// </summary>
    public string NewsTabState => _selectedTab == NewsTab ? "active" : "";
    public string EventsTabState => _selectedTab == EventsTab ? "active" : "";
    public string UpdatesTabState => _selectedTab == UpdatesTab ? "active" : "";

    public bool HasItems => _items.Count > 0;

    /// <summary>
    /// The default branch covers the News tab.
    /// </summary>
    public string EmptyText => _selectedTab switch
    {
        EventsTab => "Hiện chưa có sự kiện nào.",
        UpdatesTab => "Chưa có ghi chú cho bản cập nhật này.",
        _ => "Hiện chưa có tin mới.",
    };

    /// <summary>
    /// Release notes for the launcher update that is available. They describe a build the player does
    /// not have yet, which is exactly the situation the Updates tab exists for.
    /// <para>
    /// Each line becomes one entry; lines that yield an empty title are dropped.
    /// </para>
    /// </summary>
    public void SetReleaseNotes(IEnumerable<string> lines)
    {
        // Refresh runs right away, so new notes can switch an untouched panel to Updates if the
        // feed has no news.
        _releaseNotes = lines.Select(NewsEntry.FromChangelogLine).Where(entry => entry.Title.Length > 0).ToList();
        Refresh();
    }

    /// <summary>
    /// Forget everything remote (logout). The feed is the server's and its media links are the
    /// server's: keeping them would let the next action fetch from a server the session no longer
    /// points at. The release notes and the player's tab choice are cleared as well.
    /// </summary>
    public void Reset()
    {
        _releaseNotes = Array.Empty<NewsEntry>();
        _tabChosenByPlayer = false;
        // Clearing this lets the next LoadAsync paint from the cache again, as it does on first
        // start.
        _fetchedOnce = false;
        // A load in flight for the old server must not fetch its background when it lands.
        _generation++;
        // The feed is applied last, so Refresh sees the cleared notes and the cleared tab choice
        // and falls back to the News tab.
        ApplyFeed(NewsFeed.Empty);
    }

    /// <summary>Shows a feed at once. One place, so the backdrop is applied no matter which path loaded it.</summary>
    private void ApplyFeed(NewsFeed feed)
    {
        // Order matters. Items are rebuilt first, then Home gets the feed, then the commands are
        // requeried so OpenEntryCommand re-evaluates, and then listeners are told the UI changed.
        _feed = feed;
        Refresh();
        Home.Apply(feed);
        CommandManager.InvalidateRequerySuggested();
        UiChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Populate the board: cached content first (so the panel has something on the very first frame if
    /// cached content exists), then the network result, which wins.
    /// </summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        // Captured before any await, so it marks which session this load belongs to.
        int generation = _generation;
        try
        {
            var source = _source();
            if (source is null)
            {
                return;
            }

            // Paint from the cache before any network request.
            if (!_fetchedOnce && _feed == NewsFeed.Empty)
            {
                var cached = source.ReadCached();
                if (cached is not null)
                {
                    ApplyFeed(cached);

                    // Same rule as the network path below: the backdrop waits for its own bytes, the text shows now.
                    if (Home.NeedsBackground && cached.Ui?.Background is { } bg && source.ReadCachedImage(bg) is { } art)
                    {
                        Home.SetBackground(art, bg.Sha256);
                    }
                }
            }

            // If this throws, control jumps to the catch below, so _feed and _fetchedOnce stay as
            // they were.
            var feed = await source.GetAsync(ct);

            // Logout (Reset) while we were waiting: this result is another server's feed and must not
            // resurrect the panel.
            if (generation != _generation)
            {
                return;
            }

            // Set only after a fetch that belongs to the current generation has succeeded.
            _fetchedOnce = true;
            ApplyFeed(feed);

            // The panel is already showing the text; a backdrop is stacked on when its bytes arrive.
            if (
                Home.NeedsBackground
                && feed.Ui?.Background is { } wanted
                && await source.GetImageAsync(wanted, ct) is { } bytes
                && generation == _generation
                // The backdrop rides the feed it came from: applying an older download over a newer
                // feed would stack the previous event's artwork under the new text.
                && Home.WantedBackgroundHash == wanted.Sha256)
            {
                // Reached only when four things hold: a background is needed, its bytes were
                // downloaded, no Reset has happened since the load began, and Home still wants
                // this exact hash.
                Home.SetBackground(bytes, wanted.Sha256);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            // A news/feed failure must not be silent: it leaves a trail in the startup diagnostics.
            StartupDiagnostics.Current.Failure("news-load-failed", ex);
        }
    }

    private void SelectTab(string tab, bool byPlayer)
    {
        // The check happens before the sticky flag is set, so an unknown tab neither changes the
        // view nor locks the player's choice.
        if (tab is not (NewsTab or EventsTab or UpdatesTab))
        {
            return;
        }

        if (byPlayer)
        {
            _tabChosenByPlayer = true;
        }

        _selectedTab = tab;
        Refresh();
    }

    private void Refresh()
    {
        // Until the player has chosen a tab, an out-of-date launcher surfaces its own release notes when
        // there is no news: that is the information the update decision is waiting on. This is
        // per-display and never persisted.
        if (!_tabChosenByPlayer)
        {
            // Example: a feed with 0 news and 3 release notes selects Updates. Once the feed has 1
            // news item, or no notes remain, it selects News.
            _selectedTab = _feed.News.Count == 0 && _releaseNotes.Count > 0 ? UpdatesTab : NewsTab;
        }

        IReadOnlyList<NewsEntry> source = _selectedTab switch
        {
            EventsTab => _feed.Events,
            UpdatesTab => _releaseNotes,
            _ => _feed.News,
        };

        // Items is rebuilt in place rather than replaced, so the bound collection instance never
        // changes.
        _items.Clear();
        foreach (var entry in source)
        {
            _items.Add(entry);
        }

        // Every derived property is raised because any of them may depend on the new tab or the
        // new item count.
        OnPropertyChanged(nameof(SelectedTab));
        OnPropertyChanged(nameof(NewsTabState));
        OnPropertyChanged(nameof(EventsTabState));
        OnPropertyChanged(nameof(UpdatesTabState));
        OnPropertyChanged(nameof(HasItems));
        OnPropertyChanged(nameof(EmptyText));
    }

    private void Open(string? url)
    {
        // Every link, from Home or from an entry, is filtered here, and a rejected URL is silently
        // ignored.
        var safe = NewsFeedParser.SafeUrl(url);
        if (safe is null)
        {
            return; // defence in depth: nothing reaches the shell without passing here
        }

        try
        {
            // Only the two shell-launch exception types are caught and logged. Any other exception
            // propagates to the caller.
            _openLink(new Uri(safe));
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            // No browser registered / shell refused. Losing the click target is acceptable; crashing the
            // launcher over it is not — but a dead link button should not be invisible either.
            StartupDiagnostics.Current.Failure("news-link-open-failed", ex);
        }
    }

    /// <summary>
    /// This is the default opener when the constructor gets none.
    /// </summary>
    private static void OpenInBrowser(Uri uri) =>
        // UseShellExecute lets Windows route the URL to the player's default browser.
        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
}
