// Stands for the Realm Factory level runtime: the stored layout of one level,
// from which CreateInstance() makes a playable Level.
namespace Starbound.RealmFactoryCore
{
    public class LevelTemplate
    {
        public string Name;
        public Tile[,] Tiles;

        public LevelTemplate(string name, Tile[,] tiles)
        {
            Name = name;
            Tiles = tiles;
        }

        public object CreateInstance()
        {
            return new Level((Tile[,])Tiles.Clone());
        }
    }
}
