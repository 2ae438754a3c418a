/*
 * Eight compass directions, ordered clockwise starting from Top.
 */
namespace PrincessCivilization
{
    public enum Direction
    {
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left,
        TopLeft,
    }
}
