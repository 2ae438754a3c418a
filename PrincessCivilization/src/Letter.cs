using System;

namespace PrincessCivilization
{
    /// <summary>
    /// A letter the princess receives; kept in Session.Letters and shown by LetterEvent.
    /// </summary>
    [Serializable]
    public class Letter
    {
        /// <summary>
        /// The class is [Serializable], so these public fields are serialized under their names.
        /// Renaming one changes the stored shape.
        /// </summary>
        public string Headline;
        public string Contents;

        public Letter(string headline, string contents)
        {
            Headline = headline;
            Contents = contents;
        }
    }
}
