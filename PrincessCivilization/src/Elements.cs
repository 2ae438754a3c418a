/*
 * The element kinds, with Null first so it is the default value.
 */
namespace PrincessCivilization
{
    public enum Elements
    {
        Null,
        Honesty,
        Loyalty,
        Generosity,
        Kindness,
        Laughter,
        Friendship
    }
}
