// Stands for the Realm Factory level runtime (Starbound.RealmFactoryCore):
// a set of tiles and the levels built from them, loaded through the content pipeline.
using System.Collections.Generic;

namespace Starbound.RealmFactoryCore
{
    public class LevelSet
    {
        public List<AbstractTile> Tiles = new List<AbstractTile>();
        public List<LevelTemplate> Levels = new List<LevelTemplate>();

        public LevelTemplate GetLevel(string name)
        {
            foreach (LevelTemplate level in Levels)
            {
                if (level.Name == name)
                {
                    return level;
                }
            }
            throw new KeyNotFoundException("The level set holds no level named " + name + ".");
        }
    }
}
