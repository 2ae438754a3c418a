/*
 * Identifies feats. Null is listed second, so the default value of a Feat is Explorers, not Null.
 */
namespace PrincessCivilization
{
    public enum Feat
    {
        Explorers,
        Null,
        ExportingElements,
        FriendshipExplosion,
        NightmareNightPrimary,
        EquestriaGames,
        Industrialization,
        FriendshipExplosion2,
        Study,
        Urbanization,
        GreaterUrbanization,
        Virtuous,
        AbsoluteVictory
    }
}
