/*
 * Immutable records for teams, rounds and scoreboard standings.
 */
namespace TriviaNightPlayer;

public sealed record Team(string Id, string Name, string Number, string Players, bool Hidden);
public sealed record Round(string Id, string Name, int Number, int MaxScore)
{
    /// <summary>
    /// Number 3 gives "Question 3"; the label ignores Name.
    /// </summary>
    public string Label => $"Question {Number}";
}
public sealed record Standing(int Rank, string TeamId, string Name, string Number, int Total, string RoundScore, bool Joker);
