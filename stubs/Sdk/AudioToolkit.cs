// Stand-in for the audio toolkit (AudioController, AudioObject, AudioItem; global namespace).
// No sound is made: it keeps which items play, which are paused, and the global volume.
// An item's category is its own name unless a stand-in call AudioController.SetCategory(item, category)
// gives it one, so PauseCategory("Music_Game") pauses the item "Music_Game". Fade times are ignored.
using System.Collections.Generic;

/// <summary>One playing instance of an audio item, as returned by AudioController.Play.</summary>
public class AudioObject
{
    public string audioID { get; private set; }

    internal AudioObject(string id) { audioID = id; }
}

/// <summary>An item's settings; _lastChosen is the index of the last sub-item chosen in a sequence.</summary>
public class AudioItem
{
    public int _lastChosen = -1;
}

public static class AudioController
{
    static readonly HashSet<string> playing = new HashSet<string>();
    static readonly HashSet<string> paused = new HashSet<string>();
    static readonly Dictionary<string, string> categories = new Dictionary<string, string>();
    static readonly Dictionary<string, AudioItem> items = new Dictionary<string, AudioItem>();

    /// <summary>Stand-in: items currently playing (not paused).</summary>
    public static IReadOnlyCollection<string> Playing { get { return playing; } }
    /// <summary>Stand-in: items started and paused by PauseCategory.</summary>
    public static IReadOnlyCollection<string> Paused { get { return paused; } }
    /// <summary>Stand-in: the global volume (1 at start).</summary>
    public static float GlobalVolume { get; private set; } = 1f;

    /// <summary>Stand-in: puts an item in a category (default: the item's own name).</summary>
    public static void SetCategory(string audioID, string category) { categories[audioID] = category; }

    static string GetCategory(string audioID)
    {
        string c;
        return categories.TryGetValue(audioID, out c) ? c : audioID;
    }

    /// <summary>Stand-in: forgets everything (for tests).</summary>
    public static void Reset()
    {
        playing.Clear(); paused.Clear(); categories.Clear(); items.Clear();
        GlobalVolume = 1f;
    }

    public static AudioObject Play(string audioID)
    {
        paused.Remove(audioID);
        playing.Add(audioID);
        return new AudioObject(audioID);
    }

    public static void Stop(string audioID)
    {
        playing.Remove(audioID);
        paused.Remove(audioID);
    }

    public static bool IsPlaying(string audioID) { return playing.Contains(audioID); }

    public static void PauseCategory(string category, float fadeOut)
    {
        foreach (var id in InCategory(playing, category)) { playing.Remove(id); paused.Add(id); }
    }

    public static void UnpauseCategory(string category, float fadeIn)
    {
        foreach (var id in InCategory(paused, category)) { paused.Remove(id); playing.Add(id); }
    }

    public static void StopCategory(string category, float fadeOut)
    {
        foreach (var id in InCategory(playing, category)) playing.Remove(id);
        foreach (var id in InCategory(paused, category)) paused.Remove(id);
    }

    public static void SetGlobalVolume(float volume) { GlobalVolume = volume; }

    public static AudioItem GetAudioItem(string audioID)
    {
        AudioItem item;
        if (!items.TryGetValue(audioID, out item)) items[audioID] = item = new AudioItem();
        return item;
    }

    static List<string> InCategory(HashSet<string> set, string category)
    {
        var list = new List<string>();
        foreach (var id in set) if (GetCategory(id) == category) list.Add(id);
        return list;
    }
}
