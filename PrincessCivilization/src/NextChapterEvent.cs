/*
 * A serializable intervention event that moves the story to a target chapter, where 4 stands for
 * victory. Right-click cannot dismiss it. A left-click dismisses it, reports the chapter change
 * with the current turn number, and either starts the chapter or, for 4, queues a congratulations
 * letter. It then pushes the matching cinematic.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Auxiliary;
using Microsoft.Xna.Framework.Audio;
using PrincessCivilization;

namespace PrincessCivilization
{
    [Serializable]
    class NextChapterEvent : IInterventionEvent
    {
        private int GoToChapter;

        public NextChapterEvent(int targetChapter)
        {
            GoToChapter = targetChapter;
        }

        /// <summary>
        /// Only chapters 2, 3 and 4 have captions; any other value throws.
        /// </summary>
        public string GetCaption()
        {
            switch (GoToChapter)
            {
                case 2:
                    return "Commence Chapter 2";
                case 3:
                    return "Commence Chapter 3";
                case 4:
                    return "Claim Victory";
                default:
                    throw new Exception("This chapter cannot be accessed.");
            }
        }

        /// <summary>
        /// Values below 4 count as a normal chapter, and 4 or more as victory.
        /// </summary>
        public string GetUpperCaption()
        {
            if (GoToChapter < 4)
                return "Next Chapter Available";
            else
                return "Victory";
        }

        public Microsoft.Xna.Framework.Color GetColor(bool pony)
        {
            return Microsoft.Xna.Framework.Color.White;
        }

        public string GetTooltip()
        {
            if (GoToChapter < 4)
                return "Left-click to start the cinematic for the next chapter. You will lose nothing by doing this.";
            return "Left-click to watch the ending. Congratulations!";
        }

        public void RightClick(MainPhase mainPhase, Session session)
        {
            Root.SendToast("You cannot dismiss this event. Left-click on it to advance.");
        }

        public void LeftClick(MainPhase mainPhase, Session session)
        {
            // Dismissed first, so the event is gone from the session before the letter event or
            // the next chapter is set up.
            session.DismissEvent(this);

            Equatec.SendEvent(Equatec.ENTERCHAPTER, GoToChapter.ToString() + " at turn " + session.CurrentTurnNumber);
            if (GoToChapter == 4)
            {
                // Play time combines whole total hours with the minutes component, so a TotalHours
                // of 2.58 with 35 minutes prints as "2 hours, 35 minutes".
                var letter = new Letter(
                    "Congratulations!",
                    @"You have won the story mode of Princess Civilization and Equestria is now safe and happier than ever before. 
                    
You may now mop up the remaining quests. The final quest you should receive is ""Q"", eighteen turns after Chapter 3 begins. After that, you won't receive any additional quests. You may use the Ctrl+Shift+Alt+S cheat code to reveal the entire map.

We hope you enjoyed playing Princess Civilization as much as we did making it. We'll be grateful for any comments you make through the ""Submit Feedback"" button in the top right corner.

Total Turns Played: " + session.CurrentTurnNumber + Environment.NewLine + "Total Time Spent: " + (int)session.PlayTime.TotalHours + " hours, " + session.PlayTime.Minutes + " minutes"
                    );
                // The letter goes to the front of the letter list and is also raised as its own
                // intervention event.
                session.Letters.AddFirst(letter);
                session.Rules.TriggerInterventionEvent(new LetterEvent("Congratulations Letter", letter));
            }
            else
            {
                session.BeginChapter(GoToChapter);
            }

            // Chapter 1 maps to the prologue here, although GetCaption has no text for it. Any
            // value outside 1 to 4 throws before a cinematic is pushed.
            CinematicID cid;
            switch (GoToChapter)
            {
                case 1:
                    cid = CinematicID.Prologue;
                    break;
                case 2:
                    cid = CinematicID.Chapter2Intro;
                    break;
                case 3:
                    cid = CinematicID.Chapter3Intro;
                    break;
                case 4:
                    cid = CinematicID.Ending;
                    break;
                default:
                    throw new Exception("Nonexistent chapter.");
            }
            Root.PushPhase(new CinematicPhase(cid, ImprovedGame.Main.Content));
        }
    }
}
