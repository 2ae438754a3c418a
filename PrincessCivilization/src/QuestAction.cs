using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace PrincessCivilization
{
    /// <summary>
    /// Do NOT modify this class except between <version2> and </version2>
    /// or <version3> and </version3> unless you have been specifically told
    /// to do so.
    /// </summary>
    [Serializable]
    public class QuestAction
    {
        #region version2
        /// <summary>
        /// The ID of the action. This is used to determine its effect on the State.
        /// </summary>
        public QuestActionID ID;
        /// <summary>
        /// The title of the message appearing on a letter.
        /// </summary>
        public string Caption;
        /// <summary>
        /// The body of this QuestAction. Usually, this is the text.
        /// </summary>
        public string Sentence;
        /// <summary>
        /// The person an action is from.
        /// </summary>
        public SpeakerID Speaker;
        /// <summary>
        /// Whether the user can skip over it.
        /// </summary>
        public bool ClickThroughable;
        /// <summary>
        /// The quest this sits in.
        /// </summary>
        public Quest AssociatedQuest;
        /// <summary>
        /// The name of the mp3 file that the sentence should play from.
        /// </summary>
        public string LineSoundFile;
        /// <summary>
        /// The QuestID of the quest to start (used if it is a StartQuest QuestActionID).
        /// </summary>
        public QuestID QuestToStart;
        /// <summary>
        /// the identifier of the line.
        /// </summary>
        public string LineID;
        /// <summary>
        /// The value of the action, e.g. amount of experience earned or money gained.
        /// </summary>
        public int IntegerValue;
        /// <summary>
        /// Who receives the additional resource (only used in Money QuestActions).
        /// </summary>
        public ResourceRecipient ResourceRecipient;
        

        /// <summary>
        /// Constructs a QuestAction from an XML element.
        /// </summary>
        /// <param name="xName">The name of the element.</param>
        /// <param name="xValue">The value of the element.</param>
        /// <param name="xElement">The element itself.</param>
        /// <param name="quest">The quest that contains the element.</param>
        public QuestAction(string xName, string xValue, XElement xElement, Quest quest)
        {
            // Each case sets only its own fields. The rest keep their defaults (null, 0, first
            // enum member).
            switch (xName)
            {
                case "Letter":
                    // The caption attribute is required here. A missing one gives a
                    // NullReferenceException.
                    this.Caption = xElement.Attribute("caption").Value;
                    this.Sentence = xValue;
                    this.ID = QuestActionID.Letter;
                    break;
                case "ChangeDescription":
                    this.ID = QuestActionID.ChangeDescription;
                    this.Sentence = xValue;
                    break;
                case "UnlockChapter":
                    this.ID = QuestActionID.UnlockChapter;
                    // Non-integer text makes int.Parse throw.
                    this.IntegerValue = int.Parse(xValue);
                    break;
                case "StartQuest":
                    this.ID = QuestActionID.StartQuest;
                    this.QuestToStart = (QuestID)Enum.Parse(typeof(QuestID), xValue);
                    break;
                case "TaskCompletion":
                    this.Caption = xElement.Attribute("caption").Value;
                    this.Sentence = xValue;
                    this.ID = QuestActionID.TaskCompletion;
                    break;
                case "XP":
                    this.ID = QuestActionID.XP;
                    this.IntegerValue = int.Parse(xValue);
                    break;
                case "Money":
                    this.ID = QuestActionID.Money;
                    this.IntegerValue = int.Parse(xValue);
                    // The recipient must be an exact ResourceRecipient member name.
                    this.ResourceRecipient = (ResourceRecipient)Enum.Parse(typeof(ResourceRecipient), xElement.Attribute("recipient").Value);
                    break;
                case "Debug":
                    this.ID = QuestActionID.Debug;
                    this.Sentence = xValue;
                    break;
                case "Line":
                    this.ID = QuestActionID.Line;
                    this.Sentence = xValue;
                    // Only Spike and Celestia are accepted. Any other speaker throws.
                    switch (xElement.Attribute("speaker").Value)
                    {
                        case "Spike":
                            this.Speaker = SpeakerID.Spike;
                            break;
                        case "Celestia":
                            this.Speaker = SpeakerID.Celestia;
                            break;
                        default:
                            throw new XmlException("This speaker does not exist.");
                    }

                    var soundAttribute = xElement.Attribute("sound");
                    // The sound attribute is optional. An empty string stands for no sound file.
                    if (soundAttribute != null)
                    {
                        this.LineSoundFile = soundAttribute.Value;
                    }
                    else
                    {
                        this.LineSoundFile = "";
                    }
                    // AssociatedQuest is set only for Line actions. It stays null for every other
                    // kind.
                    this.AssociatedQuest = quest;

                    // The cannotClickThrough attribute must be present. Only the exact values
                    // "true" or "1" block skipping, so "True" or "yes" leave the line clickable.
                    bool cannotClickThrough = (xElement.Attribute("cannotClickThrough").Value == "true") || (xElement.Attribute("cannotClickThrough").Value == "1");
                    this.LineID = xElement.Attribute("id").Value;
                    this.ClickThroughable = !cannotClickThrough;
                    break;
                default:
                    // Reached for any element name not listed above.
                    throw new Exception("This quest action (" + xName + ") does not exist and should not have passed validation.");
            }
        }
        #endregion
    }
}
