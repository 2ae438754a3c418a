// Stands for the Realm Factory level runtime: reads a LevelSet from an .xnb written
// by the content-pipeline extension (stubs/RealmFactoryPipeline, LevelSetWriter).
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Starbound.RealmFactoryCore
{
    public class LevelSetReader : ContentTypeReader<LevelSet>
    {
        protected override LevelSet Read(ContentReader input, LevelSet existingInstance)
        {
            LevelSet set = new LevelSet();
            int tileCount = input.ReadInt32();
            Tile[] tiles = new Tile[tileCount];
            for (int i = 0; i < tileCount; i++)
            {
                string name = input.ReadString();
                tiles[i] = new Tile(name, input.ReadExternalReference<Texture2D>());
                set.Tiles.Add(tiles[i]);
            }
            int levelCount = input.ReadInt32();
            for (int i = 0; i < levelCount; i++)
            {
                string name = input.ReadString();
                int rows = input.ReadInt32();
                int columns = input.ReadInt32();
                Tile[,] grid = new Tile[rows, columns];
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        grid[row, column] = tiles[input.ReadInt32()];
                    }
                }
                set.Levels.Add(new LevelTemplate(name, grid));
            }
            return set;
        }
    }
}
