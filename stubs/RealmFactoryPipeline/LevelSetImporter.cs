// Realm Factory content-pipeline extension (stand-in): reads a level-set file.
// <LevelSet>
//   <Tile name="Meadow" symbol="." texture="Tiles/Meadow.png" />   (texture relative to the file)
//   <Level name="Map"><Row>..~~..</Row>...</Level>                   (one symbol per tile, one Row per row)
// </LevelSet>
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace RealmFactoryPipeline
{
    [ContentImporter(".xml", DisplayName = "Realm Factory Level Set Importer", DefaultProcessor = "LevelSetProcessor")]
    public class LevelSetImporter : ContentImporter<LevelSetContent>
    {
        public override LevelSetContent Import(string filename, ContentImporterContext context)
        {
            XElement root = XDocument.Load(filename).Root;
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            LevelSetContent set = new LevelSetContent();
            foreach (XElement element in root.Elements("Tile"))
            {
                TileContent tile = new TileContent();
                tile.Name = (string)element.Attribute("name");
                tile.Symbol = ((string)element.Attribute("symbol"))[0];
                tile.TextureFile = Path.Combine(folder, (string)element.Attribute("texture"));
                set.Tiles.Add(tile);
            }
            foreach (XElement element in root.Elements("Level"))
            {
                LevelContent level = new LevelContent();
                level.Name = (string)element.Attribute("name");
                foreach (XElement row in element.Elements("Row"))
                {
                    level.Rows.Add(row.Value.Trim());
                }
                set.Levels.Add(level);
            }
            return set;
        }
    }
}
