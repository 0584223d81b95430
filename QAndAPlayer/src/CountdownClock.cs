/*
 * Counts down against timestamps passed in by the caller instead of running its own timer. While
 * running, only the end time is stored; while paused, only the seconds left. Callers must call
 * Tick to turn a passed end time into a stopped clock at zero.
 */
namespace TriviaNightPlayer;

public sealed class CountdownClock
{
    private double _remainingSeconds;
    private DateTimeOffset? _endsAt;

    public CountdownClock(int durationSeconds)
    {
        Reset(durationSeconds);
    }

    public int DurationSeconds { get; private set; }
    public bool IsRunning => _endsAt.HasValue;

    public int RemainingSeconds(DateTimeOffset now)
    {
        var remaining = _endsAt is { } ending ? (ending - now).TotalSeconds : _remainingSeconds;
        // Rounds up, so 4.2 seconds left reads as 5 and the display shows 0 only once time is up.
        return (int)Math.Ceiling(Math.Max(0, remaining));
    }

    public void Start(DateTimeOffset now)
    {
        if (IsRunning) return;
        // A clock that has run out restarts from the full duration.
        if (_remainingSeconds <= 0)
            _remainingSeconds = DurationSeconds;
        _endsAt = now.AddSeconds(_remainingSeconds);
    }

    public void Pause(DateTimeOffset now)
    {
        if (_endsAt is not { } ending) return;
        _remainingSeconds = Math.Max(0, (ending - now).TotalSeconds);
        _endsAt = null;
    }

    public void Tick(DateTimeOffset now)
    {
        if (_endsAt.HasValue && now >= _endsAt.Value)
        {
            _remainingSeconds = 0;
            _endsAt = null;
        }
    }

    public void Reset(int durationSeconds)
    {
        if (durationSeconds is < 10 or > 3600) throw new ArgumentOutOfRangeException(nameof(durationSeconds));
        DurationSeconds = durationSeconds;
        _remainingSeconds = durationSeconds;
        _endsAt = null;
    }

    /// <summary>
    /// Formats as zero-padded minutes and seconds: 125 gives "02:05".
    /// </summary>
    public static string Format(int seconds) => $"{seconds / 60:00}:{seconds % 60:00}";
}
