using System.Collections;

namespace TriviaNightPlayer;

/// <summary>
/// Pure playlist-selection rules for the music session.
/// </summary>
public static class MusicPlaylistAdvance
{
    /// <summary>
    /// Picks the next item. When removal is on and the played item is found, it is
    /// removed and the item now at its location is returned, modulo list length;
    /// therefore removing the last item wraps to the first surviving track. An
    /// empty list returns null.
    /// </summary>
    public static object? Next(IList items, object? current, int selectedIndex, bool removePlayed)
    {
        // With no current item the selected index stands in as the position, so -1 (nothing
        // selected) advances to index 0.
        var currentIndex = current is null ? selectedIndex : items.IndexOf(current);
        if (removePlayed && current is not null && currentIndex >= 0)
        {
            RemovePlayed(items, current, true);
            // After removal the next item has shifted into currentIndex; with 3 items, removing
            // index 2 leaves 2 and 2 % 2 wraps to 0.
            return items.Count == 0 ? null : items[currentIndex % items.Count];
        }

        // Adding Count keeps the sum non-negative when currentIndex is -1 because current was not
        // found, so the first item is returned.
        return items.Count == 0 ? null : items[(currentIndex + 1 + items.Count) % items.Count];
    }

    /// <summary>
    /// Removes the first occurrence of the played item. Returns false when nothing
    /// has played, the item is null or it is not in the list.
    /// </summary>
    public static bool RemovePlayed(IList items, object? current, bool hasPlayed)
    {
        if (!hasPlayed || current is null)
            return false;
        var removeIndex = items.IndexOf(current);
        if (removeIndex < 0)
            return false;
        // IndexOf finds only the first equal entry, so a filename listed twice loses one copy per
        // call.
        items.RemoveAt(removeIndex);
        return true;
    }
}
