/*
 * Declares two tile enums: ShroudLevel, numbered from Visible (0, the default) through Foggy to
 * Black (2), and TileType with twelve kinds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;

namespace PrincessCivilization {
    public enum ShroudLevel {
        Visible,
        Foggy,
        Black,
    }
    public enum TileType {
        Meadow,
        Forest,
        Element,
        City,
        Ocean,
        Mountain,
        Snow,
        SnowyMountain,
        StarshipEnterprise,
        ZecorasHut,
        ExtradimensionalPortal,
        Meteorite,
    }
}
