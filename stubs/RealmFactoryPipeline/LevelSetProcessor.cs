// Realm Factory content-pipeline extension (stand-in): builds each tile texture as its own
// asset and turns the level rows into tile indices.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace RealmFactoryPipeline
{
    [ContentProcessor(DisplayName = "Realm Factory Level Set Processor")]
    public class LevelSetProcessor : ContentProcessor<LevelSetContent, LevelSetContent>
    {
        public override LevelSetContent Process(LevelSetContent input, ContentProcessorContext context)
        {
            Dictionary<char, int> indexOfSymbol = new Dictionary<char, int>();
            for (int i = 0; i < input.Tiles.Count; i++)
            {
                TileContent tile = input.Tiles[i];
                tile.Texture = context.BuildAsset<TextureContent, TextureContent>(
                    new ExternalReference<TextureContent>(tile.TextureFile), "TextureProcessor", null, "TextureImporter", null);
                indexOfSymbol.Add(tile.Symbol, i);
            }
            foreach (LevelContent level in input.Levels)
            {
                int columns = level.Rows[0].Length;
                level.TileIndices = new int[level.Rows.Count, columns];
                for (int row = 0; row < level.Rows.Count; row++)
                {
                    if (level.Rows[row].Length != columns)
                    {
                        throw new InvalidContentException("Level " + level.Name + ": row " + row + " has " + level.Rows[row].Length + " tiles, not " + columns + ".");
                    }
                    for (int column = 0; column < columns; column++)
                    {
                        char symbol = level.Rows[row][column];
                        if (!indexOfSymbol.ContainsKey(symbol))
                        {
                            throw new InvalidContentException("Level " + level.Name + ": unknown tile symbol '" + symbol + "' at row " + row + ", column " + column + ".");
                        }
                        level.TileIndices[row, column] = indexOfSymbol[symbol];
                    }
                }
            }
            return input;
        }
    }
}
