using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CotherSoft.Utilities;
using Microsoft.Xna.Framework.Input;
using CotherSoft.Userinterface;

namespace PrincessCivilization {
    public enum SlotType {
        Cultivation,
        Construction,
    }
}
