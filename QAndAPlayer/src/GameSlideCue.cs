/*
 * Reads a slide's role from its file name: a positive integer followed by A marks a question and
 * by B an answer, so "12A.png" gives question 12; anything else, such as "0B" or "A", is Other.
 */
using System.IO;

namespace TriviaNightPlayer;

public readonly record struct GameSlideCue(GameSlideKind Kind, int? QuestionNumber)
{
    public static GameSlideCue FromFileName(string fileName)
    {
        var name = Path.GetFileNameWithoutExtension(fileName);
        if (name.Length < 2) return new(GameSlideKind.Other, null);
        var kind = char.ToUpperInvariant(name[^1]) switch { 'A' => GameSlideKind.Question, 'B' => GameSlideKind.Answer, _ => GameSlideKind.Other };
        return kind != GameSlideKind.Other && int.TryParse(name.AsSpan(0, name.Length - 1), out var number) && number > 0
            ? new(kind, number)
            : new(GameSlideKind.Other, null);
    }
}

public enum GameSlideKind { Question, Answer, Other }
