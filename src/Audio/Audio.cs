using UnityEngine;

/// <summary>
/// Plays one-shot sounds through a single AudioSource that survives scene loads.
/// </summary>
public static class Audio
{
    static AudioSource _source;

    public static void Play(AudioClip clip, float volume)
    {
        // The source is made on first use.
        if (_source == null)
        {
            var go = new GameObject("Audio");
            Object.DontDestroyOnLoad(go);
            _source = go.AddComponent<AudioSource>();
        }
        _source.PlayOneShot(clip, volume);
    }
}
