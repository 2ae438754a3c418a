/*
 * Loads the named lore chapters from a schema-validated Lore.xml into the static AllLore list.
 * Each child of the root element becomes one chapter, named by its name attribute and holding its
 * text content. LoadLore replaces the list on every call, and any validation warning or error
 * throws and aborts the load.
 */
using System ;
using System.Collections.Generic ;
using System.Xml ;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Graphics ;
using Auxiliary ;

namespace PrincessCivilization
{
	class LoreChapter
	{
		public string Name ;
		public string Content ;

		public static List <LoreChapter> AllLore = new List <LoreChapter> () ;

		/// <summary>
		/// Private, so chapters are created only by LoadLore.
		/// </summary>
		private LoreChapter( string caption, string content )
		{
			Name = caption; Content = content;
		}

		internal static void LoadLore()
		{
			AllLore = new List <LoreChapter>() ;

			XmlReaderSettings settings = new XmlReaderSettings ();
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationFlags |=
				System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema |
				System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation |
				System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
			settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(config_ValidationEventHandler);
			
			settings.XmlResolver = new XmlUrlResolver () ; // resolves the schema named in the file
			using var config = XmlReader.Create (AppContext.BaseDirectory + "RuntimeData/Lore.xml", settings) ;
			var doc = System.Xml.Linq.XDocument.Load( config ) ;
			
			foreach( var lore in doc.Root.Elements() )
			{
				var name = lore.Attribute("name").Value ;
				// Value joins all descendant text, so any nested markup is flattened into plain
				// content.
				var content = lore.Value ;
				var chapter = new LoreChapter( name, content ) ;
				
				AllLore.Add (chapter) ;
			}
		}

		static void config_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			// Turns every validation event into an exception.
			throw new XmlException("Lore.xml did not pass validation: " + e.Message, e.Exception);
		}
	}
}
