/*
 * Declares three enums: seven kinds of town reward, the temporary buff types, and the resource
 * recipients, which pick the princess, all towns or both.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization {
    public enum TownRewardType {
        PopulationSurge,
        FriendshipSurge,
        TemporaryBuff,
        Money,
        XP,
        Virtue,
        Element,
    }
    public enum TemporaryBuffType {
        Happy,
        Excited,
        /// <summary>
        /// Null is an ordinary member with value 2, not a null reference; the default
        /// TemporaryBuffType is Happy (0).
        /// </summary>
        Null,
    }
    public enum ResourceRecipient {
        PrincessOnly,
        AllTownsOnly,
        AllTownsAndPrincess,
    }
}
