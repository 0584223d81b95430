using TriviaNightPlayer;
using Xunit;

namespace TriviaNightPlayer.Tests;

public sealed class SlideAndClockTests
{
    private static readonly DateTimeOffset Start = new(2026, 12, 13, 20, 0, 0, TimeSpan.Zero);

    [Theory]
    [InlineData("12a.png", GameSlideKind.Question, 12)]
    [InlineData("12B.jpg", GameSlideKind.Answer, 12)]
    [InlineData("extra.png", GameSlideKind.Other, null)]
    [InlineData("12.png", GameSlideKind.Other, null)]
    [InlineData("0a.png", GameSlideKind.Other, null)]
    [InlineData("a.png", GameSlideKind.Other, null)]
    public void GameSlideNamesGiveTheirQuestion(string fileName, GameSlideKind kind, int? number) =>
        Assert.Equal(new GameSlideCue(kind, number), GameSlideCue.FromFileName(fileName));

    [Fact]
    public void PausedClockKeepsItsTimeAndAFinishedOneStartsAgainInFull()
    {
        var clock = new CountdownClock(60);
        clock.Start(Start);
        clock.Pause(Start.AddSeconds(20.5));
        Assert.Equal(40, clock.RemainingSeconds(Start.AddSeconds(90)));
        clock.Start(Start.AddSeconds(100));
        Assert.Equal(30, clock.RemainingSeconds(Start.AddSeconds(110)));

        clock.Tick(Start.AddSeconds(200));
        Assert.False(clock.IsRunning);
        Assert.Equal(0, clock.RemainingSeconds(Start.AddSeconds(200)));
        clock.Start(Start.AddSeconds(300));
        Assert.Equal(60, clock.RemainingSeconds(Start.AddSeconds(300)));
    }

    [Fact]
    public void ResetOutsideTenToAnHourThrowsAndKeepsTheClock()
    {
        var clock = new CountdownClock(60);
        Assert.Throws<ArgumentOutOfRangeException>(() => clock.Reset(9));
        Assert.Throws<ArgumentOutOfRangeException>(() => clock.Reset(3601));
        Assert.Equal((60, 60), (clock.DurationSeconds, clock.RemainingSeconds(Start)));
        clock.Reset(3600);
        Assert.Equal(3600, clock.RemainingSeconds(Start));
    }

    [Fact]
    public void FormatShowsMinutesAndSeconds()
    {
        Assert.Equal("02:05", CountdownClock.Format(125));
        Assert.Equal("60:00", CountdownClock.Format(3600));
    }
}
