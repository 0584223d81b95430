using System.IO;
using System.Text.Json;

namespace TriviaNightPlayer;

// Player settings stored as JSON. Each list keeps ordered filenames and has its
// own RemovePlayed flag. A malformed file falls back to defaults, while other
// I/O errors propagate.
public sealed class PlayerSettings
{
    public string? MusicFolder { get; set; }
    public string? SlideFolder { get; set; }
    public double Volume { get; set; } = 50;
    public bool FadeIn { get; set; } = true;
    public bool FadeOut { get; set; } = true;
    public int FadeSeconds { get; set; } = 2;
    public int ScoreboardTeamsPerPage { get; set; } = 7;
    public int TimerSeconds { get; set; } = 60;
    public string? PreGameSlideFolder { get; set; }
    public List<string> Playlist { get; set; } = new();
    public bool RemovePlayed { get; set; }
    public List<string> SlideSequence { get; set; } = new();
    public bool RemoveShownSlides { get; set; }
    public List<string> PreGameSlideSequence { get; set; } = new();
    public bool RemoveShownPreGameSlides { get; set; }

    public static PlayerSettings Load(string path)
    {
        try
        {
            // A file holding the JSON literal null deserializes to null, which the fallback turns
            // into defaults.
            return File.Exists(path)
                ? JsonSerializer.Deserialize<PlayerSettings>(File.ReadAllText(path)) ?? new PlayerSettings()
                : new PlayerSettings();
        }
        catch (JsonException)
        {
            return new PlayerSettings();
        }
    }

    // Writes to a temporary file first, then replaces the target file.
    public void Save(string path)
    {
        // Writing beside the target keeps the final move on the same volume, so an interrupted
        // write leaves the old settings whole.
        var temp = path + ".pending";
        File.WriteAllText(temp, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        // Overwrite must be true because the target normally exists after the first save.
        File.Move(temp, path, true);
    }
}
