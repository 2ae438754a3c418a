/*
 * Chooses whether playback starts immediately or is enqueued.
 */
namespace PrincessCivilization
{
    public enum PlaybackDelay
    {
        PlayImmediately,
        Enqueue,
    }
}
