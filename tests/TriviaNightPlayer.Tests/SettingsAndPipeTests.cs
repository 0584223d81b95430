extern alias display;
using System.Text.Json;
using TriviaNightPlayer;
using Xunit;
using DisplayMessage = display::TriviaNightPlayer.AudienceMessage;
using ScorePaging = display::TriviaNightPlayer.ScorePaging;

namespace TriviaNightPlayer.Tests;

public sealed class SettingsAndPipeTests
{
    [Fact]
    public void SettingsSavedAreLoadedBackAndAMalformedFileGivesDefaults()
    {
        var path = Path.Combine(Path.GetTempPath(), $"QAndAPlayerSettings-{Guid.NewGuid():N}.json");
        try
        {
            var settings = new PlayerSettings { MusicFolder = "music", Volume = 80, FadeIn = false, TimerSeconds = 90, Playlist = { "b.mp3", "a.mp3" }, RemoveShownSlides = true };
            settings.Save(path);
            settings.Save(path);
            var loaded = PlayerSettings.Load(path);
            Assert.Equal(("music", 80.0, false, 90, true), (loaded.MusicFolder, loaded.Volume, loaded.FadeIn, loaded.TimerSeconds, loaded.RemoveShownSlides));
            Assert.Equal(new[] { "b.mp3", "a.mp3" }, loaded.Playlist);

            File.WriteAllText(path, "{ not json");
            var defaults = PlayerSettings.Load(path);
            Assert.Equal((50.0, 60, 7), (defaults.Volume, defaults.TimerSeconds, defaults.ScoreboardTeamsPerPage));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ScorePagesAreCountedAndOutOfRangePagesAndSizesClamp()
    {
        var teams = Enumerable.Range(1, 15).ToList();
        Assert.Equal(3, ScorePaging.PageCount(15, 7));
        Assert.Equal(1, ScorePaging.PageCount(0, 7));
        Assert.Equal(new[] { 15 }, ScorePaging.Page(teams, 7, 5));
        Assert.Equal(Enumerable.Range(1, 7), ScorePaging.Page(teams, 7, -1));
        Assert.Equal(Enumerable.Range(1, 10), ScorePaging.Page(teams, 10, 0));
        // Sizes outside 6 to 10 fall back to 7.
        Assert.Equal(Enumerable.Range(8, 7), ScorePaging.Page(teams, 11, 1));
        Assert.Equal(3, ScorePaging.PageCount(15, 0));
    }

    [Fact]
    public void HostMessageReadsBackIntoTheDisplaysMessage()
    {
        var sent = new AudienceMessage("scores", @"C:\slides\12a.png", new() { new(1, "Owls", 30), new(2, "Bats", 25) }, 9, 42, true);
        // AudienceClient writes each message as one line of JSON.
        var line = JsonSerializer.Serialize(sent);
        Assert.DoesNotContain('\n', line);

        var read = JsonSerializer.Deserialize<DisplayMessage>(line)!;
        Assert.Equal((sent.Command, sent.ImagePath, sent.ScoreboardTeamsPerPage, sent.TimerSeconds, sent.TimerVisible), (read.Command, read.ImagePath, read.ScoreboardTeamsPerPage, read.TimerSeconds, read.TimerVisible));
        Assert.Equal(sent.Standings!.Select(x => (x.Rank, x.Name, x.Total)), read.Standings!.Select(x => (x.Rank, x.Name, x.Total)));
    }
}
