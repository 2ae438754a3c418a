/*
 * Enumerates four sound effects by name, numbered 0 to 3 in declaration order, so Bell is the
 * default value.
 */
using PrincessCivilization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using Microsoft.Xna.Framework.Audio;
using Cother;

namespace PrincessCivilization {
    public enum SoundEffect {
        Bell,
        NextChapter,
        QuestComplete,
        PrincessPowerIncreased,
    }
}
