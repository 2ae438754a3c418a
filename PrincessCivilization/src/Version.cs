/*
 * Keeps one process-wide switch between two sets of display texts and picks strings by it. The
 * method i returns its first argument while the switch is on and its second otherwise, and
 * ElementName builds every element name on it. The switch starts on and changes only through
 * SwitchToPony or SwitchToNonPony, so each text asked for afterwards follows the new setting.
 */
using System.Collections.Generic;

namespace PrincessCivilization
{
    /// <summary>
    /// The game comes in a pony version and a non-pony version; this chooses the texts.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// Static and shared by every caller, so one switch changes the texts for the whole game.
        /// </summary>
        private static bool isPony = true;

        /// <summary>
        /// The order in which AllElements yields the five elements.
        /// </summary>
        private static readonly Elements[] allElements = new Elements[]
        {
            Elements.Honesty,
            Elements.Loyalty,
            Elements.Generosity,
            Elements.Kindness,
            Elements.Laughter
        };

        public static bool IsPony
        {
            get { return isPony; }
        }

        /// <summary>
        /// The five basic elements (neither Null nor Friendship).
        /// </summary>
        public static IEnumerable<Elements> AllElements
        {
            get { return allElements; }
        }

        public static void SwitchToPony()
        {
            isPony = true;
        }

        public static void SwitchToNonPony()
        {
            isPony = false;
        }

        /// <summary>
        /// The caller evaluates both texts before the choice, so i("Honesty", "Earth") gives
        /// "Earth" after SwitchToNonPony.
        /// </summary>
        public static string i(string pony, string nonpony)
        {
            return isPony ? pony : nonpony;
        }

        public static string ElementName(Elements element)
        {
            switch (element)
            {
                case Elements.Honesty: return i("Honesty", "Earth");
                case Elements.Loyalty: return i("Loyalty", "Air");
                case Elements.Generosity: return i("Generosity", "Aether");
                case Elements.Kindness: return i("Kindness", "Water");
                case Elements.Laughter: return i("Laughter", "Fire");
                case Elements.Friendship: return i("Friendship", "Spirit");
                // Any value not listed above gets this placeholder text.
                default: return i("no element", "nothing");
            }
        }

        public static string HighVirtueName(HighVirtue virtue)
        {
            // Uses the enum member's own name, so the text is the same in both versions and
            // ignores the switch.
            return virtue.ToString();
        }

        public static string WithPlus(int number)
        {
            // Only positive numbers get a sign added: 3 gives "+3", 0 gives "0", and -2 gives "-2"
            // through ToString.
            return number > 0 ? "+" + number : number.ToString();
        }
    }
}
