using System.Collections.Generic;
using Avalonia.Media.Imaging;

namespace PlaybackPresent.Services;

/// <summary>
/// In-memory LRU cache of decoded album art, keyed by the art's signature.
/// </summary>
public static class SmtcThumbCache
{
    private const int Capacity = 8;
    private static readonly LinkedList<(string Key, Bitmap Art)> Entries = new();

    public static bool TryGet(string key, out Bitmap? art)
    {
        lock (Entries)
        {
            for (var node = Entries.First; node != null; node = node.Next)
            {
                if (node.Value.Key != key) continue;
                Entries.Remove(node);
                Entries.AddFirst(node);
                art = node.Value.Art;
                return true;
            }

            art = null;
            return false;
        }
    }

    /// <summary>
    /// Adds the art as the most recent; past the capacity the least recent goes.
    /// </summary>
    public static void Add(string key, Bitmap art)
    {
        lock (Entries)
        {
            Entries.AddFirst((key, art));
            if (Entries.Count > Capacity) Entries.RemoveLast();
        }
    }

    public static void Clear()
    {
        lock (Entries) Entries.Clear();
    }
}
