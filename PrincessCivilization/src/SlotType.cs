/*
 * Names the two kinds of slot, Cultivation (0, the default) and Construction (1).
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization {
    public enum SlotType {
        Cultivation,
        Construction,
    }
}
