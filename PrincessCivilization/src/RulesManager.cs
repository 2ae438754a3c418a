/*
 * Applies the game's rules to one shared Session: ending a turn, quest actions and checks,
 * festival rewards, feats, friendship problems, spawning ponies and moving ponies. Every method
 * changes Session directly, and player-facing notices go into Session.Events through
 * TriggerInterventionEvent. EndTurn runs a fixed sequence: it advances time, quest timers and
 * tips, then applies periodic virtue bonuses, queue progress, tile yields, population and building
 * output, pony refresh, event timers, random events, quest checks and fog, and finally autosaves.
 * Element gains go through GenerateElement, which also keeps two quest counters up to date. Many
 * calls go through Session.Rules rather than this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Auxiliary;
using System.Reflection;
using System.Diagnostics;
using Cother;
namespace PrincessCivilization{
/// <summary>
/// The Serializable attribute lets serializers that honour it write this object along with the
/// Session it references.
/// </summary>
[Serializable()]
public class RulesManager
{
/// <summary>
/// Meadow income is this constant times the tile's cultivation level times the owning town's
/// population level; for example, a level-2 meadow in a population-level-4 town yields 100 * 2 * 4
/// = 800 per turn.
/// </summary>
const int MEADOW_MONEY_PER_LEVEL_PER_POPULATION_PER_TURN = 100;
/// <summary>
/// Forest income ignores population: a level-3 forest yields 1000 * 3 = 3000 per turn.
/// </summary>
const int FOREST_MONEY_PER_LEVEL_PER_TURN = 1000;
const int ELEMENT_ELEMENT_PER_LEVEL_PER_TURN = 1;

/// <summary>
/// The game state that every rule reads and changes; the constructor sets it.
/// </summary>
public Session Session;

public RulesManager(Session session)
{
    Session = session;
}

/// <summary>
/// Marks the 2x2 town footprint whose top-left corner is given as Visible. Coordinates are used
/// without a TileExists check, so the tiles at X+1 and Y+1 must lie on the map.
/// </summary>
void RevealTilesInsideTown(Tile townTopLeftCorner)
{
    townTopLeftCorner.ShroudLevel = ShroudLevel.Visible;
    for (int i = townTopLeftCorner.Coordinates.X; i <= townTopLeftCorner.Coordinates.X + 1; i++)
    {
        for (int j = townTopLeftCorner.Coordinates.Y; j <= townTopLeftCorner.Coordinates.Y + 1; j++)
        {
            Session.Map[i, j].ShroudLevel = ShroudLevel.Visible;
        }
    }
}

/// <summary>
/// Reveals a 6x6 square from X-2 to X+3 and from Y-2 to Y+3, which is the 2x2 town plus a two-tile
/// ring. For a corner at (0,0), only columns and rows 0 to 3 pass TileExists.
/// </summary>
public void RevealTilesAroundTown(Tile townTopLeftCorner)
{
    townTopLeftCorner.ShroudLevel = ShroudLevel.Visible;
    for (int i = townTopLeftCorner.Coordinates.X - 2; i <= townTopLeftCorner.Coordinates.X + 3; i++)
    {
        for (int j = townTopLeftCorner.Coordinates.Y - 2; j <= townTopLeftCorner.Coordinates.Y + 3; j++)
        {
            if (Session.TileExists(i,j))
                Session.Map[i, j].ShroudLevel = ShroudLevel.Visible;
        }
    }
}

/// <summary>
/// Runs the actions in list order, so a ChangeDescription placed before a TaskCompletion changes
/// the description that the completion letter shows. An unknown action ID throws and skips every
/// action after it.
/// </summary>
internal void ExecuteQuestActions(Quest quest, List<QuestAction> list)
{
// Used only by the TaskCompletion branch.
Letter letter;
    foreach (var action in list)
    {
        switch (action.ID)
        {
            case QuestActionID.Letter:
                {
                // A plain Letter action is shown only as an event and, unlike a task completion,
                // is not stored in Session.Letters.
                var let = new Letter(action.Caption, action.Sentence);
                TriggerInterventionEvent(new LetterEvent("Letter", let));
                break;
                }
            case QuestActionID.ChangeDescription:
                quest.ShortDescription = action.Sentence;
                break;
            case QuestActionID.UnlockChapter:
                // IntegerValue is passed on as the chapter number to unlock.
                TriggerInterventionEvent(new NextChapterEvent(action.IntegerValue));
                break;
            case QuestActionID.StartQuest:
                    Session.StartQuest(action.QuestToStart);
                break;
            case QuestActionID.TaskCompletion:
{
    // Builds a header from the quest's name, its current short description and its OnComplete
    // entries. Only XP and Money entries are listed; other kinds are skipped. Nothing here grants
    // the rewards; those are separate XP and Money actions.
    string s = action.Sentence;
    string header = "";
    header += "[Quest Completed: " + quest.Name + "]" + Environment.NewLine;
    header += "[Description: " + quest.ShortDescription + "]" + Environment.NewLine;
    foreach (var a in quest.OnComplete)
    {
        switch (a.ID)
        {
            case QuestActionID.XP:
                header += "[Princess XP: +" + a.IntegerValue + "]" + Environment.NewLine;
                break;
            case QuestActionID.Money:
                header += "[Treasury: ";
                header += Version.WithPlus(a.IntegerValue) + "]" + Environment.NewLine;
                break;
        }
    }
    // A blank line separates the header from the action's own text.
    s = header + Environment.NewLine + s;
    letter = new Letter(action.Caption, s);

    // AddFirst puts the newest completion letter at the head of the stored letters before the
    // event is raised.
    Session.Letters.AddFirst(letter);
    TriggerInterventionEvent(new LetterEvent("Task Completion", letter));
}
break;
            case QuestActionID.XP:
                // Goes through GainXP, so the Study feat bonus and the level-up check both apply.
                Session.Rules.GainXP(action.IntegerValue);
                break;
            case QuestActionID.Money:
                // Money is added unchanged; a negative amount reduces the treasury.
                Session.Rules.GainRoyalTreasury(action.IntegerValue);
                break;
            case QuestActionID.Line:
            // An empty LineSoundFile stays empty, which means no audio; otherwise the name becomes
            // "Audio/va/<name>.mp3".
            Session.Lines.Enqueue(new Line(action.Speaker, action.Sentence, action.AssociatedQuest, action.LineID, action.ClickThroughable, (action.LineSoundFile == "" ? "" : "Audio/va/" + action.LineSoundFile + ".mp3")));break;
            case QuestActionID.Debug:
                {
                Root.SendToast(action.Sentence, null, 5f, GUIIcon.Information);
                }
                break;
            default:
                throw new Exception("This action cannot be handled. It was forgotten to be programmed in.");
        }
    }
}

    /// <summary>
    /// Adds the amount with no bounds check, so a negative amount can take the treasury down.
    /// </summary>
    void GainRoyalTreasury(int amount)
    {
        Session.RoyalTreasury += amount;
    }

    /// <summary>
    /// With the Study feat, XP is scaled by 1.2 and truncated: 25 becomes 30, and 7 becomes 8
    /// because 8.4 truncates to 8.
    /// </summary>
    public void GainXP(int amount)
    {
        if (Session.Feats[Feat.Study]) amount = (int)(amount * 1.2f);
        Session.PrincessXP += amount;
        // The threshold is checked once per call, so one gain can raise the power level by at most
        // one step; PrincessXP itself is not reduced here.
        if (Session.PrincessXP >= Session.PrincessXPToLevelUp) IncreasePrincessPowerLevel();
    }

    /// <summary>
    /// Raises the power level by one, queues the sound effect behind any already playing, and
    /// attaches the notice to Ponyville.
    /// </summary>
    private void IncreasePrincessPowerLevel()
    {
        Session.PrincessPowerLevel++;
        SFX.PlaySFX(SoundEffect.PrincessPowerIncreased, PlaybackDelay.Enqueue);
        Session.Rules.TriggerInterventionEvent(
            new TownNoticeEvent(Session.GetTownById(TownID.PONYVILLE), "Your Princess Power increased!"));
    }

    public void EndTurn()
    {
        // Time is advanced first, so GiveTips and the modulo checks below read the turn number as
        // it stands after this call.
        Session.AdvanceTimeToNextMonth();
        Session.AdvanceQuestTimers();
        GiveTips(Session.CurrentTurnNumber, Session.TurnsSinceChapter2);

        // Runs every 24th turn. Each high virtue turns into a bonus for every player-owned town.
        if (Session.CurrentTurnNumber % 24 == 0)
        {
            foreach (var virtue in Session.HighVirtues)
            {
                // The bonus is the clamped virtue minus 50.
                int bonus = Cother.ExtensionLibrary.Clamp(virtue.Value,50,60) - 50;
                switch (virtue.Key)
                {
                    case HighVirtue.Compassion:
                        AllTownsGainElement(Elements.Kindness,bonus);
                        break;
                    case HighVirtue.Devotion:
                        AllTownsGainElement(Elements.Loyalty,bonus);
                        break;
                    case HighVirtue.Charity:
                        AllTownsGainElement(Elements.Generosity,bonus);
                        break;
                    case HighVirtue.Integrity:
                        AllTownsGainElement(Elements.Honesty,bonus);
                        break;
                    case HighVirtue.Optimism:
                        AllTownsGainElement(Elements.Laughter,bonus);
                        break;
                    case HighVirtue.Leadership:
                        // Leadership gives population points instead of elements.
                        foreach (var town in Session.Towns) {if (town.PlayerOwned) GeneratePopulation(town,bonus);}
                        break;
                }
            }
        }
        //Step 1: The current queued item progresses
        foreach (Town town in Session.Towns)
        {
            // Only the item at the head of each queue progresses; the rest wait until it is
            // resolved and removed.
            if (town.Queue.Count > 0)
            {
                var firstItem = town.Queue[0];
                firstItem.TurnsSpent++;
                if(firstItem.TurnsRemaining==0)
                {
                    //Resolve completed item
                    this.ResolveEnqueuedItem(town, firstItem);
                    //Remove it from queue
                    town.Queue.RemoveAt(0);
                }
            }
            // Warns for player-owned towns with an empty queue, including one that just emptied
            // this turn, unless the town opted out of the warning.
            if (town.PlayerOwned && town.Queue.Count == 0 && !town.DoNotWarnIfQueueIsEmpty)
            {
                this.TriggerInterventionEvent(new TownNoticeEvent(town,"Queue is empty!"));
            }
        }

        //Step 2: Generate elements & money & XP
        {
            // Scans the whole map, and every cultivated tile credits its ControllingTown. Money
            // still lands in the single shared treasury.
            for (int x = 0; x < Session.MapWidth; x++)
            {
            for (int y = 0; y < Session.MapHeight; y++)
            {
                Tile tile = Session.Map[x,y];
                if (tile.IsCultivated)
                {
                    switch (tile.Type)
                    {
                        case TileType.Meadow:
                            // Because this uses the population level as it stands before Step 3
                            // runs, growth this turn pays out from next turn on.
                            GenerateMoney(tile.ControllingTown,MEADOW_MONEY_PER_LEVEL_PER_POPULATION_PER_TURN * tile.CultivationLevel * tile.ControllingTown.PopulationLevel);
                            // Industrialization adds a flat 500 for every cultivated meadow or
                            // forest, whatever its level.
                            if (Session.Feats[Feat.Industrialization]) GenerateMoney(tile.ControllingTown, 500);
                            break;
                        case TileType.Forest:
                            GenerateMoney(tile.ControllingTown,FOREST_MONEY_PER_LEVEL_PER_TURN * tile.CultivationLevel);
                            if (Session.Feats[Feat.Industrialization]) GenerateMoney(tile.ControllingTown, 500);
                        break;
                        case TileType.Element:
                            // Element tiles yield their cultivation level. Urbanization doubles
                            // the yield below friendship level 6, and Greater Urbanization doubles
                            // it below 9. With both feats, a level-3 tile in a friendship-5 town
                            // yields 3 * 2 * 2 = 12.
                            int quantity = tile.CultivationLevel;
                            if (Session.Feats[Feat.Urbanization] && tile.ControllingTown.FriendshipLevel < 6)
                            {
                                quantity = quantity * 2;
                            }
                            if (Session.Feats[Feat.GreaterUrbanization] && tile.ControllingTown.FriendshipLevel < 9)
                            {
                                quantity = quantity * 2;
                            }
                            GenerateElement(tile.ControllingTown, tile.Element, quantity);
                            break;
                        default:
                            // Any other cultivated tile type throws, which stops the rest of
                            // EndTurn, autosave included.
                            throw new Exception("This tile cannot be cultivated.");
                    }
                }
            }
            }
        }
        //Step 3: Generate population
        {
            // Collects the friendship levels of player-owned towns, which are paid out as XP after
            // the loop.
            int sum=0;
            foreach (Town town in Session.Towns)
            {
                if (town.PlayerOwned)
                {
                    // The base growth is 1 level above population 10, 2 from 4 to 10, and 3 at 3
                    // or below; each Urbanization feat then doubles it under its own cap. A
                    // population-7 town with both feats gets 2 * 2 = 4, because only the below-9
                    // doubling applies.
                    int levels = 1;
                    if (town.PopulationLevel <= 10) levels = 2;
                    if (town.PopulationLevel <= 3) levels = 3;
                    if (Session.Feats[Feat.Urbanization] && town.PopulationLevel < 6)
                    {
                        levels = levels * 2;
                    }
                    if (Session.Feats[Feat.GreaterUrbanization] && town.PopulationLevel < 9)
                    {
                        levels = levels * 2;
                    }
                    GeneratePopulation(town,levels);
                }
                // The friendship level is read before this town's buildings add their elements, so
                // building output counts toward XP only from next turn.
                if (town.PlayerOwned) sum += town.FriendshipLevel;
                if (town.PlayerOwned)
                    foreach (var building in town.Buildings)
                    { 
                        // Each constructed element building adds 3 of its element every turn.
                        if (building.Value.Constructed)
                        {
                            switch (building.Key)
                            {
                                case BuildingID.Generosity:
                                    GenerateElement(town,Elements.Generosity,3);
                                    break;
                                case BuildingID.Honesty:
                                    GenerateElement(town, Elements.Honesty, 3);
                                    break;
                                case BuildingID.Kindness:
                                    GenerateElement(town, Elements.Kindness, 3);
                                    break;
                                case BuildingID.Laughter:
                                    GenerateElement(town, Elements.Laughter, 3);
                                    break;
                                case BuildingID.Loyalty:
                                    GenerateElement(town, Elements.Loyalty, 3);
                                    break;
                            }
                        }
                    }
            }
            // Goes through GainXP, so Study scaling and the level-up check apply to the friendship
            // total as well.
            GainXP(sum);
        }


        //Step 4: Refresh explorers
        foreach (var pony in Session.Ponies) { pony.MovementEnergy = Pony.MAXIMUM_ENERGY; pony.Fresh = true; }

        //Step 5: Advance event timers
        foreach (var e in Session.Events) { if (e is TimedEvent) (e as TimedEvent).TurnsUntilExpiration--; }

        // When random events are disabled, friendship problems and festival scheduling are both
        // skipped for this turn.
        if (!Session.FunctionsDisabled[Function.RandomEventsHappening])
        {
            //Step 6: Trigger friendship problems
            if (Session.CurrentTurnNumber % 12 == 0)
            {
                // A new friendship problem is drawn every 12th turn.
                TriggerFriendshipProblem();
            }

            //Step 7: Trigger festivals
            foreach (var festival in Festival.AllFestivals)
            {
                // Each festival decides for itself whether to schedule now; a scheduled festival
                // is added as an event for its nearest date.
                if (festival.ShouldEventSchedulingTriggerNow(Session.CurrentTurnNumber, Session))
                    Session.Events.Add(new SchedulingEvent(Session, festival.Instantiate(festival.GetNearestDate(Session.CurrentTurnNumber))));
            }
        }

        //Step 8: Check quest completion
        Session.Rules.Quests_VerifyCompletion();

        //Step 9: Advance fog
        {
            // Foggy tiles count down RevealFullyAfter, which BeginMovementToAdjacent sets to 5,
            // and become Visible at 0 or below, so a tile turns foggy and clears five turns later.
            for (int x = 0; x < Session.MapWidth; x++)
            {
                for (int y = 0; y < Session.MapHeight; y++)
                {
                    if (Session.Map[x,y].ShroudLevel == ShroudLevel.Foggy)
                    {
                        Session.Map[x, y].RevealFullyAfter--;
                        if (Session.Map[x, y].RevealFullyAfter <= 0)
                        {
                            Session.Map[x, y].ShroudLevel = ShroudLevel.Visible;
                        }
                    }
                }
            }
            // The end-of-turn warning is refreshed before saving, so the saved state includes it.
            Session.SetEndOfTurnWarningIfAppropriate();
            // Two rotating autosave slots are used. An empty slot is filled first; otherwise the
            // slot with the older RealTime is overwritten. If slot 0 was saved earlier than slot
            // 1, slot 0 is reused.
            Session autosave0 = SaveLoad.LoadSession<Session>(0), autosave1 = SaveLoad.LoadSession<Session>(1);
            int slot;
            if (autosave0 == null) slot = 0;
            else if (autosave1 == null) slot = 1;
            else if (autosave0.RealTime < autosave1.RealTime) slot = 0;
            else slot = 1;
            // Stamping the time before saving makes this save count as the newest in the next
            // comparison.
            Session.RealTime = DateTime.Now;
            // Returns on success; a failed save falls through to the error toast.
            if (SaveLoad.SaveSession(Session, slot)) return;
            Root.SendToast("Failed to autosave game. Saving manually will probably crash game and generate error report.", Color.DarkRed, 5f, GUIIcon.Error);
        }
    }

    /// <summary>
    /// Only player-owned towns gain the element.
    /// </summary>
    private void AllTownsGainElement(Elements elements, int value)
    {
        foreach (Town t in Session.Towns) if (t.PlayerOwned) this.GenerateElement(t, elements, value);
    }

    private void DraconequusStartOfTurn(Pony draconequus)
    {
        Root.SendToast("TODO: Moving draconequus " + draconequus.Name, null, 5f, GUIIcon.None);
    }

    /// <summary>
    /// Shows at most one tip per turn. A match in the chapter-2 switch replaces a match in the turn
    /// switch, and the turn-20 tip appears only if the Explorers feat is still missing.
    /// </summary>
    private void GiveTips(int currentTurn, int sinceChapter2)
    {
        Letter let=null;
        switch (currentTurn)
        {
            case 10:
                let = new Letter("Various gameplay tips", "You can view various gameplay tips from the appropriate page in the Manual.");
                break;
            case 20:
                if (!Session.Feats[Feat.Explorers])
                {
                    let = new Letter("You are falling behind schedule!", "The game developer humbly suggests you acquire the 'Explorer Ponies' feat right now by clicking the 'Feats' button in the right bar. Then immediately train an explorer from the 'Buildings' menu of Ponyville.");
                }
                break;
            case 25:
                let = new Letter("Right-clicking dismisses event", "If you right-click an event bubble, it will be dismissed and will disappear from the screen. Some events, such as Festivals and Friendship Problems, cannot be dismissed, however.");
                break;
            case 30:
                let = new Letter("Tooltip Bar", "Whenever you hold your mouse over a button or anything, information about it displayed in the small bar to the bottom of the screen. Sometimes, there are even keyboard shortcuts.");
                break;
            case 35:
                let = new Letter("Autosave", "The game automatically saves your progress each turn. You can reload these autosaves from the first two slots in the Load Game menu.");
                break;
            case 40:
                let = new Letter("Quicksaving", "You may press F5 at any time to quickly save your progress. To reload a quicksave, use the Load menu.");
                break;
            case 55:
                let = new Letter("Sorted Towns", "In the Towns menu, you may sort your towns by the number of each element they have. This is very useful when you want to know what town to export an element from and what town needs which element.");
                break;
            case 65:
                let = new Letter("Money is spent on Buildings and Feats", "Keep in mind that money can buy you both Buildings and Feats. Both of these are necessary in a good kingdom.");
                break;
            case 45:
                let = new Letter("Idle Explorer", "You can quickly select an Idle Explorer or Bearer by clicking the flag icon at the topleft corner of the screen or pressing [Tab] for explorer or [Shift+Tab] for an idle element bearer.");
                break;
        }
        // This switch runs second, so it wins when both switches match.
        switch (sinceChapter2)
        {
            case 5:
                let = new Letter("Exporting Elements", "It is possible to freely move elements from one town to another. This is called \"Exporting Elements\". First, you must acquire the appropriate Princess Feat, then you may export elements from your town. Element Bearers will spawn adjacent to this town - you may then move them to other towns as you see fit and merge them with that town.\n\nThis information is also available in the Manual.");                
                break;
            case 25:
                let = new Letter("Extracting Elements", "Did you know that Element Auras located outside town municipalities are also useful? If you move an explorer pony on an element tile that belongs to no town, she may \"extract\" that element and thereby transform into an element bearer of 50 of these elements. This is a fast way of getting lots of elements into your towns.");                
                break;
            case 38:
                let = new Letter("Foggy tiles get known automatically", "Whenever you move an explorer near the frontier of unexplored land, some tiles turn \"foggy\", i.e. they are not completely black but still not totally visible. These tiles still take long to go through but the good news is, that five turns after you discover them, they will automatically fully reveal themselves.");
                break;
        }

        if (let!=null)
        {
            TriggerInterventionEvent(new LetterEvent("Gameplay Tip", let));
        }
    }


    /// <summary>
    /// Works in two passes. The first updates progress counters on incomplete quests; the second
    /// compares them with their targets and completes quests.
    /// </summary>
    public void Quests_VerifyCompletion()
    {
        foreach (var quest in Session.Quests)
        {
            //Quest progress bars
            if (!quest.Completed)
            {
                switch (quest.ID)
                {
                    case QuestID.Chapter1_ToBeGreatAndpowerful:
                        // Progress is the number of feats acquired so far.
                        quest.QuestIntegerCompletedValue = Session.Feats.Count(kvp=>kvp.Value==true);
                        break;


                    case QuestID.Chapter3_Endgame_TheHighestLevelAlicorn:
                        quest.QuestIntegerCompletedValue = Session.PrincessPowerLevel;
                        break;
                    case QuestID.Chapter3_AvatarOfCompassion:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Compassion];
                        break;
                    case QuestID.Chapter3_AvatarOfDevotion:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Devotion];
                        break;
                    case QuestID.Chapter3_AvatarOfCharity:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Charity];
                        break;
                    case QuestID.Chapter3_AvatarOfIntegrity:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Integrity];
                        break;
                    case QuestID.Chapter3_AvatarOfLeadership:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Leadership];
                        break;
                    case QuestID.Chapter3_AvatarOfOptimism:
                        quest.QuestIntegerCompletedValue = Session.HighVirtues[HighVirtue.Optimism];
                        break;
                    case QuestID.Chapter1_ChortleAtTheKooky:
                        // Mirrors Ponyville's Laughter count, as GenerateElement also does.
                        quest.QuestIntegerCompletedValue = this.Session.GetTownById(TownID.PONYVILLE).Elements[Elements.Laughter];
                        break;
                    case QuestID.Chapter1_BoldlyGoWhereNoponyHasGoneBefore:
                        // Each flag is set only once, checked through FlagsReceived.
                        if (!quest.FlagsReceived.Contains("EXPLORERS_FEAT_ACQUIRED") && Session.Feats[Feat.Explorers])
                            Session.QuestReachFlag(quest,"EXPLORERS_FEAT_ACQUIRED");
                        if (!quest.FlagsReceived.Contains("EXPLORER_PONY_TRAINED"))
                        {
                            var exp = Session.Ponies.Find(p => p.Explorer);
                            if (exp!=null)
                                Session.QuestReachFlag(quest, "EXPLORER_PONY_TRAINED");
                        }
                        break;
                    case QuestID.Chapter2_WideWideWorldOfEquestria:
                    case QuestID.Chapter2_WeWillNeverStopTheJourney:
                        // Both quests measure the number of player-owned towns.
                        quest.QuestIntegerCompletedValue = this.Session.Towns.Where(t => t.PlayerOwned).Count();
                        break;
                    case QuestID.Chapter2_Fluttershy:
                        // Counts player-owned towns holding at least 150 Kindness.
                        quest.QuestIntegerCompletedValue = this.Session.Towns.Where(t => t.PlayerOwned && t.Elements[Elements.Kindness]>=150).Count();
                        break;
                    case QuestID.Chapter2_RainbowDash:
                        // Reset to zero, then recounted as the number of cultivated Loyalty
                        // element tiles anywhere on the map.
                        quest.QuestIntegerCompletedValue = 0;
                        for (int x = 0; x < this.Session.MapWidth; x++)
                        {
                        for (int y = 0; y < this.Session.MapHeight; y++)
                        {
                            Tile tile = this.Session.Map[x, y];
                            if (tile.Type == TileType.Element && tile.Element == Elements.Loyalty && tile.IsCultivated)
                                quest.QuestIntegerCompletedValue++;
                        }
                        }
                        break;
                    case QuestID.Chapter2_PinkiePie:
                        // Counts the festivals that the current feats allow.
                        quest.QuestIntegerCompletedValue = Festival.AllFestivals.Count(f=>f.IsPermittedByFeat(Session));
                        break;
                }
            }
        }
        // An indexed backward loop, not foreach, so no enumerator is held over Session.Quests
        // while CompleteQuest runs.
        for (int i = Session.Quests.Count - 1; i >= 0; i--)
        {
            Quest quest = Session.Quests[i];
            if (!quest.Completed)
            switch (quest.ID)
            {
                case QuestID.Chapter1_ToSeeHowYouMightGrow:
                    if (Session.PrincessPowerLevel >= 2) Session.CompleteQuest(quest);
                    break;
                case QuestID.Chapter1_ToBeGreatAndpowerful:
                // The ApplebuckSeason and Applejack counters are not set in the first pass;
                // ResolveEnqueuedItem and GenerateElement increase them.
                case QuestID.Chapter1_ApplebuckSeason:
                case QuestID.Chapter1_ChortleAtTheKooky:
                case QuestID.Chapter2_WideWideWorldOfEquestria:
                case QuestID.Chapter2_Applejack:
                case QuestID.Chapter2_Fluttershy:
                case QuestID.Chapter2_RainbowDash:
                case QuestID.Chapter2_Rarity:
                case QuestID.Chapter2_PinkiePie:
                case QuestID.Chapter2_WeWillNeverStopTheJourney:
                case QuestID.Chapter3_IKnowThatHumansExist:
                case QuestID.Chapter3_ToutesCesMerveilles:
                    if (quest.QuestIntegerCompletedValue >= quest.QuestIntegerMaximumValue)
                        Session.CompleteQuest(quest);
                    break;
                case QuestID.Chapter3_AvatarOfIntegrity:
                case QuestID.Chapter3_AvatarOfCharity:
                case QuestID.Chapter3_AvatarOfDevotion:
                case QuestID.Chapter3_AvatarOfLeadership:
                case QuestID.Chapter3_AvatarOfCompassion:
                case QuestID.Chapter3_AvatarOfOptimism:
                    if (quest.QuestIntegerCompletedValue >= quest.QuestIntegerMaximumValue)
                        Session.CompleteQuest(quest);
                    break;
                // Completes as soon as Trottingham is player-owned.
                case QuestID.Chapter1_ThinkOfTheChildren:
                    if (Session.GetTownById(TownID.TROTTINGHAM).PlayerOwned)
                    Session.CompleteQuest(quest);
                    break;
                case QuestID.Chapter2_TheChaosCapitalOfTheWorld:
                    {
                        // Discordia is discovered once its town tile is no longer Black.
                        // Completion needs population level 7 or more and friendship level 10 or
                        // more, and does not depend on the two flags.
                        Point p = this.Session.GetTownById(TownID.DISCORDIA).Coordinates;
                        Tile tile = this.Session.Map[p.X, p.Y];
                        if (tile.ShroudLevel != ShroudLevel.Black)
                            Session.QuestReachFlag(quest,"DISCORDIA_DISCOVERED");
                        if (this.Session.GetTownById(TownID.DISCORDIA).PlayerOwned)
                            Session.QuestReachFlag(quest, "DISCORDIA_UNDER_CONTROL");
                        if (this.Session.GetTownById(TownID.DISCORDIA).PopulationLevel >= 7 &&
                            this.Session.GetTownById(TownID.DISCORDIA).FriendshipLevel >= 10)
                            Session.CompleteQuest(quest);
                    }
                    break;
                case QuestID.Chapter3_Endgame_FriendshipIsMagic:
                    {
                        // Counts every town, not only player-owned ones. Max throws if there are
                        // no towns.
                        int townCount = Session.Towns.Count(town => town.FriendshipLevel >= 7);
                        int maxFriendship = Session.Towns.Max(town=>town.FriendshipLevel);
                        if (townCount >= 7 && maxFriendship >= 20)
                            Session.CompleteQuest(quest);
                        // Both endgame cases run this check, so chapter 4 is unlocked by whichever
                        // endgame quest finishes last.
                        if (Session.AreEndgameQuestsComplete()) TriggerInterventionEvent(new NextChapterEvent(4));
                        break;
                    }
                case QuestID.Chapter3_Endgame_TheHighestLevelAlicorn:
                    if (quest.QuestIntegerCompletedValue >= quest.QuestIntegerMaximumValue)
                        Session.CompleteQuest(quest);
                    if (Session.AreEndgameQuestsComplete()) TriggerInterventionEvent(new NextChapterEvent(4));
                    break;
            }
        }
    }

    #region Festivals
    /// <summary>
    /// Every reward goes to the town where the festival was scheduled.
    /// </summary>
    public void FestivalHappens(Festival festival)
    {
        foreach (var reward in festival.Rewards) this.ApplyReward(festival.ScheduledToHappenWhere,reward);

    }

    /// <summary>
    /// Sends one reward to its matching rule; an unknown reward type throws.
    /// </summary>
    private void ApplyReward(Town town, TownReward reward)
    {
        switch (reward.Type)
        {
            case TownRewardType.PopulationSurge:
                GeneratePopulation(town, reward.Amount);
                break;
            case TownRewardType.FriendshipSurge:
                FriendshipSurge(town, reward.Amount);
                break;
            case TownRewardType.TemporaryBuff:
                // For buffs, the reward's Amount is the buff's length in turns.
                GrantTemporaryBuff(town, reward.BuffTypeIfAny, reward.Amount);
                break;
            case TownRewardType.Element:
                GenerateElement(town, reward.Element, reward.Amount);
                break;
            case TownRewardType.Money:
                // This credits ImprovedGame.SessionInProgress rather than this.Session.
                ImprovedGame.SessionInProgress.RoyalTreasury += reward.Amount;
                break;
            case TownRewardType.Virtue:
                GainHighVirtue(reward.Virtue, reward.Amount);
                break;
            case TownRewardType.XP:
                GainXP(reward.Amount);
                break;
            default:
                throw new Exception("This reward cannot be applied.");
        }
    }

    /// <summary>
    /// Each call adds a new buff entry, so repeated grants of one type sit side by side in
    /// TemporaryBuffs.
    /// </summary>
    private void GrantTemporaryBuff(Town town, TemporaryBuffType temporaryBuffType,int turns)
    {
        TemporaryBuff buff = new TemporaryBuff(temporaryBuffType,turns);
        town.TemporaryBuffs.Add(buff);
    }
    #endregion

    /// <summary>
    /// Applies a finished queue item; any slot type other than cultivation or construction throws.
    /// </summary>
    private void ResolveEnqueuedItem(Town town, EnqueuedItem firstItem)
    {
        switch (firstItem.Type)
        {
            case SlotType.Cultivation:
                // The tile jumps straight to its target level instead of rising by one.
                firstItem.TargetTile.CultivationLevel = firstItem.TargetLevel;
                if (Session.StoryMode)
                {
                    // In story mode, each finished cultivation of a meadow or a Honesty element
                    // tile adds one to an unfinished Applebuck Season quest.
                    if (
                    firstItem.TargetTile.Type == TileType.Meadow ||
                    (firstItem.TargetTile.Type == TileType.Element && firstItem.TargetTile.Element==Elements.Honesty)
                    )
                    {
                        var applebuck = Session.Quests.Find(qc=>qc.ID==QuestID.Chapter1_ApplebuckSeason);
                        if (applebuck != null && !applebuck.Completed)
                        {
                        applebuck.QuestIntegerCompletedValue++;
                        }
                    }
                }
                // A one-time tip, shown the first time a cultivation leaves its town with no more
                // cultivable tiles; the flag keeps it from repeating.
                if (!Session.FullTilesTipGiven)
                {
                    bool anyNonCultivatedTiles = false;
                    // Scans the whole map to find any tile this town controls that could be
                    // cultivated but is not yet.
                    foreach (var tile in Session.Map)
                    {
                        if(tile.ControllingTown==town && tile.CanBeCultivated && !tile.IsCultivated)
                        {
                        anyNonCultivatedTiles = true;
                        break;
                        }
                                
                    }

                    if (!anyNonCultivatedTiles)
                    {
                        Session.FullTilesTipGiven = true;
                        Session.Rules.TriggerInterventionEvent(new LetterEvent("Gameplay Tip",new Letter("Prevent Towns from Blocking","The game will not allow you to end your turn if there is nothing in a town queue. Sometimes, when you cultivated all tiles near a town, you may wish to keep your money for feats or to pay for donations and not construct additional buildings. In that case, you may uncheck the \"Trigger Warning\" checkbox in the Buildings menu of that town. This will prevent the town from blocking your progress to the next turn.")));
                    }
                }
                break;
            case SlotType.Construction:
                switch (firstItem.TargetBuilding)
                {
                    case BuildingID.ExplorerPony:
                        // Training an explorer spawns a pony with no element instead of marking a
                        // building constructed.
                        SpawnPony(town, Elements.Null, 0);
                        break;
                    default:
                        town.Buildings[firstItem.TargetBuilding].Constructed = true;
                        //Any special behaviors that start happening now when it's built (a setting may already have applied before, though) should be implemented above this comment - InConstruction occurs after this section!
                        town.Buildings[firstItem.TargetBuilding].InConstruction = false;
                        break;
                }
            break;
            default:
                throw new NotImplementedException("This type of construction cannot be handled at this time.");
        }
    }

    /// <summary>
    /// Tries a fixed list of candidate tiles next to the town's coordinates in order and spawns on
    /// the first one that is walkable and unoccupied. If none qualifies, only a toast is shown.
    /// </summary>
    public void SpawnPony(Town town, Elements elementWorn, int elementAmount)
    {
        Tile[] neighbours = new Tile[]
        {
            this.Session.Map[town.Coordinates.X, town.Coordinates.Y-1],
            this.Session.Map[town.Coordinates.X+1, town.Coordinates.Y-1],
            this.Session.Map[town.Coordinates.X+2, town.Coordinates.Y],
            this.Session.Map[town.Coordinates.X+2, town.Coordinates.Y+1],
            this.Session.Map[town.Coordinates.X-1, town.Coordinates.Y],
            this.Session.Map[town.Coordinates.X-1, town.Coordinates.Y+1],
            this.Session.Map[town.Coordinates.X+1, town.Coordinates.Y+1],
            this.Session.Map[town.Coordinates.X, town.Coordinates.Y+1],
            this.Session.Map[town.Coordinates.X-1, town.Coordinates.Y-1],
            this.Session.Map[town.Coordinates.X-1, town.Coordinates.Y+2],
            this.Session.Map[town.Coordinates.X+2, town.Coordinates.Y-1],
            this.Session.Map[town.Coordinates.X+2, town.Coordinates.Y+2],
        };
        foreach (Tile tile in neighbours)
        {
            if (tile.Walkable && tile.Occupant == null)
            {
                this.SpawnAtCoordinates(elementWorn, elementAmount, tile);
                return;
            }
        }
        Root.SendToast(Version.i("A pony was not trained because of insufficient space in " + town.Name, "A unit was not created because of insufficient space near " + town.Name), null, 5f, GUIIcon.Warning);
    }

    private void SpawnDraconequus(Tile randomRock)
    {
        Tile[] neighbours = new Tile[]
        {
            this.Session.Map[randomRock.Coordinates.X-1, randomRock.Coordinates.Y-1],
            this.Session.Map[randomRock.Coordinates.X, randomRock.Coordinates.Y-1],
            this.Session.Map[randomRock.Coordinates.X+1, randomRock.Coordinates.Y-1],
            this.Session.Map[randomRock.Coordinates.X-1, randomRock.Coordinates.Y],
            this.Session.Map[randomRock.Coordinates.X+1, randomRock.Coordinates.Y],
            this.Session.Map[randomRock.Coordinates.X-1, randomRock.Coordinates.Y+1],
            this.Session.Map[randomRock.Coordinates.X, randomRock.Coordinates.Y+1],
            this.Session.Map[randomRock.Coordinates.X+1, randomRock.Coordinates.Y+1],
        };
        foreach (Tile tile in neighbours)
        {
            if (tile.Walkable && tile.Occupant == null)
            {
                Pony dr = new Pony(Pony.GetRandomDraconequusName(), Elements.Null, 0, Direction.Right, tile);
                dr.IsDraconequus = true;
                this.Session.Ponies.Add(dr);
                return;
            }
        }
        Root.SendToast("A draconequus was not spawned because of insufficient space near a meteorite.", null, 5f, GUIIcon.Warning);
    }

    /// <summary>
    /// The new pony starts Fresh with full movement energy, so it can act on the turn it appears.
    /// </summary>
    private void SpawnAtCoordinates(Elements elementWorn, int elementAmount, Tile tile)
    {
        Pony pony = new Pony
        (
            Pony.GetRandomPonyName(elementWorn),
            elementWorn,
            elementAmount,
            Direction.Right,
            tile
        );
        pony.Fresh = true;
        pony.MovementEnergy = Pony.MAXIMUM_ENERGY;
        Session.Ponies.Add(pony);
    }


    public void GenerateMoney(Town town,int amount)
    {
        this.Session.RoyalTreasury += amount;
    }

    /// <summary>
    /// Friendship is not stored as its own element: it adds the amount to each of the five basic
    /// elements, so Friendship 10 adds 10 to each, 50 in total.
    /// </summary>
    public void GenerateElement(Town town, Elements element, int amount)
    {
        int oldFriendship = town.FriendshipLevel;
        if (element==Elements.Friendship)
        {
            Elements[] list = {Elements.Generosity, Elements.Honesty, Elements.Kindness, Elements.Laughter, Elements.Loyalty};
            foreach (Elements e in list) town.Elements[e] += amount;
        }
        else
            town.Elements[element] += amount;
        int newFriendship = town.FriendshipLevel;

        // Keeps Chortle At The Kooky equal to Ponyville's Laughter count after every gain.
        var quest = Session.Quests.Find(q => q.ID == QuestID.Chapter1_ChortleAtTheKooky);
        if (quest != null)
        {
            if (town.ID == TownID.PONYVILLE)
                quest.QuestIntegerCompletedValue = town.Elements[Elements.Laughter];
        }
        var quest2 = Session.Quests.Find(q => q.ID == QuestID.Chapter2_Applejack);
        if (quest2 != null)
        {
            // Applejack counts Honesty gains from any town. Honesty added through the Friendship
            // branch does not count, because the element there is Friendship.
            if (element==Elements.Honesty)
            {
                quest2.QuestIntegerCompletedValue+=amount;
            }
        }
    }

    /// <summary>
    /// Adds raw population points; the change in population level is left to Town.
    /// </summary>
    public void GeneratePopulation(Town town, int amount)
    {
        town.PopulationPoints += amount;
    }

    /// <summary>
    /// With a preferred name, the named problem goes to a random player-owned town and is not
    /// recorded. Otherwise one pair of player-owned town and unrecorded problem is drawn at random.
    /// Any exception, such as having no player-owned towns or an unknown name, ends in an error
    /// toast instead of crashing.
    /// </summary>
    public void TriggerFriendshipProblem(string preferredname="")
    {
        try
        {
            if (preferredname!="")
            {
                var playerTowns=Session.Towns.Where(t=>t.PlayerOwned);
                Town targetTown = playerTowns.ToArray()[Session.RandomSeed.Next(0, playerTowns.Count())];
                var problem = FriendshipProblem.AllProblems.Find(fp => fp.Name == preferredname).Instantiate(targetTown);
                TriggerInterventionEvent(new FriendshipProblemEvent(problem));
                return;
            }
            // Builds every pairing of player-owned town and problem, in town-major order.
            var possibilities = from town in Session.Towns
                where town.PlayerOwned
                from problem in FriendshipProblem.AllProblems
                select new { town, problem };
            var filtered = from b in possibilities
                where !Session.ResolvedFriendshipProblems.Contains(b.problem.Name)
                select new { Town = b.town, Problem = b.problem };
            if (filtered.Count() > 0)
            {
                // Skip(k).First() takes the k-th pair. With 2 towns and 3 problems, a roll of 4
                // picks the second town with the second problem.
                var selected = filtered.Skip(Session.RandomSeed.Next(0, filtered.Count())).First();
                FriendshipProblem problem2 = selected.Problem.Instantiate(selected.Town);
                TriggerInterventionEvent(new FriendshipProblemEvent(problem2));
                // Once recorded, a problem's name blocks it for every town from then on.
                Session.ResolvedFriendshipProblems.Add(selected.Problem.Name);
            }
        }
        catch (Exception)
        {
            Root.SendToast("PROGRAMMING ERROR! Friendship problem could not be triggered.", null, 5f, GUIIcon.Error);
        }
    }

    /// <summary>
    /// All intervention events take this single path into Session.Events.
    /// </summary>
    public void TriggerInterventionEvent(IInterventionEvent interventionEvent)
    {
        Session.Events.Add(interventionEvent);
    }

    /// <summary>
    /// Tutorial script hooks: a line's LineID turns game functions on or off as the line is shown,
    /// and then the line's voice is played.
    /// </summary>
    public void LineIsBeingShownToPlayer(Line line)
    {
        switch (line.LineID)
        {
            case "ENABLELORE":
                Session.FunctionsDisabled[Function.LoreButton] = false;
                break;
            case "ENABLECULTIVATION":
                Session.FunctionsDisabled[Function.EnqueueCultivation] = false;
                break;
            case "ENABLEHIGHVIRTUES":
                Session.FunctionsDisabled[Function.HighVirtuesButton] = false;
                break;
            // Turn-3 tutorial: locks End Turn, forces the "I Harmed My Friend" problem, sets every
            // friendship problem event to expire after one turn, and adds a Summer Sun Celebration
            // that also expires after one turn, then refreshes the warning.
            case "TUTORIAL_TURN3BEGINS":
                {
                    Session.FunctionsDisabled[Function.EndTurnButton] = true;
                    TriggerFriendshipProblem("I Harmed My Friend");
                    foreach (var e in Session.Events)
                    {
                        if (e is FriendshipProblemEvent) (e as FriendshipProblemEvent).TurnsUntilExpiration = 1;
                    }
                    SchedulingEvent sche = new SchedulingEvent(this.Session, Festival.AllFestivals.Find(f => f.Type == FestivalType.SummerSunCelebration).Instantiate(7));
                    sche.TurnsUntilExpiration = 1;
                    TriggerInterventionEvent(sche);
                    Session.SetEndOfTurnWarningIfAppropriate();
                    break;
                }

            case "ENABLECONSTRUCTION":
                Session.FunctionsDisabled[Function.EnqueueConstruction] = false;
                // Opening construction in the tutorial also grants 150000 to the treasury.
                Session.RoyalTreasury += 150000;
                break;
            case "DISABLEENDTURNLEFTCLICKONPONYVILLE":
                Session.FunctionsDisabled[Function.EndTurnButton] = true;
                break;
            case "TUTORIAL_TURN1ENDS":
                Session.FunctionsDisabled[Function.EndTurnButton] = false;
                Session.FunctionsDisabled[Function.RemoveFromQueue] = false;
                break;
            case "TUTORIAL_TURN2ENDS":
                Session.FunctionsDisabled[Function.EndTurnButton] = false;
                Session.FunctionsDisabled[Function.EnqueueBonusCard] = false;
                break;
            case "TUTORIAL_TURN3ENDS":
                Session.FunctionsDisabled[Function.EndTurnButton] = false;
                Session.FunctionsDisabled[Function.ExportElement] = false;
                break;
            case "ENABLEFEATS":
                Session.FunctionsDisabled[Function.FeatsButton] = false;
                Session.FunctionsDisabled[Function.ProduceExplorer] = false;
                break;
        }
        // Voice plays only when the SFX voices setting is on; any failure to load or play is
        // caught and reported as a missing file.
        if (line.SoundFileName != "")
        {
            try
            {
                if (Session.Sound_SFXVoices)
                {
                    line.FSoundInProgress = Audio.LoadSound(line.SoundFileName);
                    line.FSoundInProgress.Play(0.9f);
                }
            }
            catch
            {
            Root.SendToast("Missing sound file. No sound played.", null, 5f, GUIIcon.Error);
            }
        }
    }

    /// <summary>
    /// All three must hold: enough money, enough Princess Power, and the feat not yet owned. The
    /// cost is not deducted here.
    /// </summary>
    public bool CanAcquireFeat(Feat feat)
    {
        FeatProperties prop = FeatProperties.GetFeatProperties(feat);
        return (Session.RoyalTreasury>=prop.MoneyCost && Session.PrincessPowerLevel >= prop.MinimumPrincessPower && !Session.Feats[feat]);
    }

    /// <summary>
    /// Deducts the tile's difficulty from movement energy and makes the target Visible. For
    /// explorers, it also updates the fog around the target. The pony then moves to the new tile at
    /// once, and proximity quests are checked.
    /// </summary>
    public void BeginMovementToAdjacent(Pony pony, Tile adjacentTile)
    {
        pony.TravelTarget = adjacentTile;
        pony.MovementEnergy -= adjacentTile.GetDifficulty();
        adjacentTile.ShroudLevel = ShroudLevel.Visible;
        if (pony.Explorer)
        {
            foreach (Tile neighbour in adjacentTile.AllNeighbours)
            {
                if (neighbour.ShroudLevel != ShroudLevel.Visible)
                {
                    if (neighbour.Town!=null)
                    {
                        // Discovering a town reveals its whole 2x2 footprint and posts a notice.
                        RevealTilesInsideTown(Session.Map[neighbour.Town.Coordinates.X,neighbour.Town.Coordinates.Y]);
                        this.Session.Rules.TriggerInterventionEvent(new TownNoticeEvent(neighbour.Town, "You have discovered " + neighbour.Town.Name + "!"));
                    }
                    // Black neighbours become Foggy with a five-turn countdown that EndTurn Step 9
                    // runs down.
                    if (neighbour.ShroudLevel == ShroudLevel.Black)
                    {
                        neighbour.ShroudLevel = ShroudLevel.Foggy;
                        neighbour.RevealFullyAfter = 5;
                    }
                    if (Session.StoryMode)
                    {
                        var quest = Session.Quests.Find(q => q.ID == QuestID.Chapter1_BoldlyGoWhereNoponyHasGoneBefore);
                        if (quest != null && !quest.Completed)
                        {
                            if (!quest.FlagsReceived.Contains("ANY_TILE_EXPLORED"))
                                Session.QuestReachFlag(quest, "ANY_TILE_EXPLORED");
                            // In story mode, seeing a Trottingham tile completes the exploring
                            // quest right away.
                            if (neighbour.Town != null && neighbour.Town.ID == TownID.TROTTINGHAM)
                                Session.CompleteQuest(quest);
                        }
                    }
                }
                // Non-walkable neighbours of an explorer's target always become fully Visible,
                // even if they were only Foggy.
                if (!neighbour.Walkable)
                {
                    neighbour.ShroudLevel = ShroudLevel.Visible;
                }
            }
        }
        // The facing is computed while OccupiedTile is still the old tile; it has to run before
        // the reassignment below.
        pony.FacingDirection = Pathfinding.GetDirectionFromCoordinates(pony.OccupiedTile, pony.TravelTarget);
        // Sets up the travel animation; occupancy already changes below, so the destination counts
        // as taken while the pony is still travelling.
        pony.DistanceToCover = 1.0f;
        pony.TravelSpeed = 1;
        // Clears the old tile's occupant before the new tile is claimed, so the pony is recorded
        // on exactly one tile.
        pony.OccupiedTile.Occupant = null;
        pony.OccupiedTile = pony.TravelTarget;
        pony.Coordinates = pony.OccupiedTile.Coordinates;
        pony.OccupiedTile.Occupant = pony;
        pony.InTravel = true;
        // Another backward indexed loop over quests, so no enumerator is held while CompleteQuest
        // runs.
        for (int i=Session.Quests.Count-1;i>=0;i--)
        {
            Quest quest = Session.Quests[i];
            if (!quest.Completed)
                switch(quest.ID)
                {
                    case QuestID.Chapter2_OhTheMostDreadfulOfNights:
                        if (pony.OccupiedTile.AllNeighbours.Any(t=>t.Type==TileType.Meteorite)) Session.CompleteQuest(quest);
                        break;
                    case QuestID.Chapter2_YouMustComeToCanterlotAtOnce:
                        // The pony must be on a tile adjacent to a town that Canterlot controls.
                        if (pony.OccupiedTile.IsAdjacentToTown && pony.OccupiedTile.ControllingTown.ID == TownID.CANTERLOT)
                            Session.CompleteQuest(quest);
                        break;
                    case QuestID.Chapter3_Q:
                        if (pony.OccupiedTile.AllNeighbours.Any(t=>t.Type==TileType.StarshipEnterprise)) Session.CompleteQuest(quest);
                        break;
                }
        }
    }

    /// <summary>
    /// A correct answer gives the problem's town a friendship surge. Every non-zero virtue change
    /// of the option is applied, then the resolution phase opens and the end-of-turn warning is
    /// refreshed.
    /// </summary>
    internal void ResolveFriendshipProblem(FriendshipProblem problem, FriendshipOption selectedOption)
    {
        bool correct = selectedOption.Correct;
        if (correct) this.Session.Rules.FriendshipSurge(problem.Town,FriendshipProblem.FRIENDSHIP_SURGE_PER_PROBLEM);
        foreach (var virtue in selectedOption.HighVirtueChanges)
        {
            if (virtue.Value != 0)
                Session.Rules.GainHighVirtue(virtue.Key, virtue.Value);
        }
        var phase = new FriendshipResolutionPhase(problem, selectedOption);
        Root.PushPhase(phase);
        this.Session.SetEndOfTurnWarningIfAppropriate();
    }

    /// <summary>
    /// Adds to the virtue with no clamping, so values may exceed any range the bonus code expects.
    /// </summary>
    private void GainHighVirtue(HighVirtue highVirtue, int amount)
    {
        Session.HighVirtues[highVirtue] += amount;
    }

    /// <summary>
    /// Adds the amount through GenerateElement for every listed element except Friendship, so quest
    /// counters such as Applejack's Honesty total also rise.
    /// </summary>
    public void FriendshipSurge(Town town, int amount)
    {
        foreach (var element in Version.AllElements)
        {
            if (element!= Elements.Friendship)
            Session.Rules.GenerateElement(town, element, amount);
        }
    }

    /// <summary>
    /// One-off effects that run when a feat is acquired; feats not listed have no immediate effect
    /// here.
    /// </summary>
    internal void FeatHasBeenAcquired(Feat feat)
    {
        switch (feat)
        {
            case Feat.FriendshipExplosion:
                // Friendship Explosion affects every town, not only player-owned ones.
                foreach (var town in Session.Towns)
                {
                    FriendshipSurge(town,20);
                }
                break;
            case Feat.FriendshipExplosion2:
                foreach (var town in Session.Towns)
                {
                    FriendshipSurge(town,40);
                }
                break;
            case Feat.Virtuous:
                foreach (var virtue in (HighVirtue[])Enum.GetValues(typeof(HighVirtue)))
                {
                    GainHighVirtue(virtue,15);
                }
                break;
            case Feat.AbsoluteVictory:
                {
                    // Absolute Victory adds 100 to every high virtue and raises every town to
                    // level 11 in population and in each basic element.
                    foreach (var virtue in (HighVirtue[])Enum.GetValues(typeof(HighVirtue)))
                    {
                        GainHighVirtue(virtue,100);
                    }
                    foreach (var town in Session.Towns)
                    {
                        if (town.PopulationLevel < 11)
                            this.Session.Rules.GeneratePopulation(town, Town.GetPointsNeededForLevel(11) - town.PopulationPoints);
                        if (town.FriendshipLevel < 11)
                        {
                            // Each basic element is raised only by its own shortfall: if the
                            // level-11 amount were 100 and a town held 30 Honesty, it would gain
                            // 70 Honesty.
                            int amount = Town.GetElementsNeededForLevel(11);
                            foreach (var element in new Elements[] { Elements.Generosity, Elements.Honesty, Elements.Kindness, Elements.Laughter, Elements.Loyalty })
                            {
                                if (town.Elements[element] < amount)
                                    this.Session.Rules.GenerateElement(town, element, amount - town.Elements[element]);
                            }
                        }
                    }
                    // The cheat-code sheet is shown as an event and also stored at the end of the
                    // letters, unlike task completions, which go to the front.
                    Letter let = new Letter("Cheatcode Sheet", "[This is now saved in " + Version.i("Spike's log", "History") + ".]\n\nCtrl+Shift+Alt+S: Reveal entire map\nCtrl+Shift+Alt+F: All towns get +20 population and +20 of all elements\nCtrl+Shift+Alt+Q: Completes the topmost current quest\nCtrl+Shift+Alt+V: You gain +50 000 " + Version.i("bits", "gold") + "\n");
                    this.TriggerInterventionEvent(new LetterEvent("Absolute Victory Feat",let));
                    this.Session.Letters.AddLast(let);
                    break;
                }
        }
    }
}

}
