/*
 * Defines the data behind build queues and buildings. EnqueuedItem tracks one queued job and its
 * turn progress. BuildingTemplate holds a building's fixed build time, money cost and required
 * friendship level. BuildingStatus pairs a template with whether it is built or under
 * construction. CreateAllBuildingTemplates produces the full template list, and its pony flag
 * switches the text of some entries. All three classes are marked Serializable.
 */
using System;

namespace PrincessCivilization
{
    [Serializable]
    public class EnqueuedItem
    {
        public SlotType Type; //What's the target?
        public Tile TargetTile;
        public int TurnsSpent;
        public int TotalTurnsNeeded;
        public int TargetLevel;
        public BuildingID TargetBuilding;
        
        /// <summary>
        /// Computed on each read rather than stored: 5 turns needed with 2 spent gives 3. It is not
        /// clamped, so it goes negative if TurnsSpent passes TotalTurnsNeeded.
        /// </summary>
        public int TurnsRemaining { get { return TotalTurnsNeeded - TurnsSpent; } }

        /// <summary>
        /// Tile-targeted job: TargetBuilding keeps its enum default here.
        /// </summary>
        public EnqueuedItem(SlotType type, Tile target, int totalTurnsNeeded, int targetLevel)
        {
            Type = type;
            TargetTile = target;
            TargetLevel = targetLevel;
            TotalTurnsNeeded = totalTurnsNeeded; //how many turns will this take?
            TurnsSpent = 0;
        }

        /// <summary>
        /// Building job: TargetTile stays null and TargetLevel stays 0, so only TargetBuilding
        /// identifies the target.
        /// </summary>
        public EnqueuedItem(SlotType slotType, BuildingID buildingID, int totalTurnsNeeded)
        {
            Type = slotType;
            TargetBuilding = buildingID;
            TotalTurnsNeeded = totalTurnsNeeded;
            TurnsSpent = 0;
        }

        /// <summary>
        /// Sets the turn cost equal to the level, one turn per level, so level 4 needs 4 turns.
        /// TurnsSpent is kept, so progress carries over: with 3 turns spent, moving to level 2
        /// leaves TurnsRemaining at -1.
        /// </summary>
        public void ChangeCultivationLevel(int newlevel)
        {
            TargetLevel = newlevel;
            TotalTurnsNeeded = newlevel;
        }
    }

    [Serializable]
    public class BuildingStatus
    {
        public BuildingTemplate Template;
        public bool Constructed = false;
        public bool InConstruction = false;

        public BuildingStatus(BuildingTemplate template, bool constructed, bool inconstruction)
        {
            Constructed = constructed;
            InConstruction = inconstruction;
            Template = template;
        }
    }

    [Serializable]
    public class BuildingTemplate
    {
        public BuildingID ID;
        public string Name;
        public string Description;
        public int TimeToBuild;
        public int MoneyToBuild;
        public int FriendshipLevelRequired;

        /// <summary>
        /// Builds new objects on each call, so changing one caller's entries does not affect
        /// another's. The pony flag swaps the name and description only for the explorer and roads
        /// entries, and the five virtue buildings use the same text either way. The last three
        /// numbers of each entry are turns, money and required friendship level, so the explorer
        /// takes 5 turns, costs 35000 and needs friendship 3.
        /// </summary>
        public static BuildingTemplate[] CreateAllBuildingTemplates(bool pony)
        {
            BuildingTemplate[] buildingtemplates =
            {
                new BuildingTemplate (BuildingID.ExplorerPony, pony ? "Explorer Pony" : "Adventurer", pony ? "This brave pony will explore the fog of not-war for you and will enable you to see new towns." : "Ever hunting treasure and XP, this 4e Human Ranger will fulfill all your exploring needs.", 5, 35000, 3),
                new BuildingTemplate (BuildingID.Roads, pony ? "Stone Roads" : "Time Dilation Roads", pony ? "Ponies will move up to 6 tiles per turn within this municipality." : "Tired of travelling? With these roads, adventurers can simply say 'I travel till I get there' and hop! they're at the destination. People will move up to 6 tiles per turns within this municipality.", 7, 150000, 2),
                new BuildingTemplate (BuildingID.Honesty, "Honesty: Friendly Market", "You gain an additional +3 Honesty each turn.\n\n" + "You encourage salesponies to charge the exact amount of money they deserve for their products and discourage haggling. This promotes the spirit of honesty in your town.", 10, 200000, 5),
				new BuildingTemplate (BuildingID.Kindness, "Kindness: School", "You gain an additional +3 Kindness each turn.\n\n" + "Your teachers are trained professionals who not only teach theoretical information but also subtly influence events so friendship problems are more likely to take place, leading to an increase of harmony in your town.", 10, 200000, 5),	   	    
				new BuildingTemplate (BuildingID.Laughter, "Laughter: Choreography Center", "You gain an additional +3 Laughter each turn.\n\n" + "These ponies' job is to create situations in which ponies of your town spontaneously burst into song. These ponies will stand among the citizens, subtly influencing the crowd. This way, your songs will have the most effect and cause optimism.", 10, 200000, 5),
				new BuildingTemplate (BuildingID.Loyalty, "Loyalty: Museum of History", "You gain an additional +3 Loyalty each turn.\n\n" + "In this museum, you display ancient objects and inspire ponies to study both the present and the past, making them appreciate what they have.", 10, 200000, 5),
				new BuildingTemplate (BuildingID.Generosity, "Generosity: Public Service Building", "You gain an additional +3 Generosity each turn.\n\n" + "Ponies of this town regularly ask for additional work they could do for the town in their spare time. This work is a secondary purpose, however. The major thing is that ponies learn to give.", 10, 200000, 5)
            };
            return buildingtemplates;
        }

        public BuildingTemplate(BuildingID id, string name, string description, int time, int money, int friendship)
        {
            ID = id;
            Name = name;
            Description = description;
            TimeToBuild = time;
            MoneyToBuild = money;
            FriendshipLevelRequired = friendship;
        }
    }
}
