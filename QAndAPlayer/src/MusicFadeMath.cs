namespace TriviaNightPlayer;

/// <summary>
/// Pure volume ramp calculations over TimeSpan values.
/// </summary>
internal static class MusicFadeMath
{
    /// <summary>
    /// Linear volume between two absolute volumes. A zero or negative duration
    /// returns the end volume. Elapsed values before/after the fade are clamped.
    /// </summary>
    public static double Linear(double from, double to, TimeSpan elapsed, TimeSpan duration)
    {
        // Checked before the division so a zero duration never divides by zero; fading to the
        // target at once matches an instant fade.
        if (duration <= TimeSpan.Zero)
            return to;
        // Clamped so a tick that arrives late past the end of the fade cannot overshoot the
        // target, e.g. 2500 ms of a 2000 ms fade gives 1.
        var fraction = Math.Clamp(elapsed.TotalMilliseconds / duration.TotalMilliseconds, 0, 1);
        return from + (to - from) * fraction;
    }

    /// <summary>
    /// End-fade is an inclusive window: a track enters it exactly when
    /// <paramref name="position"/> reaches <paramref name="trackDuration"/> minus
    /// <paramref name="fadeDuration"/>. Unknown or zero-length tracks never fade.
    /// </summary>
    public static bool IsInEndFade(TimeSpan position, TimeSpan trackDuration, TimeSpan fadeDuration) =>
        trackDuration > TimeSpan.Zero && trackDuration - position <= fadeDuration;
}
