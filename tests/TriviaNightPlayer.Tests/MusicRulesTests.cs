using TriviaNightPlayer;
using Xunit;

namespace TriviaNightPlayer.Tests;

public sealed class MusicRulesTests
{
    [Fact]
    public void NextAdvancesWrapsAndStartsAtTheFirst()
    {
        var tracks = new List<string> { "a", "b", "c" };
        Assert.Equal("b", MusicPlaylistAdvance.Next(tracks, "a", 0, false));
        Assert.Equal("a", MusicPlaylistAdvance.Next(tracks, "c", 0, false));
        Assert.Equal("a", MusicPlaylistAdvance.Next(tracks, null, -1, false));
        Assert.Null(MusicPlaylistAdvance.Next(new List<string>(), null, -1, false));
        Assert.Equal(3, tracks.Count);
    }

    [Fact]
    public void NextWithRemovalGivesTheTrackInTheRemovedOnesPlace()
    {
        var tracks = new List<string> { "a", "b", "c" };
        Assert.Equal("c", MusicPlaylistAdvance.Next(tracks, "b", 1, true));
        Assert.Equal("a", MusicPlaylistAdvance.Next(tracks, "c", 1, true));
        Assert.Equal(new[] { "a" }, tracks);
        Assert.Null(MusicPlaylistAdvance.Next(tracks, "a", 0, true));

        var stopped = new List<string> { "a" };
        Assert.False(MusicPlaylistAdvance.RemovePlayed(stopped, "a", false));
        Assert.False(MusicPlaylistAdvance.RemovePlayed(stopped, null, true));
        Assert.True(MusicPlaylistAdvance.RemovePlayed(stopped, "a", true));
        Assert.Empty(stopped);
    }

    [Fact]
    public void LinearFadeClampsAndAZeroDurationGivesTheEndVolume()
    {
        var fade = TimeSpan.FromSeconds(2);
        Assert.Equal(0.25, MusicFadeMath.Linear(0, 0.5, TimeSpan.FromSeconds(1), fade), 6);
        Assert.Equal(0.5, MusicFadeMath.Linear(0, 0.5, TimeSpan.FromSeconds(2.5), fade));
        Assert.Equal(0.0, MusicFadeMath.Linear(0.8, 0, TimeSpan.Zero, TimeSpan.Zero));
    }

    [Fact]
    public void EndFadeStartsAtDurationLessFadeAndNeedsAKnownDuration()
    {
        var (fade, length) = (TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(180));
        Assert.False(MusicFadeMath.IsInEndFade(TimeSpan.FromSeconds(177.9), length, fade));
        Assert.True(MusicFadeMath.IsInEndFade(TimeSpan.FromSeconds(178), length, fade));
        Assert.False(MusicFadeMath.IsInEndFade(TimeSpan.FromSeconds(1), TimeSpan.Zero, fade));
    }
}
