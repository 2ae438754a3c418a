/*
 * Identifies the four kinds of festival.
 */
namespace PrincessCivilization
{
    public enum FestivalType
    {
        SummerSunCelebration,
        EquestriaGames,
        NightmareNightPrimary,
        PrincessAid,
    }
}
