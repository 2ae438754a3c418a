// Realm Factory content-pipeline extension (stand-in): build-time form of a level set.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace RealmFactoryPipeline
{
    public class TileContent
    {
        public string Name;
        public char Symbol;
        public string TextureFile;
        public ExternalReference<TextureContent> Texture;
    }

    public class LevelContent
    {
        public string Name;
        public List<string> Rows = new List<string>();
        public int[,] TileIndices;
    }

    public class LevelSetContent
    {
        public List<TileContent> Tiles = new List<TileContent>();
        public List<LevelContent> Levels = new List<LevelContent>();
    }
}
