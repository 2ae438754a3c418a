// Realm Factory content-pipeline extension (stand-in): writes a processed level set for
// Starbound.RealmFactoryCore.LevelSetReader in the Stubs assembly; textures go as external references.
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace RealmFactoryPipeline
{
    [ContentTypeWriter]
    public class LevelSetWriter : ContentTypeWriter<LevelSetContent>
    {
        protected override void Write(ContentWriter output, LevelSetContent value)
        {
            output.Write(value.Tiles.Count);
            foreach (TileContent tile in value.Tiles)
            {
                output.Write(tile.Name);
                output.WriteExternalReference(tile.Texture);
            }
            output.Write(value.Levels.Count);
            foreach (LevelContent level in value.Levels)
            {
                output.Write(level.Name);
                output.Write(level.TileIndices.GetLength(0));
                output.Write(level.TileIndices.GetLength(1));
                foreach (int index in level.TileIndices)
                {
                    output.Write(index);
                }
            }
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Starbound.RealmFactoryCore.LevelSet, Stubs";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Starbound.RealmFactoryCore.LevelSetReader, Stubs";
        }
    }
}
