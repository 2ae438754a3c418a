namespace PrincessCivilization
{
	/// <summary>
	/// Under binary serialization, Tile must be serializable too, since UnderlyingTile is saved
	/// with the quest tile.
	/// </summary>
	[System.Serializable]
	public class QuestTile : Actor
	{
		public string Name;
		public string Description;
		
		public Tile UnderlyingTile;
		public QuestTile(string name, string description, Tile underTile) 
		{
			// Position comes from the underlying tile so the quest tile sits on it. A null
			// underTile throws here, before any field is set.
			Coordinates = underTile.Coordinates;
			Name = name;
			Description = description;
			UnderlyingTile = underTile;
		}
		
		/// <summary>
		/// Preset name and description pairs to pass to the constructor.
		/// </summary>
		public static string PORTALNAME = "Transdimensional Portal";
		public static string PORTALDESCRIPTION = "This strange swirling circle may lead to unknown " +
		                                         "and fantastical worlds.";
		public static string STARSHIPNAME = "Crashed Starship Enterprise";
		public static string STARSHIPDESCRIPTION = "Only the smoking and fragmented outer hull remains, " +
		                                           "the rest of the ship completely disintegrated " + 
		                                           "during its fall. A log could be recovered from the black " +
		                                           "box.";
		public static string ZECORANAME = "Zecora's Hut";
		public static string ZECORADESCRIPTION = "While prefering solitude, Zecora never hesitates to help " + 
												 "ponies when the situation " +
												 "calls for it.";
	}

}
