/*
 * Holds festival templates loaded from a schema-validated XML file and works out when each
 * festival comes round. LoadFestivals fills the static AllFestivals list with one template per XML
 * entry, and getFestivalTemplate looks templates up by type. Instantiate then copies a template
 * into a dated festival with no town assigned. Scheduling treats each turn as a month:
 * ShouldEventSchedulingTriggerNow first asks IsPermittedByFeat whether the session's feats allow
 * the festival, then fires exactly four turns before the date from GetNearestDate. TemporaryBuff
 * names and describes timed buffs, and only the Happy buff is handled.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Linq;

namespace PrincessCivilization
{
    [Serializable]
    public class Festival
    {
        /// <summary>
        /// Lead time in turns. Scheduling fires only when the next date is exactly this many turns
        /// away, so a festival first checked when it is closer than that is not announced for that
        /// occurrence.
        /// </summary>
        const int FESTIVAL_WARNING_X_MONTHS_BEFORE = 4;
        public string Name, Description;
        public Town ScheduledToHappenWhere;
        public int ScheduledToHappenAtTurn;
        public FestivalType Type;
        public int PopulationRequirements;
        public int FriendshipRequirements;
        public int FestivalCost;

        public List<TownReward> Rewards = new List<TownReward>();

        /// <summary>
        /// Static and null until LoadFestivals runs. getFestivalTemplate loops over it directly, so
        /// a lookup made before loading throws a NullReferenceException.
        /// </summary>
        public static List<Festival> AllFestivals;

        /// <summary>
        /// Returns the absolute turn of the next occurrence at or after currentTurn, reading
        /// currentTurn % 12 as the month. For a festival in month 7, turn 30 is month 6, which is 1
        /// away, giving 31. Turn 32 is month 8, so 7 - 8 is negative and it wraps to 19 - 8 = 11,
        /// giving 43. When the month already matches, the offset is 0 and currentTurn itself is
        /// returned.
        /// </summary>
        public int GetNearestDate(int currentTurn)
        {
            int thismonth = currentTurn % 12;

            int answerFromNow = -1;
            int currentlyConsideredMonth = -1;

            switch (Type)
            {
                case FestivalType.SummerSunCelebration:
                    currentlyConsideredMonth = 7;
                    answerFromNow = currentlyConsideredMonth - thismonth;
                    if (answerFromNow < 0)
                        answerFromNow = (currentlyConsideredMonth + 12) - thismonth;
                    break;

                case FestivalType.NightmareNightPrimary:
                    currentlyConsideredMonth = 10;
                    answerFromNow = currentlyConsideredMonth - thismonth;
                    if (answerFromNow < 0)
                        answerFromNow = (currentlyConsideredMonth + 12) - thismonth;
                    break;

                // Not tied to a month: this festival recurs every 25 turns. At turn 50, 50 / 25 =
                // 2, the next multiple is 75, and the result is 25 turns away. Because the next
                // multiple is always strictly later, a turn that is already a multiple never
                // returns itself.
                case FestivalType.PrincessAid:
                    int yearTemporary = currentTurn / 25;
                    int newIndexToConsider = (yearTemporary + 1) * 25;
                    answerFromNow = newIndexToConsider - currentTurn;
                    break;
                case FestivalType.EquestriaGames:
                    currentlyConsideredMonth = 5;
                    answerFromNow = currentlyConsideredMonth - thismonth;
                    if (answerFromNow < 0)
                        answerFromNow = (currentlyConsideredMonth + 12) - thismonth;
                    break;
            }

            return currentTurn + answerFromNow;
        }
        /// <summary>
        /// Permission is checked first, so a festival whose feat is missing is never scheduled, and
        /// an unknown type throws before any date arithmetic runs. Example: at turn 3 (month 3), a
        /// month-7 festival is 4 turns away, so this returns true.
        /// </summary>
        public bool ShouldEventSchedulingTriggerNow(int currentTurn, Session session)
        {
            if (!IsPermittedByFeat(session))
                return false;
            int nearestdate = GetNearestDate(currentTurn);
            if (nearestdate - currentTurn == FESTIVAL_WARNING_X_MONTHS_BEFORE)
                return true;

            return false;
        }
        /// <summary>
        /// Builds a dated copy of this template with ScheduledToHappenWhere set to null. Rewards go
        /// into the copy's own new list, so adding or removing rewards on the copy leaves the
        /// template's list unchanged.
        /// </summary>
        public Festival Instantiate(int happensAtTurn)
        {
            Festival newFestival = new Festival(Type, Name, Description,
                PopulationRequirements, FriendshipRequirements, FestivalCost);
            newFestival.ScheduledToHappenAtTurn = happensAtTurn;
            newFestival.ScheduledToHappenWhere = null;
            foreach (TownReward reward in this.Rewards)
                newFestival.Rewards.Add(reward);
            return newFestival;
        }
        private Festival(FestivalType type, string name, string description,
            int populationRequired, int friendshipRequired, int cost)
        {
            Type = type;
            Name = name;
            FestivalCost = cost;
            Description = description;
            PopulationRequirements = populationRequired;
            FriendshipRequirements = friendshipRequired;
        }

        internal static Festival getFestivalTemplate(FestivalType type)
        {
            foreach (Festival f in AllFestivals)
                if (f.Type == type)
                    return f;
            throw new Exception("This festival does not exist.");
        }

        /// <summary>
        /// Replaces AllFestivals with a new list, then reads RuntimeData/Festivals.xml from the
        /// application base directory under schema validation. The handler throws on every
        /// validation event, and warnings are reported too, so a warning aborts loading just as an
        /// error does. A failure while parsing entries in the loop leaves AllFestivals holding only
        /// the entries added before it.
        /// </summary>
        internal static void LoadFestivals()
        {
            AllFestivals = new List<Festival>();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(config_ValidationEventHandler);
            settings.XmlResolver = new XmlUrlResolver(); // resolves the schema named in the file
            using XmlReader reader = XmlReader.Create(AppContext.BaseDirectory + "RuntimeData/Festivals.xml", settings);

            XDocument doc = XDocument.Load(reader);
            foreach (XElement elem in doc.Root.Elements())
            {
                // Each entry needs Id, Name, Description, PopulationNeeded, FriendshipNeeded, Cost
                // and Rewards children. A missing child makes Element return null, so .Value
                // throws, and int.Parse throws on non-integer text.
                string id = elem.Element("Id").Value;
                string name = elem.Element("Name").Value;
                string description = elem.Element("Description").Value;
                int popNeeded = int.Parse(elem.Element("PopulationNeeded").Value);
                int friendNeeded = int.Parse(elem.Element("FriendshipNeeded").Value);
                int cost = int.Parse(elem.Element("Cost").Value);
                // GetTypeFromString throws for any Id that is not one of its four names, which
                // aborts the rest of the load.
                Festival guinea_pig = new Festival(GetTypeFromString(id),
                    name, description, popNeeded,
                    friendNeeded, cost);
                foreach (XElement rewardelem in elem.Element("Rewards").Elements())
                {
                    TownReward reward = TownReward.ParseXML(rewardelem);
                    guinea_pig.Rewards.Add(reward);
                }
                AllFestivals.Add(guinea_pig);
            }
        }

        /// <summary>
        /// SummerSunCelebration and PrincessAid are always allowed. EquestriaGames and
        /// NightmareNightPrimary need the feat of the same name in session.Feats, and any other
        /// type throws.
        /// </summary>
        public bool IsPermittedByFeat(Session session)
        {
            switch (Type)
            {
                case FestivalType.SummerSunCelebration:
                case FestivalType.PrincessAid:
                    return true;
                case FestivalType.EquestriaGames:
                    return session.Feats[Feat.EquestriaGames];
                case FestivalType.NightmareNightPrimary:
                    return session.Feats[Feat.NightmareNightPrimary];
                default:
                    throw new Exception("I don't know if you can use this festival.");
            }
        }

        private static FestivalType GetTypeFromString(string id)
        {
            switch (id)
            {
                case "SummerSunCelebration": return FestivalType.SummerSunCelebration;
                case "EquestriaGames": return FestivalType.EquestriaGames;
                case "NightmareNightPrimary": return FestivalType.NightmareNightPrimary;
                case "PrincessAid": return FestivalType.PrincessAid;
            }
            throw new Exception("This festival does not have a FestivalType.");
        }

        /// <summary>
        /// Converts every validation event, warnings included, into an XmlException. That exception
        /// surfaces from XDocument.Load in LoadFestivals.
        /// </summary>
        private static void config_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            throw new System.Xml.XmlException("Festivals.xml did not pass validation: " + e.Message, e.Exception);
        }

        /// <summary>
        /// Both thresholds are inclusive: a town exactly at the required friendship and population
        /// levels qualifies.
        /// </summary>
        internal bool CanBeHostedIn(Town town)
        {
            return (town.FriendshipLevel >= FriendshipRequirements
                && town.PopulationLevel >= PopulationRequirements);
        }

        internal string RewardsToString()
        {
            string toret = "";
            foreach (TownReward reward in this.Rewards)
                toret += reward.Describe() + Environment.NewLine;
            return toret;
        }

        /// <summary>
        /// RewardsToString ends every reward with a newline, so the replacement leaves a trailing
        /// separator. Rewards A and B give "...rewards: A; B; ", and an empty list gives
        /// "...rewards: ".
        /// </summary>
        internal string GetFeatDescription()
        {
            return "Gain access to this festival. Festival rewards: " + RewardsToString().Replace(Environment.NewLine, "; ");
        }
    }

    [Serializable]
    public class TemporaryBuff
    {
        public TemporaryBuffType Type;
        public int TurnsRemaining;
        public TemporaryBuff(TemporaryBuffType type, int turnsRemaining)
        {
            Type = type;
            TurnsRemaining = turnsRemaining;
        }

        /// <summary>
        /// Only Happy has a case here and in Describe. Both methods throw for any other buff type,
        /// so a new TemporaryBuffType needs a case in each.
        /// </summary>
        internal static string TypeToString(TemporaryBuffType buffType)
        {
            switch(buffType)
            {
                case TemporaryBuffType.Happy:
                    return "Happy";
            }
            throw new Exception("This temporary buff cannot be turned to string.");
        }

        internal static string Describe(TemporaryBuffType buffType)
        {
            switch (buffType)
            {
                case TemporaryBuffType.Happy:
                    return "Gains +2 Laughter per turn.";
            }
            throw new Exception("This temporary buff cannot be described.");
        }
    }
}
