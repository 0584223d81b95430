using Microsoft.Data.Sqlite;
using TriviaNightPlayer;
using Xunit;

namespace TriviaNightPlayer.Tests;

public sealed class GameDataTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "QAndAPlayerTests-" + Guid.NewGuid().ToString("N"));
    private readonly GameData _data;

    public GameDataTests() => _data = new GameData(Path.Combine(_folder, "game.db"));

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private Team AddTeam(string name, bool hidden = false)
    {
        var team = new Team(Guid.NewGuid().ToString("N")[..26], name, "", "", hidden);
        _data.SaveTeam(team);
        return team;
    }

    private Round Question(int number) => _data.Rounds().Single(x => x.Number == number);

    [Fact]
    public void TwentyDefaultQuestionsAreNotAddedAgainOnReopen()
    {
        Assert.Equal(Enumerable.Range(1, 20), _data.Rounds().Select(x => x.Number));
        var reopened = new GameData(Path.Combine(_folder, "game.db"));
        Assert.Equal(20, reopened.Rounds().Count);
    }

    [Fact]
    public void TeamIsRenamedHiddenAndDeletedWithItsResults()
    {
        var team = AddTeam("Owls");
        _data.SaveTeam(team with { Name = "Night Owls" });
        _data.SaveScore(team.Id, Question(1).Id, 5, false);
        Assert.Equal("Night Owls", Assert.Single(_data.Teams()).Name);
        Assert.Single(_data.Standings());

        _data.SaveTeam(team with { Hidden = true });
        Assert.True(Assert.Single(_data.Teams()).Hidden);
        Assert.Empty(_data.Standings());

        _data.DeleteTeam(team.Id);
        Assert.Empty(_data.Teams());
        Assert.Equal(0, _data.ResultCount());
    }

    [Fact]
    public void QuestionNumberClashesExceptWithItself()
    {
        var five = Question(5);
        Assert.True(_data.QuestionNumberExists(5));
        Assert.False(_data.QuestionNumberExists(5, five.Id));
        Assert.False(_data.QuestionNumberExists(21));

        _data.SaveRound(five with { Number = 21, MaxScore = 10 });
        Assert.False(_data.QuestionNumberExists(5));
        _data.DeleteRound(five.Id);
        Assert.Equal(19, _data.Rounds().Count);
    }

    [Fact]
    public void SecondSaveUpdatesTheOneResultAndBlankReadsAsNull()
    {
        var team = AddTeam("Owls");
        var round = Question(1).Id;
        _data.SaveScore(team.Id, round, 4, false);
        _data.SaveScore(team.Id, round, 9, true);
        Assert.Equal(1, _data.ResultCount());
        Assert.Equal((9, true), _data.Score(team.Id, round));

        _data.SaveScore(team.Id, round, null, true);
        Assert.Equal((null, true), _data.Score(team.Id, round));
        Assert.Equal((null, false), _data.Score(team.Id, Question(2).Id));
    }

    [Fact]
    public void StandingsDoubleJokersRankTiesTogetherAndLeaveOutUnscoredTeams()
    {
        var (one, two) = (Question(1).Id, Question(2).Id);
        var ants = AddTeam("Ants");
        var bees = AddTeam("Bees");
        var cats = AddTeam("Cats");
        AddTeam("Dogs");
        _data.SaveScore(ants.Id, one, 20, false);
        _data.SaveScore(ants.Id, two, 10, false);
        _data.SaveScore(bees.Id, one, 15, true);
        _data.SaveScore(cats.Id, two, 25, false);

        Assert.Equal(new[] { (1, "Ants", 30), (1, "Bees", 30), (2, "Cats", 25) }, _data.Standings().Select(x => (x.Rank, x.Name, x.Total)));
        var all = _data.Standings(one, includeUnscored: true);
        Assert.Equal((3, 0), all.Where(x => x.Name == "Dogs").Select(x => (x.Rank, x.Total)).Single());
        Assert.Equal(new[] { ("20", false), ("15", true), ("", false) }, all.Take(3).Select(x => (x.RoundScore ?? "", x.Joker)));
    }

    [Fact]
    public void ClearsReturnWhatTheyRemoved()
    {
        var team = AddTeam("Owls");
        AddTeam("Bats");
        _data.SaveScore(team.Id, Question(1).Id, 5, false);
        _data.SaveScore(team.Id, Question(2).Id, 6, false);
        Assert.Equal(2, _data.ClearScores());
        Assert.Equal(2, _data.Teams().Count);

        _data.SaveScore(team.Id, Question(3).Id, 7, false);
        Assert.Equal((2, 1), _data.ClearTeamsAndScores());
        Assert.Empty(_data.Teams());
    }
}
