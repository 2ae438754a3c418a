/*
 * Holds friendship problem templates, loaded from a schema-validated XML file into the static
 * AllProblems list, and makes per-town copies of them. Instantiate picks two random pony names and
 * genders, then uses Substitute to fill the placeholders in the description and in each option's
 * text. Options are cloned, so the templates keep their placeholder text and can be instantiated
 * again. LoadFriendshipProblems replaces AllProblems, so it must run before any template is read.
 */
using System ;
using System.Collections.Generic ;
using System.Xml ;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Graphics ;
using Auxiliary ;

namespace PrincessCivilization
{
	[Serializable]
	class FriendshipProblem
	{
		public string Name ;
		public string Description ;
		
		public Town Town ;			// The town instantiating this problem.
		/// <summary>
		/// Holds the first random pony name picked by Instantiate; templates leave it unset.
		/// </summary>
		public string FirstPonyName ;		// relevant for LetterEvents.
		
		public static int FRIENDSHIP_SURGE_PER_PROBLEM = 5 ; 
		public List <FriendshipOption> Options = new List <FriendshipOption>() ;

		/// <summary>
		/// Filled only by LoadFriendshipProblems.
		/// </summary>
		public static List <FriendshipProblem> AllProblems = new List <FriendshipProblem>() ;
		
		/// <summary>
		/// Private, so instances come only from the loader or from Instantiate.
		/// </summary>
		private FriendshipProblem() {}
		
		public FriendshipProblem Instantiate( Town town )
		{
			var f = new FriendshipProblem() ;
			f.Name = Name ;
			f.Town = town ;
			
			// Figure out the pony names.
			
			bool isMale ; bool isMale2 ;
			string pony1 = Pony.GetRandomPonyNameAndGender( out isMale, "" ) ;
			string pony2 = Pony.GetRandomPonyNameAndGender( out isMale2, pony1 ) ;
			
			// Write the description.
			
			f.Description = Substitute( Description, town, isMale, isMale2, pony1, pony2 ) ;
			
			// Write all the options.
			f.FirstPonyName = pony1 ;
			foreach( var option in Options )
			{
				var fixedText = Substitute( option.Text, town, isMale, isMale2, pony1, pony2 ) ;
				// Cloning keeps the substituted text off the template's option.
				var fixedOption = option.Clone() ; fixedOption.Text = fixedText ;
				f.Options.Add( fixedOption ) ;
			}
			
			return f ;
		}
		
		string Substitute( string text, Town town, bool isMale, bool isMale2, string pony1, string pony2 )
		{
			// Replace is case-sensitive, and each token includes its closing parenthesis, so
			// "(he)" never matches inside "(he2)" or "(He)". For example, with isMale false and
			// isMale2 true, "(He) told (him2)" becomes "She told him".
			string fixedText = text.Replace( "(pony1)", pony1 )
				.Replace( "(pony2)", pony2 )
				.Replace( "(town)", town.Name )
				.Replace( "(he)", isMale ? "he" : "she" )
				.Replace( "(him)", isMale ? "him" : "her" )
				.Replace( "(his)", isMale ? "his" : "her" )
				.Replace( "(he2)", isMale2 ? "he" : "she" )
				.Replace( "(him2)", isMale2 ? "him" : "her" )
				.Replace( "(his2)", isMale2 ? "his" : "her" )
				.Replace( "(He)", isMale ? "He" : "She" )
				.Replace( "(Him)", isMale ? "Him" : "Her" )
				.Replace( "(His)", isMale ? "His" : "Her" )
				.Replace( "(He2)", isMale2 ? "He" : "She" )
				.Replace( "(Him2)", isMale2 ? "Him" : "Her" )
				.Replace( "(His2)", isMale2 ? "His" : "Her" )
				;
			return fixedText;
		}

		
		internal static void LoadFriendshipProblems()
		{
			// Starting from a fresh list keeps a reload from duplicating entries.
			AllProblems = new List <FriendshipProblem>() ;

			XmlReaderSettings settings = new XmlReaderSettings ();
			settings.ValidationType = ValidationType.Schema;
			// With warnings reported, every warning or error reaches the handler, which throws and
			// aborts the load.
			settings.ValidationFlags |=
				System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema |
				System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation |
				System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
			settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(config_ValidationEventHandler);
			
			settings.XmlResolver = new XmlUrlResolver () ; // resolves the schema named in the file
			// The path is relative to the application's base directory; the reader is disposed
			// when the method returns.
			using var config = XmlReader.Create (AppContext.BaseDirectory + "RuntimeData/FriendshipProblems.xml", settings) ;
			var doc = System.Xml.Linq.XDocument.Load( config ) ; 
			
			
			// Each child of the root is one problem. Caption, FullDescription and Options must
			// exist, or reading their Value throws.
			foreach( var problem in doc.Root.Elements() )
			{
				var caption = problem.Element("Caption").Value ;
				var description = problem.Element("FullDescription").Value ;
				
				var prob = new FriendshipProblem() ;
				prob.Name = caption ; prob.Description = description ;
				
				foreach( var option in problem.Element("Options").Elements() )
				{
					// Only "true" or "1" count as correct; any other value gives false, and a
					// missing attribute throws.
					var correct = option.Attribute("correct").Value == "true" || option.Attribute( "correct" ).Value == "1" ;
					var text = option.Element("Text").Value ;
					
					var opt = new FriendshipOption( text, correct ) ;
					
					// HighVirtues is optional, and a missing one leaves every change at 0.
					var highV = option.Element("HighVirtues") ;
					if( highV != null )
					{
						foreach( var e in highV.Elements() )
						{
							// Each child's element name selects the virtue. Its text must parse as
							// an int and it needs an explain attribute, or the load throws.
							var change = int.Parse( e.Value ) ;
							var explanation = e.Attribute("explain").Value ;
							switch( e.Name.ToString() )
							{
							case "Charity":
								opt.HighVirtueChanges[HighVirtue.Charity] = change ;
								opt.HighVirtueExplanations[HighVirtue.Charity] = explanation ;
								break;
							case "Compassion":
								opt.HighVirtueChanges[HighVirtue.Compassion] = change ;
								opt.HighVirtueExplanations[HighVirtue.Compassion] = explanation ;
								break;
							case "Devotion":
								opt.HighVirtueChanges[HighVirtue.Devotion] = change ;
								opt.HighVirtueExplanations[HighVirtue.Devotion] = explanation ;
								break;
							case "Integrity":
								opt.HighVirtueChanges[HighVirtue.Integrity] = change ;
								opt.HighVirtueExplanations[HighVirtue.Integrity] = explanation ;
								break;
							case "Leadership":
								opt.HighVirtueChanges[HighVirtue.Leadership] = change ;
								opt.HighVirtueExplanations[HighVirtue.Leadership] = explanation ;
								break;
							case "Optimism":
								opt.HighVirtueChanges[HighVirtue.Optimism] = change ;
								opt.HighVirtueExplanations[HighVirtue.Optimism] = explanation ;
								break;
							default:
								// An unknown virtue name aborts the whole load.
								throw new Exception( "This high virtue does not exist at loading time." ) ;
							}
						}
					}
					prob.Options.Add( opt ) ;
				}
				AllProblems.Add( prob ) ;
			}
		}
		
		static void config_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			// Turns every validation event into an exception.
			throw new XmlException("FriendshipProblems.xml did not pass validation: " + e.Message, e.Exception);
		}
	}
	
	[Serializable]
	public class FriendshipOption
	{
		public string Text ;
		public bool Correct ;
		
		/// <summary>
		/// The constructor fills in every HighVirtue key, so indexing either dictionary by any
		/// virtue never misses.
		/// </summary>
		public Dictionary <HighVirtue, int> HighVirtueChanges = new Dictionary <HighVirtue, int>() ;
		
		public Dictionary <HighVirtue, string> HighVirtueExplanations = new Dictionary <HighVirtue, string>() ;

		public FriendshipOption( string text, bool correct )
		{
			Text = text ;
			Correct = correct ;
			foreach( var v in (HighVirtue[]) Enum.GetValues( typeof(HighVirtue) ) )
			{
				HighVirtueChanges.Add (v, 0) ;
				HighVirtueExplanations.Add (v, "") ;
			}
		}

		/// <summary>
		/// Copies each virtue's entries into the new option's own dictionaries, so later edits to
		/// the copy leave the original unchanged.
		/// </summary>
		public FriendshipOption Clone()
		{
			var opt = new FriendshipOption (Text, Correct) ;
			
			foreach( var v in (HighVirtue[]) Enum.GetValues( typeof(HighVirtue) ) )
			{
				opt.HighVirtueChanges [v] = HighVirtueChanges [v] ;
				opt.HighVirtueExplanations [v] = HighVirtueExplanations [v] ;
			}
			return opt ;
		}
	}
}
