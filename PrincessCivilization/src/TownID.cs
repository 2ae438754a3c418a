/*
 * Lists ten towns numbered 0 to 9 in declaration order, with PONYVILLE as 0 and so the default
 * value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using Cother;

namespace PrincessCivilization {
    public enum TownID {
        PONYVILLE,
        TerresGelees,
        TROTTINGHAM,
        DetrotCity,
        CANTERLOT,
        DISCORDIA,
        Seaddle,
        Hoofington,
        LasPegasus,
        NeighOrleans,
    }
}
