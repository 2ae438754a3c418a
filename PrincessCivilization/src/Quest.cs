using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace PrincessCivilization
{
    /// <summary>
    /// Do NOT modify this class in any way except between <version2> and </version2>
    /// or between <version3> and </version3> unless you have explicitly been told to.
    /// </summary>
    [Serializable]
    public class Quest
    {
        #region version2

        /// <summary>
        /// The ID of the quest, a unique identifier.
        /// </summary>
        public QuestID ID;
        /// <summary>
        /// The name of the quest, appearing above the list of possible rewards.
        /// </summary>
        public string Name;
        /// <summary>
        /// Whether this quest is hidden from the right bar.
        /// </summary>
        public bool Hidden;
        /// <summary>
        /// The description of the quest (but shorter than the description appearing in the lower half of the window).
        /// </summary>
        public string ShortDescription;
        /// <summary>
        /// If true, this quest is completed.
        /// </summary>
        public bool Completed;
        /// <summary>
        /// The list of actions taken on quest receipt.
        /// </summary>
        public List<QuestAction> OnReceive;
        
        /// <summary>
        /// The list of actions taken on quest completion.
        /// </summary>
        public List<QuestAction> OnComplete;

        /// <summary>
        /// A mapping of flag name to quest UI instruction list. When a flag is received,
        /// the UI modification list is run.
        /// </summary>
        public Dictionary<string, List<QuestAction>> OnFlagComplete;

        /// <summary>
        /// Holds all received flags.
        /// </summary>
        public List<string> FlagsReceived;

        /// <summary>
        /// Write to this variable when updating progress on quest completion. The UI, which may or
        /// may not acknowledge it, is always checking the value property of this quest.
        /// 
        /// You should also be able to reference this value in quest UI descriptions for easy formatting.
        /// </summary>
        public int QuestIntegerCompletedValue;

        /// <summary>
        /// This variable contains the current maximum progress.
        /// </summary>
        public int QuestIntegerMaximumValue;

        #endregion
        #region version3

        /// <summary>
        /// The desription of this quest, appearing in the bottom half of the window if this is selected.
        /// </summary>
        public string DescribeSelf(Session session)
        {
            string result = this.ShortDescription;
            bool show = false;
            int maximum = this.QuestIntegerMaximumValue;
            int progress = this.QuestIntegerCompletedValue;

            // Quests that set `show` get " (progress/maximum)" appended, e.g. " (3/10)". Two
            // quests replace the stored progress with a live value: Ponyville's Laughter count or
            // PrincessPowerLevel.
            switch (this.ID)
            {
                case QuestID.Chapter1_ChortleAtTheKooky:
                    show = true;
                    progress = session.GetTownById(TownID.PONYVILLE).Elements[Elements.Laughter];
                    break;
                case QuestID.Chapter1_ApplebuckSeason:
                    show = true;
                    break;
                case QuestID.Chapter1_ToBeGreatAndpowerful:
                    show = true;
                    break;
                case QuestID.Chapter2_TheChaosCapitalOfTheWorld:
                    // This quest never shows progress/maximum. It shows Discordia's population and
                    // friendship only once the under-control flag has been received.
                    if (this.FlagsReceived.Contains(Quest.FLAG_DISCORDIA_UNDER_CONTROL))
                    {
                        Town discordia = session.GetTownById(TownID.DISCORDIA);
                        result += " (current: " + discordia.PopulationLevel + "/" + discordia.FriendshipLevel + ")";
                    }
                    break;
                case QuestID.Chapter2_WideWideWorldOfEquestria:
                    show = true;
                    break;
                case QuestID.Chapter2_Applejack:
                    show = true;
                    break;
                case QuestID.Chapter2_Fluttershy:
                    show = true;
                    break;
                case QuestID.Chapter2_RainbowDash:
                    show = true;
                    break;
                case QuestID.Chapter2_Rarity:
                    show = true;
                    break;
                case QuestID.Chapter2_PinkiePie:
                    show = true;
                    break;
                case QuestID.Chapter2_WeWillNeverStopTheJourney:
                    show = true;
                    break;
                case QuestID.Chapter3_Endgame_TheHighestLevelAlicorn:
                    show = true;
                    progress = session.PrincessPowerLevel;
                    break;
                case QuestID.Chapter3_ToutesCesMerveilles:
                    show = true;
                    break;
                case QuestID.Chapter3_IKnowThatHumansExist:
                    show = true;
                    break;
                case QuestID.Chapter3_Endgame_FriendshipIsMagic:
                    // Shown as " (towns at level 7 or above / 7; highest level)". Max throws if
                    // session.Towns is empty.
                    int townsAtLevel7 = session.Towns.Count(town => town.FriendshipLevel >= 7);
                    int highestFriendshipLevel = session.Towns.Max(town => town.FriendshipLevel);

                    result += " (" + townsAtLevel7 + "/7; " + highestFriendshipLevel + ")";
                    break;
            }

            if (show)
            {
                result += " (" + progress + "/" + maximum + ")";
            }

            return result;
        }

        #endregion

        #region version2 methods
        /// <summary>
        /// All lists start empty rather than null. Completed is false, and QuestIntegerMaximumValue
        /// is 0 unless the XML sets it.
        /// </summary>
        private Quest(QuestID id, string name, string shortDescription)
        {
            this.ID = id;
            this.Name = name;
            this.ShortDescription = shortDescription;
            this.OnReceive = new List<QuestAction>();
            this.OnComplete = new List<QuestAction>();
            this.FlagsReceived = new List<string>();
            this.OnFlagComplete = new Dictionary<string, List<QuestAction>>();

            this.Hidden = false;
        }

        /// <summary>
        /// Loads quest data from the configuration file.
        /// </summary>
        internal static void LoadQuests()
        {
            // Each call replaces the dictionary, so Quest objects from an earlier load are no
            // longer in Quests.
            Quests = new Dictionary<QuestID, Quest>();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            // Warnings are reported too, and the handler throws on every event, so a schema
            // warning also aborts loading.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += new ValidationEventHandler(config_ValidationEventHandler);

            settings.XmlResolver = new XmlUrlResolver(); // resolves the schema named in the file
            using XmlReader reader = XmlReader.Create(AppContext.BaseDirectory + "RuntimeData/Quests.xml", settings);
            // Validation runs as the document is read, so handler exceptions surface from this
            // call.
            XDocument doc = XDocument.Load(reader);

            foreach (XElement quest_element in doc.Root.Elements())
            {
                // The Id text must exactly match a QuestID member name (case-sensitive), or
                // Enum.Parse throws.
                QuestID id = (QuestID)Enum.Parse(typeof(QuestID), quest_element.Element("Id").Value);
                Quest quest = new Quest(id, quest_element.Element("Name").Value, quest_element.Element("Description").Value);

                // Maximum is optional. Without it the maximum stays 0.
                var maximumElement = quest_element.Element("Maximum");
                if (maximumElement != null)
                {
                    quest.QuestIntegerMaximumValue = int.Parse(maximumElement.Value);
                }

                // OnReceive must be present, because Element returns null when it is missing.
                // OnComplete goes through Elements instead: a missing one gives an empty list, and
                // several are concatenated.
                var onReceive = Quest.ParseActionList(quest, quest_element.Element("OnReceive").Elements());
                var onComplete = Quest.ParseActionList(quest, quest_element.Elements("OnComplete").Elements());

                quest.OnReceive = onReceive;
                quest.OnComplete = onComplete;

                var flagsElement = quest_element.Element("Flags");
                if (flagsElement != null)
                {
                    foreach (var flagComplete in flagsElement.Elements("OnFlagComplete"))
                    {
                        var flag = flagComplete.Attribute("flag").Value;
                        var eventList = ParseActionList(quest, flagComplete.Elements());
                        // A flag repeated within one quest makes Add throw.
                        quest.OnFlagComplete.Add(flag, eventList);
                    }
                }

                // Two quests with the same Id make Add throw.
                Quests.Add(quest.ID, quest);
            }
        }

        public static Dictionary<QuestID, Quest> Quests = new Dictionary<QuestID, Quest>();

        private static List<QuestAction> ParseActionList(Quest quest, IEnumerable<XElement> xActions)
        {
            List<QuestAction> list = new List<QuestAction>();

            foreach (XElement action in xActions)
            {
                // action.Value is the concatenated text of the element and all its descendants.
                list.Add(new QuestAction(action.Name.ToString(), action.Value, action, quest));
            }

            return list;
        }

        private static void config_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Throwing here stops the load at the first validation event.
            throw new XmlException("Quests.xml did not pass validation: " + e.Message, e.Exception);
        }
        #endregion

        public const string FLAG_EXPLORERS_FEAT_ACQUIRED = "EXPLORERS_FEAT_ACQUIRED";
        public const string FLAG_EXPLORER_PONY_TRAINED = "EXPLORER_PONY_TRAINED";
        public const string FLAG_ANY_TILE_EXPLORED = "ANY_TILE_EXPLORED";
        public const string FLAG_DISCORDIA_DISCOVERED = "DISCORDIA_DISCOVERED";
        /// <summary>
        /// Flag names are compared exactly (case-sensitive) with the strings in FlagsReceived.
        /// </summary>
        public const string FLAG_DISCORDIA_UNDER_CONTROL = "DISCORDIA_UNDER_CONTROL";
    }
}
