/*
 * Kinds of step a cinematic can contain, such as fades, zooms, moves and subtitles.
 */
namespace PrincessCivilization
{
    enum CinematicEventType
    {
        FadeIn,
        FadeOut,
        SetZoom,
        ZoomIn,
        ZoomOut,
        MoveTo,
        SetOffset,
        Subtitle,
        FadeToExit,
        SetAlpha,
        SetZOrder,
    }
}
