// Stands for the Realm Factory level runtime: one level instance, a grid of tiles.
namespace Starbound.RealmFactoryCore
{
    public class Level
    {
        private Tile[,] tiles;

        public Level(Tile[,] tiles)
        {
            this.tiles = tiles;
        }

        public Tile GetTile(int row, int column)
        {
            return tiles[row, column];
        }
    }
}
