using UnityEngine;

/// <summary>
/// Plays a background track from the web (or a local file path) through the AudioStream
/// player.
/// </summary>
public class WebBackgroundMusic : MonoBehaviour
{
    public AudioStream.AudioStream player;

    public void Play(string url)
    {
        player.Stop();
        player.url = url;
        player.Play();
    }

    public void Stop()
    {
        player.Stop();
    }

    public void SetVolume(float volume)
    {
        player.volume = volume;
    }
}
