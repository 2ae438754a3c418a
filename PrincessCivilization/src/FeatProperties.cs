/*
 * Maps each Feat value to its display name, description, minimum Princess Power and money cost,
 * and builds a new FeatProperties on every call to GetFeatProperties. Most names and descriptions
 * pass two strings through Version.i. The two festival feats take their description from the
 * matching festival template, so Festival.LoadFestivals must have filled the festival list before
 * either case is requested. Descriptions are plain text: this method applies no game effect for
 * any feat. A Feat with no case throws rather than returning defaults.
 */
using System;
using System.Linq;

namespace PrincessCivilization
{
    public class FeatProperties
    {
        /// <summary>
        /// Money charged for the feat. The values below run from 5000 for Explorers up to 5000000
        /// for AbsoluteVictory.
        /// </summary>
        public int MoneyCost;
        /// <summary>
        /// Princess Power the player must have reached. The values run from 1 to 16 but are not
        /// unique: Industrialization and EquestriaGames both need 6.
        /// </summary>
        public int MinimumPrincessPower;
        public string Name;
        public string Description;

        /// <summary>
        /// Private, so instances come only from GetFeatProperties. The argument order is power
        /// before cost, the reverse of the field order above.
        /// </summary>
        private FeatProperties(string name, string description, int power, int cost)
        {
            Name = name;
            Description = description;
            MinimumPrincessPower = power;
            MoneyCost = cost;
        }

        /// <summary>
        /// Returns a newly constructed object on each call, so changing fields on a returned
        /// instance does not affect later lookups.
        /// </summary>
        public static FeatProperties GetFeatProperties(Feat feat)
        {
            switch (feat)
            {
                case Feat.Explorers: return new FeatProperties(
                    Version.i("Pony Explorers", "Bold Explorers"),
                    Version.i("This feat permits to you to train explorers who can then discover new towns.",
                        "Television teaches us that there are two kinds of explorers - those who" +
                        " die and those who are primary protagonists. If you acquire this feat, you will be able to train " +
                        "explorers of the second kind who can then discover new towns."),1,5000);
                case Feat.ExportingElements: return new FeatProperties("Exporting Elements",
                    "You will be able to move Elements from one town to another. This way, towns rich in one element" +
                    " can help poorer and developing towns.",3,200000);
                case Feat.FriendshipExplosion: return new FeatProperties(Version.i("Friendship Explosion", "Evil Explosion"),
                    Version.i("Towns all over Equestria will gain +20 to all Elements. This includes towns you have yet to acquire, therefore you are not penalized for picking this feat early in the game.",
                        "Towns all over the land will gain +20 to all Elements. This includes towns you have yet to acquire, therefore you are not penalized for picking this feat early in the game."),2,200000);
                // The name is a fixed label prefixed to the Version.i result. The description
                // comes from the loaded festival template, and getFestivalTemplate throws if no
                // template of that type was loaded.
                case Feat.NightmareNightPrimary: return new FeatProperties("Festival: " + Version.i("Nighmare Night Primary", "Bump in the Night"),
                    Festival.getFestivalTemplate(FestivalType.NightmareNightPrimary).GetFeatDescription(), 4, 400000);
                // Figures inside descriptions, such as the extra 500 per turn here or the 20%
                // further down, are text only. Editing them changes what the player reads, not
                // what the game does.
                case Feat.Industrialization:
                    return new FeatProperties("Industrialization",
                        "Bring a new age to your land. " + 
                        "Fields and Sawmills will become partially automated, boosting your towns' income.\n\n"
                        + "Fields and Sawmills produce an additional 500 bits per turn.", 6, 100000);
                case Feat.EquestriaGames:
                    return new FeatProperties("Festival: " + Version.i("Equestria Games", "Feast of Blood"),
                    Festival.getFestivalTemplate(FestivalType.EquestriaGames).GetFeatDescription(),6,500000);
                case Feat.FriendshipExplosion2: return new FeatProperties(Version.i("Greater Friendship Explosion", "Greater Evil Explosion of the Gods"),
                    Version.i("Towns all over Equestria will gain +40 to all Elements. This includes towns you have yet to acquire, therefore you are not penalized for picking this feat early in the game.",
                        "Towns all over the land will gain +40 to all Elements. This includes towns you have yet to acquire, therefore you are not penalized for picking this feat early in the game."),8,1000000);
                case Feat.Study: return new FeatProperties(
                    Version.i("Diligent Study", "Master of Forbidden Lore"),
                    Version.i("You study harder than ever before, determined to be the best Princess" +
                    " there can be.\n\nYou gain Princess Power 20% faster.",
                    "You locate an ancient repository of knowledge that will channel long-forgotten arts into your mind.\n\nYou gain Princess Power 20% faster."), 10,1000000);
                case Feat.Urbanization: return new FeatProperties(
                    "Urbanization", Version.i("Ponies discover the joy of being near each other and group together.\n\n" +
                        "Towns with population level below 6 gain population twice as fast. The same goes for Friendship.",
                        "Minions group together for protection and comfort.\n\n" +
                        "Towns with population level below 6 gain population twice as fast. The same goes for Evil."), 12, 1000000);
                case Feat.GreaterUrbanization: return new FeatProperties(
                    "Greater Urbanization", Version.i("Ponies discover the joy of being near each other and group together.\n\n" +
                        "Towns with population level below 9 gain population twice as fast. The same goes for Friendship.",
                        "Minions group together for protection and comfort.\n\n" +
                        "Towns with population level below 9 gain population twice as fast. The same goes for Evil."),
                        14, 3000000);
                case Feat.Virtuous: return new FeatProperties(
                    "Virtuous", Version.i("Your years of being a Princess shaped your character more than you can know.\n\n" +
                        "You gain +15 of every high virtue.",
                        "In Evil, you surpass all others and none now dare to challenge you.\n\n" +
                        "You gain +15 of every evil virtue."),15, 3000000);
                // Has the highest Power requirement, 16, and the highest cost, 5000000, of all the
                // cases.
                case Feat.AbsoluteVictory: return new FeatProperties(
                    "Absolute Victory","All of your High Virtues are set to 100, all towns are elevated to " +
                "11/11 (if lower) and you will receive access to a cheat code sheet.",16,5000000);
            }
            // Reached for any Feat value that has no case here, including a new enum member that
            // has not been given one.
            throw new Exception("This feat has no defined properties.");
        }
    }
}
