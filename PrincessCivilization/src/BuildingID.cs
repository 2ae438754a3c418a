/*
 * Identifiers for buildable items, with Null as the third member.
 */
namespace PrincessCivilization
{
    public enum BuildingID
    {
        ExplorerPony,
        Roads,
        Null, 
        Kindness,
        Loyalty,
        Generosity,
        Laughter,
        Honesty
    }
}
