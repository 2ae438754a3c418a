/*
 * Holds one spoken line of dialogue: its speaker, text, identifier, click-through permission,
 * linked quest and sound file name; only the live sound handle in FSoundInProgress is excluded
 * from serialization, so it is not saved with the line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Auxiliary;

namespace PrincessCivilization
{
	[Serializable]
	public class Line
	{
		public SpeakerID Speaker;
		public string Sentence;
		public string LineID;
		public bool ClickThroughPossible;
		public Quest AssociatedQuest;
		public string SoundFileName;
		[NonSerialized]
		public FSound FSoundInProgress;

		public Line(SpeakerID speakerID, string sentence, Quest associatedQuest, string id, bool clickThroughPossible, string soundFileName)
		{
			this.AssociatedQuest = associatedQuest;
			this.Speaker = speakerID;
			this.Sentence = sentence;
			this.LineID = id;
			this.SoundFileName = soundFileName;
			this.ClickThroughPossible = clickThroughPossible;
		}
	}
}
