/*
 * Difficulty levels, with Null first so it is the default value.
 */
namespace PrincessCivilization
{
    public enum Difficulty
    {
        Null,
        Easy,
        Normal,
        Hard
    }
}
