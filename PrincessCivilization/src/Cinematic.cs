/*
 * Holds the data for a scripted cinematic: a calendar of events, each stored under a float time,
 * and a list of pictures those events can point at. Each event takes one of three shapes, chosen
 * by constructor. A picture event carries a vector, a subtitle event carries an actor and a line,
 * and a strength event carries a single number. No playback logic lives in these types, so the
 * fields are plain mutable state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    class Cinematic
    {
        /// <summary>
        /// Each entry pairs the time given to Schedule with its event.
        /// </summary>
        public PriorityQueue<float, CinematicEvent> Calendar = new PriorityQueue<float,CinematicEvent>();

        public void Schedule(float when, CinematicEvent cinematicEvent)
        {
            // Nothing prevents scheduling the same event object twice or at the same time as
            // another event.
            this.Calendar.Add(new KeyValuePair<float, CinematicEvent>(when, cinematicEvent));
        }

        public List<CinematicPicture> Pictures = new List<CinematicPicture>();

        public Cinematic()
        {

        }
    }

    class CinematicEvent
    {
        public CinematicEventType Type;
        /// <summary>
        /// Zoom, Alpha, etc.
        /// </summary>
        public float Strength = 0;
        public float Length = 0;

        public string SubtitleActor;
        public string SubtitleContent;

        public CinematicPicture Picture;

        public float ProcessedFor = 0;

        public Vector2 Vector;

        /// <summary>
        /// Strength stays 0 and the subtitle fields stay null for events built here.
        /// </summary>
        public CinematicEvent(CinematicEventType type, CinematicPicture picture, Vector2 vector, float length)
        {
            this.Type = type;
            this.Picture = picture;
            this.Vector = vector;
            this.Length = length;
        }

        /// <summary>
        /// Picture stays null. If no length is passed, Length is positive infinity.
        /// </summary>
        public CinematicEvent(string actor, string content, float length = float.PositiveInfinity)
        {
            this.SubtitleActor = actor;
            this.SubtitleContent = content;
            this.Type = CinematicEventType.Subtitle;
            this.Length = length;
        }

        /// <summary>
        /// Vector keeps its default of (0, 0) for events built here.
        /// </summary>
        public CinematicEvent(CinematicEventType type, CinematicPicture picture, float strength = 0, float length = float.PositiveInfinity)
        {
            this.Strength = strength;
            this.Picture = picture;
            this.Length = length;
            this.Type = type;
        }
    }

    class CinematicPicture
    {
        public Texture2D Texture;
        public Vector2 OffsetPercentage;
        public float ZLevel;
        public float Alpha;
        /// <summary>
        /// Zoom starts at 1, while Alpha starts at the float default of 0.
        /// </summary>
        public float Zoom = 1;

        /// <summary>
        /// ZLevel defaults to 0.5 and OffsetPercentage to (0, 0).
        /// </summary>
        public CinematicPicture(Texture2D texture, float zlevel = 0.5F)
        {
            this.ZLevel = zlevel;
            this.Texture = texture;
        }
    }
}
