// TownReward: one reward of a festival (RuntimeData/Festivals.xml), applied by RulesManager.ApplyReward.
using System;
using System.Xml.Linq;

namespace PrincessCivilization
{
    [Serializable]
    public class TownReward
    {
        public TownRewardType Type;
        public int Amount;
        /// <summary>
        /// Stays Null unless Type is TemporaryBuff.
        /// </summary>
        public TemporaryBuffType BuffTypeIfAny = TemporaryBuffType.Null;
        /// <summary>
        /// Stays Null unless Type is Element.
        /// </summary>
        public Elements Element = Elements.Null;
        /// <summary>
        /// Set only for Virtue rewards; otherwise it keeps the enum's default value.
        /// </summary>
        public HighVirtue Virtue;

        /// <summary>
        /// Reads one reward: the element's name is the TownRewardType, its value the amount;
        /// TemporaryBuff needs a "buff" attribute, Element an "element" attribute, Virtue a "virtue" attribute.
        /// </summary>
        public static TownReward ParseXML(XElement element)
        {
            TownReward reward = new TownReward();
            // The XML element's name must match a TownRewardType member exactly, or Enum.Parse
            // throws. For example, <Money>500</Money> gives Type Money and Amount 500.
            reward.Type = (TownRewardType)Enum.Parse(typeof(TownRewardType), element.Name.ToString());
            // int.Parse throws on an empty or non-numeric body, so every reward needs an integer
            // value.
            reward.Amount = int.Parse(element.Value);
            switch (reward.Type)
            {
                case TownRewardType.TemporaryBuff:
                    // A missing attribute makes Attribute return null, so reading Value throws.
                    reward.BuffTypeIfAny = (TemporaryBuffType)Enum.Parse(typeof(TemporaryBuffType), element.Attribute("buff").Value);
                    break;
                case TownRewardType.Element:
                    reward.Element = (Elements)Enum.Parse(typeof(Elements), element.Attribute("element").Value);
                    break;
                case TownRewardType.Virtue:
                    reward.Virtue = (HighVirtue)Enum.Parse(typeof(HighVirtue), element.Attribute("virtue").Value);
                    break;
            }
            return reward;
        }

        public string Describe()
        {
            // Amount means turns for a buff. Otherwise it means population, element units, money,
            // XP or the virtue change, depending on Type.
            switch (Type)
            {
                case TownRewardType.PopulationSurge:
                    return "The town gains " + Amount + " population points";
                case TownRewardType.FriendshipSurge:
                    return "The town gains " + Amount + " of every element";
                case TownRewardType.TemporaryBuff:
                    return TemporaryBuff.TypeToString(BuffTypeIfAny) + " for " + Amount + " turns: " + TemporaryBuff.Describe(BuffTypeIfAny);
                case TownRewardType.Element:
                    return "The town gains " + Amount + " " + Version.ElementName(Element);
                case TownRewardType.Money:
                    return "Your treasury gains " + MainPhase.AsCurrency(Amount) + Version.i(" bits", " gold");
                case TownRewardType.XP:
                    return "You gain " + Amount + " Princess XP";
                case TownRewardType.Virtue:
                    return Version.HighVirtueName(Virtue) + " " + Version.WithPlus(Amount);
            }
            // Reached only for a Type with no case above.
            throw new Exception("This reward cannot be described.");
        }
    }
}
