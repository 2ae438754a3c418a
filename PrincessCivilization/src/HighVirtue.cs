/*
 * Identifies the six high virtues, from Integrity to Compassion.
 */
namespace PrincessCivilization
{
    public enum HighVirtue
    {
        Integrity,
        Optimism,
        Leadership,
        Charity,
        Devotion,
        Compassion,
    }
}
