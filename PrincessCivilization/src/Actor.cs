/*
 * Models a town on the map: an actor that holds population points, stocks of each element,
 * building states, a work queue and acquisition requirements. Its levels are worked out from those
 * numbers each time they are read. Enqueue and Dequeue keep three pieces of shared state in step:
 * the Queue list, each tile's ScheduledForCultivationUpToLevel, and the session's RoyalTreasury,
 * which construction charges on enqueue and refunds on dequeue. Every queue change ends by asking
 * the current session to refresh its end-of-turn warning. Acquisition merges a pony into the
 * session, then credits her element amount to the matching merge requirements, with Friendship
 * counting toward all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Auxiliary;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization
{
    /// <summary>
    /// Serializable base that gives an actor a grid position.
    /// </summary>
    [Serializable]
    public abstract class Actor
    {
        public Point Coordinates;
    }

    [Serializable]
    public class Town : Actor
    {
        public string Name;
        public TownID ID;
        public int PopulationPoints;
        public bool PlayerOwned { get; set; }
        /// <summary>
        /// Every 20 population points raise the level by one, starting at 1: 0 to 19 points give
        /// level 1, and 45 points give 45 / 20 + 1 = 3.
        /// </summary>
        public int PopulationLevel { get { return PopulationPoints / 20 + 1; } }
        /// <summary>
        /// The scarcest element sets this level: the lowest stock is divided by 20, then 1 is
        /// added, so stocks of 45, 30 and 19 give 19 / 20 + 1 = 1. If Elements were empty the
        /// minimum would stay at Int32.MaxValue and give 107374183.
        /// </summary>
        public int FriendshipLevel
        {
            get
            {
                int minimalElementAmount = Int32.MaxValue;
                foreach (var element in Elements)
                {
                    if (element.Value < minimalElementAmount) minimalElementAmount = element.Value;
                }
                return minimalElementAmount / 20 + 1;
            }
        }
        /// <summary>
        /// Both "next level" properties use the same 20-per-level formula, so they return the total
        /// stock the next level needs, not the remaining gap: at friendship level 2 this is (3 - 1)
        /// * 20 = 40.
        /// </summary>
        public int NeedsElementsForNextFriendshipLevel { get { return GetElementsNeededForLevel(FriendshipLevel + 1); } }
        public int NeedsPointsForNextPopulationlevel { get { return GetElementsNeededForLevel(PopulationLevel + 1); } }

        /// <summary>
        /// Work items in execution order. Cultivation always goes at the end, while construction
        /// may go to the front depending on GameOptions.InsertBuildingsAtBeginningOfQueue.
        /// </summary>
        public List<EnqueuedItem> Queue;

        public List<AcquisitionRequirement> AcquisitionRequirements = new List<AcquisitionRequirement>();

        /// <summary>
        /// Filled in the constructor with every element except Elements.Null; FriendshipLevel and
        /// MinimalElementAmount scan all its values.
        /// </summary>
        public Dictionary<Elements, int> Elements = new Dictionary<Elements, int>();

        public Dictionary<BuildingID, BuildingStatus> Buildings = new Dictionary<BuildingID, BuildingStatus>();

        public bool DoNotWarnIfQueueIsEmpty;
        public bool UnderAttack;

        public List<TemporaryBuff> TemporaryBuffs = new List<TemporaryBuff>();

        public Dictionary<string,bool> SolvedFriendshipProblems = new Dictionary<string, bool>();

        public const int FRIENDSHIP_NEEDED_TO_CULTIVATE_TO_LEVEL_2 = 4;
        public const int FRIENDSHIP_NEEDED_TO_CULTIVATE_TO_LEVEL_3 = 7;

        /// <summary>
        /// Level 1 needs nothing and each further level adds 20, so level 4 needs 60.
        /// </summary>
        public static int GetPointsNeededForLevel(int targetPopulationLevel)
        {
            return (targetPopulationLevel - 1) * 20;
        }

        public static int GetElementsNeededForLevel(int targetFriendshipLevel)
        {
            return (targetFriendshipLevel - 1) * 20;
        }

        /// <summary>
        /// The town starts unowned with an empty queue, and every element except Elements.Null gets
        /// the same starting amount. The dictionary is replaced here, so the field initializer's
        /// instance is discarded.
        /// </summary>
        public Town(string name, Point coordinates, TownID id, int populationpoints, int elementpoints)
        {
            Name = name;
            Coordinates = coordinates;
            ID = id;
            PopulationPoints = populationpoints;
            PlayerOwned = false;
            Queue = new List<EnqueuedItem>();

            this.Elements = new Dictionary<Elements, int>();
            foreach (Elements element in Version.AllElements)
            {
                if (element == PrincessCivilization.Elements.Null) continue;
                Elements.Add(element, elementpoints);
            }
        }

        /// <summary>
        /// Cultivation items are numbered from the tile's scheduled level, so repeated enqueues
        /// stack. A tile scheduled up to 1 gets an item for level 2 and its schedule becomes 2, so
        /// the next enqueue targets 3. Once the schedule reaches Tile.MAXIMUM_CULTIVATION_LEVEL,
        /// further enqueues throw. Other slot types throw NotImplementedException.
        /// </summary>
        public void Enqueue(SlotType slotType, Tile targetTile)
        {
            switch (slotType)
            {
                case SlotType.Cultivation:
                    {
                        var tileCurrentCultivationLevel = targetTile.ScheduledForCultivationUpToLevel;
                        if (tileCurrentCultivationLevel >= Tile.MAXIMUM_CULTIVATION_LEVEL) throw new InvalidOperationException("You cannot enqueue cultivation of a tile already scheduled to be maximally cultivated.");
                        Queue.Add(new EnqueuedItem(slotType, targetTile, tileCurrentCultivationLevel + 1, tileCurrentCultivationLevel + 1));
                        targetTile.ScheduledForCultivationUpToLevel++;
                    }
                    break;
                default:
                    throw new NotImplementedException("This slot type cannot be enqueued with this overload.");
            }
            ImprovedGame.SessionInProgress.SetEndOfTurnWarningIfAppropriate();
        }

        /// <summary>
        /// Shows a toast and stops if the building is already built or under construction.
        /// Otherwise it charges MoneyToBuild to the treasury at once and queues an item lasting
        /// TimeToBuild turns. Affordability is tested by CanBeginToConstruct, not here.
        /// </summary>
        public void Enqueue(SlotType slotType, BuildingID buildingID)
        {
            switch (slotType)
            {
                case SlotType.Construction:
                    if (Buildings[buildingID].Constructed || Buildings[buildingID].InConstruction)
                    {
                        Root.SendToast("That building is already (being) constructed.", null, 5f, GUIIcon.Error);
                        return;
                    }
                    var template = Buildings[buildingID].Template;
                    var moneyToBuild = template.MoneyToBuild;
                    var turnsToBuild = template.TimeToBuild;

                    ImprovedGame.SessionInProgress.RoyalTreasury -= moneyToBuild;

                    // ExplorerPony is never flagged as in construction, so the guard above does
                    // not stop it being queued again.
                    if (buildingID != BuildingID.ExplorerPony) Buildings[buildingID].InConstruction = true;
                    if (GameOptions.InsertBuildingsAtBeginningOfQueue)
                    {
                        Queue.Insert(0, new EnqueuedItem(SlotType.Construction, buildingID, turnsToBuild));
                    }
                    else
                    {
                        Queue.Add(new EnqueuedItem(SlotType.Construction, buildingID, turnsToBuild));
                    }
                    break;
                default:
                    throw new NotImplementedException("This slot type cannot be enqueued with this overload.");
            }
            ImprovedGame.SessionInProgress.SetEndOfTurnWarningIfAppropriate();
        }

        /// <summary>
        /// Matches on TargetTile alone and removes only the first match in queue order. The return
        /// right after Dequeue is needed because Dequeue removes from Queue, and carrying on the
        /// foreach over the changed list would throw.
        /// </summary>
        internal void DequeueFirstCultivationOf(Tile tile)
        {
            foreach (var item in Queue)
            {
                if (item.TargetTile == tile)
                {
                    Dequeue(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Undoes what Enqueue did for the item's type. Cultivation lowers the tile's scheduled
        /// level by one and passes that reduced level to every later cultivation item on the same
        /// tile. Construction refunds MoneyToBuild and clears the in-construction flag, except for
        /// ExplorerPony, which never had it set. The item is removed only at the end, so IndexOf
        /// still finds it.
        /// </summary>
        public void Dequeue(EnqueuedItem itemToRemoveFromQueue)
        {
            if (itemToRemoveFromQueue.Type == SlotType.Cultivation)
            {
                var levelToCultivate = itemToRemoveFromQueue.TargetTile.ScheduledForCultivationUpToLevel - 1;
                itemToRemoveFromQueue.TargetTile.ScheduledForCultivationUpToLevel = levelToCultivate;
                for (int i = Queue.IndexOf(itemToRemoveFromQueue) + 1; i < Queue.Count; i++)
                {
                    var item = Queue[i];
                    if (item.Type == SlotType.Cultivation && item.TargetTile == itemToRemoveFromQueue.TargetTile)
                    {
                        item.ChangeCultivationLevel(levelToCultivate);
                    }
                }

            }
            if (itemToRemoveFromQueue.Type == SlotType.Construction)
            {
                ImprovedGame.SessionInProgress.RoyalTreasury += Buildings[itemToRemoveFromQueue.TargetBuilding].Template.MoneyToBuild;
                if (itemToRemoveFromQueue.TargetBuilding != BuildingID.ExplorerPony) Buildings[itemToRemoveFromQueue.TargetBuilding].InConstruction = false;
            }
            Queue.Remove(itemToRemoveFromQueue);
            ImprovedGame.SessionInProgress.SetEndOfTurnWarningIfAppropriate();
        }

        /// <summary>
        /// All of these must hold: the building is not built and not under construction, the
        /// friendship level meets the template's requirement, the treasury covers the cost, and for
        /// ExplorerPony the Explorers feat is unlocked.
        /// </summary>
        public bool CanBeginToConstruct(BuildingID buildingID)
        {
            return
                !Buildings[buildingID].Constructed &&
                !Buildings[buildingID].InConstruction &&
                this.FriendshipLevel >= Buildings[buildingID].Template.FriendshipLevelRequired &&
                ImprovedGame.SessionInProgress.RoyalTreasury >= Buildings[buildingID].Template.MoneyToBuild &&
                (buildingID != BuildingID.ExplorerPony || ImprovedGame.SessionInProgress.Feats[Feat.Explorers]);
        }

        /// <summary>
        /// Returns a fixed text for each listed TownID, and a generic fallback string for any other
        /// ID.
        /// </summary>
        internal string GetForeignGreeting()
        {
            switch (ID)
            {
                case TownID.PONYVILLE:
                    return "You somehow broke the game. It is not possible to lose your starting town.";
                case TownID.TROTTINGHAM:
                    return "Hail, Princess Sparkle! We will gladly submit ourselves to your rule if you provide us with 25 000 bits we need to repair our old schoolhouse. Just click the button here to begin the acquisition process.";
                case TownID.CANTERLOT:
                    return "I am Princess Celestia of Equestria and Canterlot is the capital of our country. With Princess Luna, we have ruled it for over a thousand years so we only too well recognize the need for another to take over. You will be our successor, Princess Sparkle. But first, you must prove you are worthy by giving me a large amount of bits and also by attaining sufficient Princess Level.";
                case TownID.TerresGelees:
                    return "My name is Flash Freeze and I am administrator of the Terres gelées. We are very few, but very happy. If only we could feed our stomachs with the love in our hearts.";
                case TownID.DetrotCity:
                    return "The Elected Body of Representatives of Detrot City will duly consider your bid for presidency of our town. We must note, however, that you could greatly speed up this democratic process by giving an appropriate bribe.";
                case TownID.NeighOrleans:
                    return "I am Sunflower Seed, administrator of Neigh Orleans. We have been struck by a disaster recently, our food reserves run low and ponies steal what little we have from each other. We desperately seek your help. Bring us money for food and bring us teachers of harmony.";
                case TownID.LasPegasus:
                    return "Halt, ambassador! I am Winter Leaf of Las Pegasus Chiefs of Staff. Know that we will never abandon Celestia and never accept you as our Princess - unless you demonstrate your loyalty to Her Highness is as high as ours.";
                case TownID.Hoofington:
                    return "I am the Great and Powerful Trixie, administrator of Hoofington! And I bow to you, Twilight, for you are twice the magician I am. A simple token of your Friendship would be enough to sway Trixie to give you her town.";
                case TownID.Seaddle:
                    return "Thou art brave to come before us, ambassador of Sparkle. Yet forasmuch as we respect thy Princess, we cannot bow to somepony of such inferior standing. Methings thou hath wasted thy journey.";
                case TownID.DISCORDIA:
                    return "Why, hello, Twilight. So nice of you to come here. You know, these invading draconequi have already invited me to join in their Chaos and I'm very, very tempted. But you know, I like you and if you convince Fluttershy and some of her friends to come live here for a while, I think I'm going to save Equestria this time around. Discord.";
                default:
                    return "TODO - no description yet";
            }
        }

        /// <summary>
        /// Lowest stock among all elements; the export screen uses it as the most a Friendship
        /// bearer can carry. It returns Int32.MaxValue when Elements is empty.
        /// </summary>
        public int MinimalElementAmount
        {
            get
            {
                int minimal = Int32.MaxValue;
                foreach (var element in Elements)
                {
                    if (element.Value < minimal) minimal = element.Value;
                }
                return minimal;
            }
        }

        /// <summary>
        /// True when any merge requirement is still unmet and either its element matches or the
        /// pony bears Friendship, which counts toward every element.
        /// </summary>
        internal bool AcquisitionStillRequires(Elements elements)
        {
            foreach (var requirement in AcquisitionRequirements)
            {
                if (requirement.Type == AcquisitionRequirementType.MergeElement && requirement.Given < requirement.Value)
                {
                    if (elements == PrincessCivilization.Elements.Friendship || elements == requirement.Element)
                        return true;

                }
            }
            return false;
        }

        /// <summary>
        /// The pony is merged first, then her ElementAmount is credited to each matching merge
        /// requirement; a Friendship bearer credits all of them. Example: a requirement of 50 with
        /// 40 given receives a Friendship bearer carrying 20, reaches 60, and RequirementMet
        /// becomes true. Credit is still added to requirements already met, and the flag is never
        /// cleared here.
        /// </summary>
        internal void AcquisitionMergePony(Session session, Pony pony)
        {
            session.MergePonyToTown(pony, this);

            foreach (var requirement in AcquisitionRequirements)
            {
                if (requirement.Type == AcquisitionRequirementType.MergeElement)
                {
                    if (pony.ElementWorn == PrincessCivilization.Elements.Friendship)
                        requirement.Given += pony.ElementAmount;
                    else if (pony.ElementWorn == requirement.Element)
                        requirement.Given += pony.ElementAmount;

                    if (requirement.Given >= requirement.Value)
                        requirement.RequirementMet = true;

                }
            }
        }
    }
}
