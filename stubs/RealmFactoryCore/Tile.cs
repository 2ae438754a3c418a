// Stands for the Realm Factory level runtime: the tile kinds of a level set.
using Microsoft.Xna.Framework.Graphics;

namespace Starbound.RealmFactoryCore
{
    public abstract class AbstractTile
    {
    }

    public class Tile : AbstractTile
    {
        public string Name;
        public Texture2D Texture;

        public Tile(string name, Texture2D texture)
        {
            Name = name;
            Texture = texture;
        }
    }
}
