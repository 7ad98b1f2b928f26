/// <summary>
/// Play state of an event video.
/// </summary>
public enum EasyMoviePlayerState
{
    Stoped,
    Playing,
    Paused,
}
