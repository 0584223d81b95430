/*
 * Provides scoreboard paging helpers and a pausable countdown clock. Page sizes outside 6–10 fall
 * back to 7, and page indexes are clamped, so every request returns a valid page. CountdownClock
 * stores remaining seconds while paused and an end time while running. Callers pass the current
 * time to each method.
 */
namespace TriviaNightPlayer;

public static class ScorePaging
{
    public static int NormalizePageSize(int value) =>
        value is >= 6 and <= 10 ? value : 7;

    /// <summary>
    /// This is ceiling division with a floor of one: 15 items at size 7 gives (15+6)/7 = 3 pages,
    /// and 0 items still gives 1.
    /// </summary>
    public static int PageCount(int itemCount, int pageSize) =>
        Math.Max(1, (itemCount + NormalizePageSize(pageSize) - 1) / NormalizePageSize(pageSize));

    public static IReadOnlyList<T> Page<T>(IReadOnlyList<T> items, int pageSize, int page)
    {
        pageSize = NormalizePageSize(pageSize);
        // Page 5 of 3 pages clamps to page 2, so it starts at item 14.
        var start = Math.Clamp(page, 0, PageCount(items.Count, pageSize) - 1) * pageSize;
        return items.Skip(start).Take(pageSize).ToList();
    }
}

public sealed class CountdownClock
{
    private double _remainingSeconds;
    private DateTimeOffset? _endsAt;

    public CountdownClock(int durationSeconds) => Reset(durationSeconds);

    public int DurationSeconds { get; private set; }
    public bool IsRunning => _endsAt is not null;

    public int RemainingSeconds(DateTimeOffset now)
    {
        var value = _endsAt is { } endsAt ? (endsAt - now).TotalSeconds : _remainingSeconds;
        // Rounding up shows 1 while 0.2 s remain, and negative values show 0.
        return (int)Math.Ceiling(Math.Max(0, value));
    }

    public void Start(DateTimeOffset now)
    {
        if (IsRunning)
        {
            return;
        }
        // Starting after the clock reached zero restarts the full duration.
        if (_remainingSeconds <= 0)
        {
            _remainingSeconds = DurationSeconds;
        }
        _endsAt = now.AddSeconds(_remainingSeconds);
    }

    public void Pause(DateTimeOffset now)
    {
        if (_endsAt is not { } endsAt)
        {
            return;
        }
        _remainingSeconds = Math.Max(0, (endsAt - now).TotalSeconds);
        _endsAt = null;
    }

    public void Tick(DateTimeOffset now)
    {
        // Expiry is recorded only when Tick is called. Until then IsRunning stays true even though
        // RemainingSeconds reads 0.
        if (_endsAt is { } endsAt && now >= endsAt)
        {
            _remainingSeconds = 0;
            _endsAt = null;
        }
    }

    public void Reset(int durationSeconds)
    {
        // The constructor also goes through this check, so out-of-range durations throw there too.
        if (durationSeconds is < 10 or > 3600)
        {
            throw new ArgumentOutOfRangeException(nameof(durationSeconds));
        }
        DurationSeconds = durationSeconds;
        _remainingSeconds = durationSeconds;
        _endsAt = null;
    }

    /// <summary>
    /// 125 formats as "02:05" and 3600 as "60:00".
    /// </summary>
    public static string Format(int seconds) => $"{seconds / 60:00}:{seconds % 60:00}";
}
