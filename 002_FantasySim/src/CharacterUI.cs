using PrincessCivilization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using RealmFactoryCore;
using CotherSoft.Utilities;
using CotherSoft.Userinterface;
using CotherSoft.People;
using Microsoft.Xna.Framework.Audio;
using Cother;

namespace PrincessCivilization {
    public enum SpeakerID {
        Spike,
        Celestia,
    }
}
