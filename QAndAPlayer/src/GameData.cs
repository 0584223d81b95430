/*
 * Keeps the quiz state in a SQLite file of three tables: rounds, teams and per-team round results.
 * Construction creates the tables and seeds rounds 1 to 20. Every public method opens its own
 * connection through Open and disposes it before returning, so nothing is held between calls but
 * the file path. Saves are upserts keyed on the row ID, and deleting a team or round removes its
 * results in the same transaction. Standings folds the joined team and result rows into a ranked
 * table.
 */
using System.Data;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace TriviaNightPlayer;

public sealed class GameData
{
    readonly string _path;
    public GameData(string path)
    {
        _path = path;
        // Creates the folder for the database file, since opening in ReadWriteCreate mode creates
        // a missing file but not missing folders.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var db = Open();
        // IF NOT EXISTS lets this run against an existing file without touching its rows; Score is
        // a text column, so an unscored result is stored as an empty string rather than NULL.
        foreach (var sql in new[]{"CREATE TABLE IF NOT EXISTS Rounds (RoundID varchar(26) PRIMARY KEY, RoundName varchar(100), RoundNumber integer DEFAULT 0, MaxScore integer DEFAULT 0)","CREATE TABLE IF NOT EXISTS Teams (TeamID varchar(26) PRIMARY KEY, TeamName varchar(100), TeamNumber varchar(50), TeamNumberPlayers varchar(50), TeamHide integer DEFAULT 0)","CREATE TABLE IF NOT EXISTS Results (ResultID varchar(26) PRIMARY KEY, RoundID varchar(26), TeamID varchar(26), Joker integer DEFAULT 0, LastScore integer DEFAULT 0, Score varchar(4))"})
        {
            using var c = db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery();
        }
        EnsureDefaultQuestions(db);
    }

    /// <summary>
    /// Inserts whichever of the round numbers 1 to 20 no stored round uses, so a deleted or
    /// renumbered round comes back on the next construction; if rounds 1 to 18 exist, only 19 and
    /// 20 are added, inside one transaction.
    /// </summary>
    static void EnsureDefaultQuestions(SqliteConnection db)
    {
        using var q = db.CreateCommand();
        q.CommandText = "SELECT RoundNumber FROM Rounds";
        using var rows = q.ExecuteReader();
        var numbers = new HashSet<int>();
        while (rows.Read() && !rows.IsDBNull(0))
            numbers.Add(rows.GetInt32(0));
        rows.Close();

        using var tx = db.BeginTransaction();
        for (var number = 1; number <= 20; number++)
        {
            if (numbers.Contains(number))
                continue;
            using var c = db.CreateCommand();
            c.Transaction = tx;
            c.CommandText = "INSERT INTO Rounds(RoundID,RoundName,RoundNumber,MaxScore) VALUES($id,$name,$number,0)";
            // An "N"-format Guid is 32 hex digits, and its first 26 fit the varchar(26) ID column.
            c.Parameters.AddWithValue("$id", Guid.NewGuid().ToString("N")[..26]);
            c.Parameters.AddWithValue("$name", $"Question {number}");
            c.Parameters.AddWithValue("$number", number);
            c.ExecuteNonQuery();
        }
        tx.Commit();
    }

    /// <summary>
    /// Passing the ID of the round being edited keeps it from matching its own number; with null,
    /// any round with that number counts, because IDs read back are never null.
    /// </summary>
    public bool QuestionNumberExists(int number, string? excludingId = null) =>
        Rounds().Any(x => x.Number == number && x.Id != excludingId);

    SqliteConnection Open()
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Mode = SqliteOpenMode.ReadWriteCreate }.ToString());
        c.Open(); return c;
    }

    public IReadOnlyList<Team> Teams()
    {
        using var db = Open(); using var q = db.CreateCommand();
        // TeamNumber is a text column, so the order is textual and "10" sorts before "2".
        q.CommandText = "SELECT TeamID, TeamName, TeamNumber, TeamNumberPlayers, TeamHide FROM Teams ORDER BY TeamNumber, TeamName";
        using var r = q.ExecuteReader(); var list = new List<Team>();
        while (r.Read()) list.Add(new Team(Read(r, 0), Read(r, 1), Read(r, 2), Read(r, 3), r.GetInt32(4) != 0));
        return list;
    }

    public IReadOnlyList<Round> Rounds()
    {
        using var db = Open(); using var q = db.CreateCommand();
        q.CommandText = "SELECT RoundID, RoundName, RoundNumber, MaxScore FROM Rounds ORDER BY RoundNumber, RoundName";
        using var r = q.ExecuteReader(); var list = new List<Round>();
        while (r.Read()) list.Add(new Round(Read(r, 0), Read(r, 1), r.GetInt32(2), r.GetInt32(3)));
        return list;
    }

    /// <summary>
    /// Maps NULL to an empty string and any other value to its string form, so callers never see
    /// null.
    /// </summary>
    static string Read(SqliteDataReader rows, int index) => rows.IsDBNull(index) ? "" : rows.GetValue(index).ToString() ?? "";

    public void SaveTeam(Team team)
    {
        using var db = Open(); using var c = db.CreateCommand();
        // Inserts a new team or, when the ID already exists, overwrites its other columns;
        // SaveRound has the same shape.
        c.CommandText = "INSERT INTO Teams(TeamID,TeamName,TeamNumber,TeamNumberPlayers,TeamHide) VALUES($id,$name,$number,$players,$hidden) ON CONFLICT(TeamID) DO UPDATE SET TeamName=$name,TeamNumber=$number,TeamNumberPlayers=$players,TeamHide=$hidden";
        c.Parameters.AddWithValue("$id", team.Id); c.Parameters.AddWithValue("$name", team.Name); c.Parameters.AddWithValue("$number", team.Number); c.Parameters.AddWithValue("$players", team.Players); c.Parameters.AddWithValue("$hidden", team.Hidden ? 1 : 0); c.ExecuteNonQuery();
    }

    public void SaveRound(Round round)
    {
        using var db = Open(); using var c = db.CreateCommand();
        c.CommandText = "INSERT INTO Rounds(RoundID,RoundName,RoundNumber,MaxScore) VALUES($id,$name,$number,$max) ON CONFLICT(RoundID) DO UPDATE SET RoundName=$name,RoundNumber=$number,MaxScore=$max";
        c.Parameters.AddWithValue("$id", round.Id); c.Parameters.AddWithValue("$name", round.Name); c.Parameters.AddWithValue("$number", round.Number); c.Parameters.AddWithValue("$max", round.MaxScore); c.ExecuteNonQuery();
    }

    public void DeleteTeam(string id)
    {
        using var db = Open();
        // The team's results are deleted before the team, in one transaction, so a failure leaves
        // both tables unchanged; DeleteRound follows the same order.
        using var tx = db.BeginTransaction();
        foreach (var sql in new[] { "DELETE FROM Results WHERE TeamID=$id", "DELETE FROM Teams WHERE TeamID=$id" })
        {
            using var c = db.CreateCommand();
            c.Transaction = tx;
            c.CommandText = sql;
            c.Parameters.AddWithValue("$id", id);
            c.ExecuteNonQuery();
        }
        tx.Commit();
    }

    public int ResultCount()
    {
        using var db = Open(); using var c = db.CreateCommand();
        c.CommandText = "SELECT COUNT(*) FROM Results";
        return Convert.ToInt32(c.ExecuteScalar());
    }

    public int ClearScores()
    {
        using var db = Open(); using var c = db.CreateCommand();
        c.CommandText = "DELETE FROM Results";
        return c.ExecuteNonQuery();
    }

    public (int Teams, int Results) ClearTeamsAndScores()
    {
        using var db = Open(); using var tx = db.BeginTransaction();
        using var result = db.CreateCommand(); result.Transaction = tx; result.CommandText = "DELETE FROM Results"; var removedResults = result.ExecuteNonQuery();
        using var team = db.CreateCommand(); team.Transaction = tx; team.CommandText = "DELETE FROM Teams"; var removedTeams = team.ExecuteNonQuery();
        tx.Commit();
        // Counts are the affected rows; the tuple puts teams first, the reverse of the order the
        // deletes ran.
        return (removedTeams, removedResults);
    }

    public void DeleteRound(string id)
    {
        using var db = Open();
        using var tx = db.BeginTransaction();
        foreach (var sql in new[] { "DELETE FROM Results WHERE RoundID=$id", "DELETE FROM Rounds WHERE RoundID=$id" })
        {
            using var c = db.CreateCommand();
            c.Transaction = tx;
            c.CommandText = sql;
            c.Parameters.AddWithValue("$id", id);
            c.ExecuteNonQuery();
        }
        tx.Commit();
    }

    /// <summary>
    /// Results has no unique key on team and round, so an existing row's ID is looked up and
    /// reused, making the ON CONFLICT clause update that row instead of adding a second. A new row
    /// gets LastScore 0, which updates never change; a null score is stored as an empty string.
    /// </summary>
    public void SaveScore(string teamId, string roundId, int? score, bool joker)
    {
        using var db = Open();
        using var existing = db.CreateCommand();
        existing.CommandText = "SELECT ResultID FROM Results WHERE TeamID=$team AND RoundID=$round LIMIT 1";
        existing.Parameters.AddWithValue("$team", teamId);
        existing.Parameters.AddWithValue("$round", roundId);
        var id = existing.ExecuteScalar()?.ToString();
        using var c = db.CreateCommand();
        c.CommandText = "INSERT INTO Results(ResultID,RoundID,TeamID,Joker,LastScore,Score) VALUES($id,$round,$team,$joker,0,$score) ON CONFLICT(ResultID) DO UPDATE SET Joker=$joker,Score=$score";
        c.Parameters.AddWithValue("$id", id ?? Guid.NewGuid().ToString("N")[..26]); c.Parameters.AddWithValue("$round", roundId); c.Parameters.AddWithValue("$team", teamId); c.Parameters.AddWithValue("$joker", joker ? 1 : 0); c.Parameters.AddWithValue("$score", score?.ToString(CultureInfo.InvariantCulture) ?? ""); c.ExecuteNonQuery();
    }

    public (int? Score, bool Joker) Score(string teamId, string roundId)
    {
        using var db = Open(); using var c = db.CreateCommand();
        c.CommandText = "SELECT Score,Joker FROM Results WHERE TeamID=$team AND RoundID=$round LIMIT 1";
        c.Parameters.AddWithValue("$team", teamId); c.Parameters.AddWithValue("$round", roundId);
        using var r = c.ExecuteReader(); if (!r.Read()) return (null, false);
        // Blank or non-numeric Score text gives a null score; no row gives (null, false).
        return (int.TryParse(Read(r, 0), out var score) ? score : null, r.GetInt32(1) != 0);
    }

    public IReadOnlyList<Standing> Standings(string? roundId = null, bool includeUnscored = false)
    {
        using var db = Open(); using var c = db.CreateCommand();
        // The LEFT JOIN gives a team without results one row of NULL result columns, read as empty
        // strings, so it still appears with total 0 and no score; hidden teams are left out.
        c.CommandText = "SELECT t.TeamID,t.TeamName,t.TeamNumber,r.RoundID,r.Score,r.Joker FROM Teams t LEFT JOIN Results r ON r.TeamID=t.TeamID WHERE t.TeamHide=0 ORDER BY t.TeamName";
        using var rows = c.ExecuteReader();
        // name, number, total, round score, joker, has any score
        var map = new Dictionary<string,(string Name,string Num,int Total,string RoundScore,bool Joker,bool Any)>();
        while (rows.Read())
        {
            var id=Read(rows,0); map.TryGetValue(id,out var prev);
            var rid=Read(rows,3); var scoreText=Read(rows,4); var isJoker=!rows.IsDBNull(5) && rows.GetInt32(5)!=0;
            var points = int.TryParse(scoreText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var score)?score:0;
            // Points are doubled when the joker is set, so scores 5 and 7 with a joker on the 7
            // total 19. Round score and joker come only from the row matching roundId; with
            // roundId null no row matches, leaving RoundScore null. Any becomes true once a
            // non-blank score appears.
            map[id] = (Read(rows,1), Read(rows,2), prev.Total + points * (isJoker ? 2 : 1), rid == roundId ? scoreText : prev.RoundScore,
                rid == roundId ? isJoker : prev.Joker, prev.Any || !string.IsNullOrWhiteSpace(scoreText));
        }
        // Unless includeUnscored is set, teams without a score drop out; the rest sort by total
        // descending, then by name ignoring case.
        var visible = map.Select(x=>new{ TeamId=x.Key,x.Value}).Where(x=>includeUnscored || x.Value.Any)
            .OrderByDescending(x=>x.Value.Total).ThenBy(x=>x.Value.Name,StringComparer.CurrentCultureIgnoreCase).ToList();
        var output = new List<Standing>(); int position=0; int previous=int.MinValue;
        foreach (var item in visible)
        {
            // Tied totals share a position and the next lower total takes the next number, so
            // totals 30, 30, 25 get positions 1, 1, 2.
            if(item.Value.Total!=previous) position++;
            previous=item.Value.Total;
            output.Add(new Standing(position,item.TeamId,item.Value.Name,item.Value.Num,item.Value.Total,item.Value.RoundScore,item.Value.Joker));
        }
        return output;
    }
}
