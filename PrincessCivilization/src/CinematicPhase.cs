/*
 * Plays a scripted, timed slideshow of pictures with subtitles over a sound track, then returns to
 * the previous phase. The constructor picks one script by CinematicID and fills a Cinematic
 * calendar with events keyed by start time in seconds. Each Update reads the cinematic clock from
 * the sound channel's playback position. It advances every running event by the time elapsed since
 * the last update, then starts every calendar event whose time has come. Draw renders the pictures
 * in a centred 4:3 area, with the subtitle box, letterbox bars, a skip tip and a fade to black.
 * The phase pops itself once that fade reaches full opacity.
 */
using FMOD;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Auxiliary;

namespace PrincessCivilization
{
	/// <summary>
	/// A game phase driven by sound position rather than wall time. Pictures, subtitle text and the
	/// ending fade are shared between Update, which changes them, and Draw, which only reads them.
	/// </summary>
	class CinematicPhase : GamePhase
	{
		private CinematicID CinematicID;
		/// <summary>
		/// Actor and text of the subtitle on screen; both empty means no subtitle box is drawn.
		/// </summary>
		private string CurrentSubtitleActor = "";
		private string CurrentSubtitleText = "";
		/// <summary>
		/// Wall-clock time the phase was created; K only skips from one second after this, and the
		/// skip tip shows from one to five seconds after it.
		/// </summary>
		private DateTime StartAt = DateTime.Now;
		/// <summary>
		/// While this lies in the future Draw keeps the skip tip visible; Update pushes it four
		/// seconds ahead whenever another key or a mouse button is used.
		/// </summary>
		DateTime kTipEndsWhen = DateTime.Now;

		private Cinematic Cinematic;
		/// <summary>
		/// Pictures that Draw renders; a picture joins on its first FadeIn and is never removed, so
		/// a faded-out picture stays in the list at alpha 0.
		/// </summary>
		private List<CinematicPicture> Pictures;
		/// <summary>
		/// Events that have started and not yet run past their Length; Update advances each one
		/// every frame.
		/// </summary>
		private List<CinematicEvent> EventsHappening;
		/// <summary>
		/// Cinematic time in seconds, equal to the sound position; calendar keys are compared
		/// against it.
		/// </summary>
		private float CurrentTime;
		private Boolean Ending;
		/// <summary>
		/// Sound position at the previous Update, used to turn the channel position into a
		/// per-frame delta.
		/// </summary>
		private float timeDuringLastUpdate;
		/// <summary>
		/// Opacity of the black overlay during the exit fade, from 0 to 1; the phase pops when it
		/// reaches 1.
		/// </summary>
		private float EndingAlpha;

		/// <summary>
		/// Its FMOD channel position is the cinematic clock, so pictures and subtitles stay in step
		/// with the audio even when frames are slow.
		/// </summary>
		Auxiliary.FSound CinematicSound;

		/// <summary>
		/// Throws for an unknown id; every listed id assigns CinematicSound before it is played at
		/// the end.
		/// </summary>
		public CinematicPhase(CinematicID id, ContentManager content)
		{
			Equatec.SendEvent(Equatec.PLAYCINEMATIC, id.ToString());
			this.CinematicID = id;
			this.Cinematic = new Cinematic();
			this.Pictures = new List<CinematicPicture>();
			this.EventsHappening = new List<CinematicEvent>();
			// Every case loads its own sound, builds its pictures and schedules its events;
			// subtitles are scheduled after picture events with later times, so playback relies on
			// the calendar yielding the smallest key first.
			switch (id)
			{
				case CinematicID.Prologue:
					CinematicSound = Auxiliary.Audio.LoadSoundFromAudioSubfolder("PrologueVersion1");

					// The float passed with each texture is the picture's per-instance value kept
					// in the CinematicPicture; layering between pictures is read from ZLevel in
					// Draw.
					var cinematic_01_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\Canterlot"), 0.5f);
					var cinematic_02_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\PrologueTitle"), 0.1f);
					var cinematic_03_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\EquestriaMap"), 0.5f);
					var cinematic_04_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\Ponyville"), 0.5f);
					var cinematic_05_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\LibraryOutside"), 0.5f);
					var cinematic_06_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\LibraryWithSpike"), 0.5f);

					// FadeIn events carry a zero strength and use only their Length: a Length of 1
					// raises alpha from 0 to 1 over one second of sound time.
					this.Cinematic.Schedule(0.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_02_01, 0.00f, 1));
					this.Cinematic.Schedule(7.9f, new CinematicEvent(CinematicEventType.FadeOut, cinematic_02_01, 0.00f, 1));
					// Three events at the same key cross-fade the title out over one second while
					// the next picture fades in over three and starts a slow zoom at 0.01 per
					// second.
					this.Cinematic.Schedule(7.9f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_01_01, 0.00f, 3));
					this.Cinematic.Schedule(7.9f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_01_01, 0.01f));
					this.Cinematic.Schedule(17.9f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_03_01, 0.00f, 3));
					// SetZoom and SetOffset apply instantly; the negative ZoomIn strength then
					// shrinks the picture by 0.04 zoom per second.
					this.Cinematic.Schedule(17.9f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_03_01, 2f));
					this.Cinematic.Schedule(17.9f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_03_01, new Vector2(0f, -.1f), 0));
					this.Cinematic.Schedule(17.9f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_03_01, -0.04f));
					// MoveTo takes an absolute target offset; starting from (0, -0.1), reaching
					// (0.1, 0.25) over 5 seconds becomes a velocity of (0.02, 0.07) per second.
					this.Cinematic.Schedule(21.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_03_01, new Vector2(0.1f, 0.25f), 5));
					// Starts where the previous move ends, so its velocity is worked out from
					// (0.1, 0.25) towards (-0.1, 0.1) over 10 seconds.
					this.Cinematic.Schedule(26.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_03_01, new Vector2(-0.1f, .1f), 10));
					this.Cinematic.Schedule(31.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_04_01, 0.00f, 1));
					this.Cinematic.Schedule(31.0f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_04_01, 0.02f));
					this.Cinematic.Schedule(36.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_05_01, 0.00f, 1));
					this.Cinematic.Schedule(36.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_05_01, 0.77f));
					this.Cinematic.Schedule(36.0f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_05_01, 0.02f));
					this.Cinematic.Schedule(42.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_06_01, 0.00f, 1));
					this.Cinematic.Schedule(42.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_06_01, 0.7f));
					this.Cinematic.Schedule(42.0f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_06_01, 0.02f));
					// The map picture is already in Pictures from its first FadeIn. These events
					// reset its offset and zoom and raise its ZLevel to 0.7, so the FrontToBack
					// sort draws it over the pictures at lower levels. It then fades in again from
					// alpha 0.
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_03_01, Vector2.Zero, 0));
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_03_01, 1.4f));
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_03_01, 0.7f));
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.SetAlpha, cinematic_03_01, 0f));
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_03_01, 0f, 3));
					this.Cinematic.Schedule(45.0f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_03_01, 0.09f, 4.5f));
					// Subtitle events replace the subtitle on screen when they start and clear it
					// only if it is still theirs when they end.
					this.Cinematic.Schedule(0.1f, new CinematicEvent("Choir", "The Princess Twilight cometh, behold, behold!"));
					this.Cinematic.Schedule(8.4f, new CinematicEvent("Princess Celestia", "My dearest Princess Twilight, the time has come for you to help me manage Equestria."));
					this.Cinematic.Schedule(13.8f, new CinematicEvent("Princess Celestia", "This won't be easy but I'm positive all of your friends will try their best to help you."));
					this.Cinematic.Schedule(19.4f, new CinematicEvent("Princess Celestia", "But wait, there's more good news!"));
					this.Cinematic.Schedule(21.6f, new CinematicEvent("Princess Celestia", "For the moment, I will only put Ponyville itself under your responsibility,"));
					this.Cinematic.Schedule(26.3f, new CinematicEvent("Princess Celestia", "at least until you finished reading the enclosed book, Learn To Be a Princess in 24 Hours."));
					this.Cinematic.Schedule(33.2f, new CinematicEvent("Princess Celestia", "Fear not, my student, for I know you will do just fine."));
					this.Cinematic.Schedule(38.1f, new CinematicEvent("Spike", "Undersigned, Princess Celestia of Equestria."));
					this.Cinematic.Schedule(43.2f, new CinematicEvent("Spike", "Twilight! That's amazing! Now you can finally establish that Dragon Appreciation Day I've been telling you about."));
					// FadeToExit takes no picture; when started it begins the one-second fade to
					// black that ends the phase.
					this.Cinematic.Schedule(49.5f, new CinematicEvent(CinematicEventType.FadeToExit, (CinematicPicture) null));

					break;

				case CinematicID.Chapter2Intro:
					CinematicSound = Auxiliary.Audio.LoadSoundFromAudioSubfolder("Chapter2Version1");

					var cinematic_10_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\blackMatte"), 0.4f);
					var cinematic_11_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\Appleloosa"), 0.5f);
					var cinematic_11_03 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\NightSky"), 0.5f);
					var cinematic_12_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\MoonSurface"), 0.5f);
					var cinematic_12_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\earth"), 0.5f);
					var cinematic_12_03 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\CelestiaFull"), 0.5f);

					// The same texture is wrapped in several CinematicPicture objects so each copy
					// keeps its own alpha, zoom, offset and layer.
					var cinematic_13_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\meteor"), .7f);
					var cinematic_14_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\meteor"), .5f);
					var cinematic_14_03 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\meteor"), .5f);
					var cinematic_15_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\meteor2"), .7f);

					var cinematic_16_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\chapter2Intro"), 0.5f);
					var cinematic_17_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\draconequusMedium"), 0.5f);
					var cinematic_17_03 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\draconequusMedium"), 0.5f);
					var cinematic_18_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\draconequusMedium"), 0.5f);

					// Keys in this script may be whole or fractional seconds; the calendar orders
					// them by value, not by the order they are written.
					this.Cinematic.Schedule(0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_16_01, 0.00f, 1));
					this.Cinematic.Schedule(2f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_10_01, 0.00f, 1));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.FadeOut, cinematic_16_01, 0.00f, 1));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_11_03, 0.00f, 3));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_11_03, 0.96f));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_11_03, 0.01f));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_11_03, new Vector2(0.0f, -.1f), 5));

					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_12_01, 0.00f, 1));
					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_12_01, 1.2f));
					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_12_01, new Vector2(.3f, 0f), 0f));
					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_12_01, new Vector2(-.25f, -.1f), 10));
					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_12_03, 0.00f, 1));
					this.Cinematic.Schedule(11.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_12_03, new Vector2(-.3f, 0), 0f));
					// A FadeIn of 0.01 seconds gives a fade rate of 100 per second, so the meteor
					// appears at full alpha within a frame or two.
					this.Cinematic.Schedule(20f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_13_01, 0.00f, 0.01f));
					// An offset of (0, 2) shifts the picture up by twice its drawn height, off
					// screen. The MoveTo to (3.2, -2) over 2 seconds then sweeps it at (1.6, -2)
					// per second, leftwards and down across the frame.
					this.Cinematic.Schedule(20.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_13_01, new Vector2(0, 2), 0f));
					this.Cinematic.Schedule(20.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_13_01, new Vector2(3.2f, -2f), 2f));
					this.Cinematic.Schedule(21.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_15_01, 0.00f, 0.01f));
					this.Cinematic.Schedule(21.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_15_01, new Vector2(-2, 2), 0f));
					this.Cinematic.Schedule(21.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_15_01, new Vector2(3.2f, -2f), 3f));
					this.Cinematic.Schedule(23.5f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_12_02, 0.00f, 1));
					this.Cinematic.Schedule(24.5f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_13_01, 0.00f, .1f));
					// Keys are staggered by 0.01 seconds so the catch-up loop in Update starts
					// SetOffset before MoveTo; MoveTo reads the current offset when it starts to
					// compute its velocity.
					this.Cinematic.Schedule(24.51f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_13_01, new Vector2(0, 1.5f), 0f));
					this.Cinematic.Schedule(24.52f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_13_01, new Vector2(0, 0), 10f));
					this.Cinematic.Schedule(24.52f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_13_01, 0.1f, 4));
					this.Cinematic.Schedule(25.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_15_01, 0.00f, .1f));
					this.Cinematic.Schedule(25.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_15_01, new Vector2(0, -1.5f), 0f));
					this.Cinematic.Schedule(25.02f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_15_01, new Vector2(.1f, 0), 10f));
					this.Cinematic.Schedule(25.02f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_15_01, 0.1f, 4));

					this.Cinematic.Schedule(25.5f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_14_01, 0.00f, .1f));
					this.Cinematic.Schedule(25.51f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_14_01, new Vector2(-1.5f, 0f), 0f));
					this.Cinematic.Schedule(25.52f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_14_01, new Vector2(0f, -.1f), 10f));
					this.Cinematic.Schedule(25.52f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_14_01, 0.1f, 4));

					this.Cinematic.Schedule(26.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_14_03, 0.00f, .1f));
					this.Cinematic.Schedule(26.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_14_03, new Vector2(1.5f, 0f), 0f));
					this.Cinematic.Schedule(26.02f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_14_03, new Vector2(-0.1f, 0.1f), 10f));
					this.Cinematic.Schedule(26.02f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_14_03, 0.1f, 4));

					// Dropping all four meteor copies to ZLevel 0.5 lets the next picture, faded
					// in at the same key, be layered relative to them.
					this.Cinematic.Schedule(29f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_13_01, 0.5f));
					this.Cinematic.Schedule(29f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_14_01, 0.5f));
					this.Cinematic.Schedule(29f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_14_03, 0.5f));
					this.Cinematic.Schedule(29f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_15_01, 0.5f));

					this.Cinematic.Schedule(29.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_11_02, 0.00f, 1));

					// This meteor copy is reused a third time: instant fade, unit zoom, raised
					// layer and a new start offset before another sweep.
					this.Cinematic.Schedule(30.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_13_01, 0.00f, .01f));
					this.Cinematic.Schedule(30.0f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_13_01, 1f));
					this.Cinematic.Schedule(30.0f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_13_01, 0.7f));
					this.Cinematic.Schedule(30.0f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_13_01, new Vector2(0, 2), 0f));
					this.Cinematic.Schedule(30.0f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_13_01, new Vector2(1f, -2.8f), 4f));

					this.Cinematic.Schedule(34.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_17_02, 0.00f, 1));
					this.Cinematic.Schedule(34.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_17_02, new Vector2(.1f, -0.3f), 0f));

					this.Cinematic.Schedule(35.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_17_03, 0.00f, 1));
					this.Cinematic.Schedule(35.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_17_03, new Vector2(.6f, 0), 0f));

					this.Cinematic.Schedule(36.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_18_01, 0.00f, 1));
					this.Cinematic.Schedule(36.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_18_01, new Vector2(1.4f, .28f), 0f));

					// Subtitle keys here interleave with the picture events above, which works
					// because the calendar orders by key.
					this.Cinematic.Schedule(7.2f, new CinematicEvent("Princess Celestia", "Luna, my sister! Where are you?"));
					this.Cinematic.Schedule(11, new CinematicEvent("Princess Celestia", "Where are you, Luna? I am so worried."));
					this.Cinematic.Schedule(15.6f, new CinematicEvent("Princess Celestia", "She's gone. I cannot believe this."));
					this.Cinematic.Schedule(18.4f, new CinematicEvent("Princess Celestia", "She would not have abandoned me willingly."));
					this.Cinematic.Schedule(21.5f, new CinematicEvent("Princess Celestia", "And what are those things? [asteroid flyby]"));
					this.Cinematic.Schedule(25.0f, new CinematicEvent("Environment", "[meteor impacts] [faster music]"));
					this.Cinematic.Schedule(31f, new CinematicEvent("Princess Celestia", "Luna, where are you? You must hold the stars!"));
					this.Cinematic.Schedule(36f, new CinematicEvent("Environment", "[draconequus army emerges]"));
					// The exit fade starts at 39 seconds and lasts one second of sound time, after
					// which the phase pops.
					this.Cinematic.Schedule(39f, new CinematicEvent(CinematicEventType.FadeToExit, (CinematicPicture)null));
					break;

				case CinematicID.Chapter3Intro:
					CinematicSound = Auxiliary.Audio.LoadSoundFromAudioSubfolder("Chapter3Version1");

					var cinematic_20_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\Chapter3"), 0.5f);
					var cinematic_21_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\ElementsOfHarmony"), 0.5f);
					var cinematic_22_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\HospitalNightDraconequus"), 0.5f);
					var cinematic_23_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\abstractBackground"), 0.5f);

					var cinematic_23_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\EquestriaMap"), 0.5f);
					var cinematic_23_03 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\CelestiaFull"), 0.6f);
					var cinematic_24_01 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\SpikeSelf"), 0.6f);

					this.Cinematic.Schedule(0.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_20_01, 0.00f, 1));
					this.Cinematic.Schedule(5.0f, new CinematicEvent(CinematicEventType.FadeOut, cinematic_20_01, 0.00f, 1));
					this.Cinematic.Schedule(6.0f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_01, 0.00f, 1));
					this.Cinematic.Schedule(6.01f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_21_01, 0.5f));
					// A ZoomIn with Length 20 grows zoom by 0.1 per second for 20 seconds, from
					// 0.5 to about 2.5.
					this.Cinematic.Schedule(6.01f, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_21_01, 0.1f, 20));
					this.Cinematic.Schedule(11f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_22_01, 0.00f, 1));
					this.Cinematic.Schedule(11.01f, new CinematicEvent(CinematicEventType.FadeOut, cinematic_21_01, 0.00f, 1));
					this.Cinematic.Schedule(12f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_23_03, 0.00f, 1));
					this.Cinematic.Schedule(12.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_23_03, new Vector2(-1.0f, -0.5f), 0));
					// A target (4, -0.5) reached over 200 seconds from (-1, -0.5) gives an X
					// velocity of 0.025 per second, so the picture drifts slowly across while the
					// scene plays.
					this.Cinematic.Schedule(12.02f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_23_03, new Vector2(4f, -0.5f), 200));
					this.Cinematic.Schedule(17f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_24_01, 0.00f, 1));
					this.Cinematic.Schedule(17.01f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_24_01, new Vector2(-2.3f, -0.7f), 0));
					this.Cinematic.Schedule(17.02f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_24_01, new Vector2(4f, -0.7f), 200));
					this.Cinematic.Schedule(40f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_23_01, 0.00f, 1));
					this.Cinematic.Schedule(49f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_01, 0.00f, 1));
					this.Cinematic.Schedule(49f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_21_01, 0.7f));
					this.Cinematic.Schedule(49f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_21_01, 0.7f));
					this.Cinematic.Schedule(49f, new CinematicEvent(CinematicEventType.SetOffset, cinematic_21_01, new Vector2(3f, 0.5f), 0));
					this.Cinematic.Schedule(49f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_21_01, new Vector2(-3f, 0.5f), 11));
					this.Cinematic.Schedule(60f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_23_02, 0.00f, 1));
					this.Cinematic.Schedule(60.01f, new CinematicEvent(CinematicEventType.SetZoom, cinematic_23_02, 2f));
					this.Cinematic.Schedule(60.02f, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_23_02, 0.02f, 40));
					this.Cinematic.Schedule(65f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_23_02, new Vector2(0.3f, -.3f), 10));
					this.Cinematic.Schedule(75f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_23_02, new Vector2(0.3f, .25f), 10));
					this.Cinematic.Schedule(85f, new CinematicEvent(CinematicEventType.MoveTo, cinematic_23_02, new Vector2(-0.3f, .25f), 16));
					// The exit is scheduled at 100 seconds, before the 200-second moves above
					// would finish.
					this.Cinematic.Schedule(100f, new CinematicEvent(CinematicEventType.FadeToExit, (CinematicPicture)null));
					this.Cinematic.Schedule(4.8f, new CinematicEvent("Spike", "The Elements of Harmony! ... They didn't work!"));
					this.Cinematic.Schedule(8.3f, new CinematicEvent("Celestia", "Then it is as I feared."));
					this.Cinematic.Schedule(10.6f, new CinematicEvent("Spike", "But... but what shall we do?"));
					this.Cinematic.Schedule(13, new CinematicEvent("Celestia", "The only thing we can, Spike. We shall become friends."));
					this.Cinematic.Schedule(17.5f, new CinematicEvent("Spike", "Friends? But we already are friends, Princess Celestia."));
					this.Cinematic.Schedule(22.5f, new CinematicEvent("Celestia", "Not true friends. What do you know of me, Spike? Would it fill a paragraph? A few pages, perhaps? We are superficial friends, at best. And this is how it is with everypony."));
					this.Cinematic.Schedule(35.8f, new CinematicEvent("Celestia", "Discord was a minor threat, ended by true friendship of but six ponies. But this armada - this will require all of us, the entire ponykind."));
					this.Cinematic.Schedule(47.2f, new CinematicEvent("Celestia", "Elements of Harmony are but proxies and poor ones at that. The necessary spell, Star Swirl's masterpiece, will require everypony to embrace their element."));
					this.Cinematic.Schedule(58.8f, new CinematicEvent("Celestia", "That spell was never truly cast. Not by him, not by Twilight. It was never designed to be cast by a single unicorn. All of us, even earth ponies and pegasi will need to contribute and that can only ever truly happen if we all form a great network of friendship."));
					this.Cinematic.Schedule(79f, new CinematicEvent("Spike", "But how do we do that? You know just how much work it took to get us here."));
					this.Cinematic.Schedule(84.5f, new CinematicEvent("Celestia", "Twilight will find a way, I'm sure. But for now, dear Spike, let me tell you about a bit about myself."));
					this.Cinematic.Schedule(92.8f, new CinematicEvent("Celestia", "The day I got my cutie mark was dark and gloomy, with black thunderclouds roiling over our heads. It was very depressing, so [fade out]"));

					break;


				case CinematicID.AndChaosWillCome:

					CinematicSound = Auxiliary.Audio.LoadSoundFromAudioSubfolder("AndChaosWillCome");

					// This picture takes a texture already held by Data instead of loading one
					// through the content manager.
					var cinematic_50_01 = new CinematicPicture(Data.AndChaosWillComeTexture, 0.5f);

					this.Cinematic.Schedule(00f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_50_01, 0.00f, 1));
					this.Cinematic.Schedule(43.5f, new CinematicEvent(CinematicEventType.FadeToExit, (CinematicPicture)null));

					break;

				case CinematicID.Ending:
					CinematicSound = Auxiliary.Audio.LoadSoundFromAudioSubfolder("EndingVersion1");

					var cinematic_18_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\abstractBackground"), 0.5f);
					var cinematic_19_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\Appleloosa"), 0.5f);
					var cinematic_20_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\ElementsOfHarmony"), 0.5f);
					var cinematic_21_02 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\EquestriaMap"), 0.5f);
					var cinematic_21_04 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\HospitalNightDraconequus"), 0.7f);
					var cinematic_21_05 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\HospitalNight"), 0.7f);
					var cinematic_21_06 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\PonyvilleNightDraconequus"), 0.7f);
					var cinematic_21_07 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\PonyvilleNight"), 0.7f);
					var cinematic_21_08 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\princessfinal"), 0.9f);
					var cinematic_21_09 = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\congratulations"), 0.9f);
					// A white picture used for flash transitions between scenes.
					var whiteMatte = new CinematicPicture(content.Load<Texture2D>(@"Cinematics\whiteMatte"), 0.8f);

					this.Cinematic.Schedule(0, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_02, 0.00f, 1));
					this.Cinematic.Schedule(0, new CinematicEvent(CinematicEventType.SetZoom, cinematic_21_02, 0.8f));
					this.Cinematic.Schedule(0, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_21_02, 0.01f, 20));
					this.Cinematic.Schedule(12, new CinematicEvent(CinematicEventType.FadeIn, cinematic_18_02, 0.00f, 1));
					this.Cinematic.Schedule(13, new CinematicEvent(CinematicEventType.FadeIn, cinematic_20_02, 0.00f, 1));
					this.Cinematic.Schedule(13, new CinematicEvent(CinematicEventType.SetZoom, cinematic_20_02, 0.9f));
					this.Cinematic.Schedule(13, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_20_02, 0.1f, 10));
					// Each flash fades the white picture in over half a second, swaps the scene
					// beneath it almost instantly and fades the white picture out again.
					this.Cinematic.Schedule(22, new CinematicEvent(CinematicEventType.FadeIn, whiteMatte, 0.00f, 0.5f));
					this.Cinematic.Schedule(22.55f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_18_02, 0.00f, 1));
					this.Cinematic.Schedule(22.55f, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_18_02, 0.6f));
					this.Cinematic.Schedule(22.6f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_04, 0.00f, 0.01f));
					this.Cinematic.Schedule(22.7f, new CinematicEvent(CinematicEventType.FadeOut, whiteMatte, 0.00f, 0.5f));
					this.Cinematic.Schedule(28, new CinematicEvent(CinematicEventType.FadeIn, whiteMatte, 0.00f, 0.5f));
					this.Cinematic.Schedule(28.6f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_05, 0.00f, 0.01f));
					this.Cinematic.Schedule(28.7f, new CinematicEvent(CinematicEventType.FadeOut, whiteMatte, 0.00f, 0.5f));
					this.Cinematic.Schedule(31, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_07, 0.00f, 0.5f));
					this.Cinematic.Schedule(34, new CinematicEvent(CinematicEventType.FadeIn, whiteMatte, 0.00f, 0.5f));
					this.Cinematic.Schedule(34.6f, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_06, 0.00f, 0.01f));
					this.Cinematic.Schedule(34.7f, new CinematicEvent(CinematicEventType.FadeOut, whiteMatte, 0.00f, 0.5f));
					// The opening map picture is reused. It is raised in layer, set to alpha 0,
					// faded in again and zoomed out slowly for 20 seconds.
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_21_02, 0.7f));
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.SetAlpha, cinematic_21_02, 0.0f));
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_02, 0.00f, 1));
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.SetZoom, cinematic_21_02, 1f));
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.SetZOrder, cinematic_21_02, 0.71f));
					this.Cinematic.Schedule(38, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_21_02, 0.02f, 20));
					this.Cinematic.Schedule(50, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_08, 0.00f, 1));
					this.Cinematic.Schedule(50, new CinematicEvent(CinematicEventType.ZoomOut, cinematic_21_08, 0.02f, 20));
					this.Cinematic.Schedule(59, new CinematicEvent(CinematicEventType.FadeIn, cinematic_21_09, 0.00f, 1));
					this.Cinematic.Schedule(59, new CinematicEvent(CinematicEventType.ZoomIn, cinematic_21_09, 0.05f, 20));
					// The first subtitle starts at one second.
					this.Cinematic.Schedule(1, new CinematicEvent("Equestria", "Simul stamus! Seorsum cadamus!"));
					this.Cinematic.Schedule(11.7f, new CinematicEvent("Spike", "From all of us together, together we are friends.\nWith the marks of our destinies made one, there is magic without end!"));
					this.Cinematic.Schedule(20.8f, new CinematicEvent("Spike", "In the end - victory! Equestrian ponies joined together and in a blinding flash of light, the draconequi just disappeared."));
					this.Cinematic.Schedule(32.7f, new CinematicEvent("Spike", "The Night of the Falling Stars took its toll but for all the sadness it brought, it also taught all ponies a valuable lesson."));
					this.Cinematic.Schedule(42.3f, new CinematicEvent("Spike", "That friendship, indeed, is magic. And while it's not always easy, there's no doubt it's worth fighting for."));
					this.Cinematic.Schedule(51.2f, new CinematicEvent("Spike", "And what of our Princess who so bravely fought while others were led?"));
					this.Cinematic.Schedule(56.4f, new CinematicEvent("Spike", "Her story does not end here,"));
					this.Cinematic.Schedule(59.7f, new CinematicEvent("Spike", "for new adventures still await and new lessons are yet to be learned."));
					// Exit begins at 69 seconds.
					this.Cinematic.Schedule(69, new CinematicEvent(CinematicEventType.FadeToExit, (CinematicPicture)null));
					break;

				default:
					// Any id without a case aborts construction before sound or music is touched.
					throw new Exception("This cinematic does not exist.");
			}

			// Start from cinematic time zero; Update overwrites this with the sound position on
			// its first call.
			this.CurrentTime = 0;

			// Background music is paused for the cinematic and resumed in Update just before the
			// phase pops.
			ImprovedGame.Main.PauseBackgroundMusic();
			//Starts the cinematic sound
			CinematicSound.Play();

			//Zeros the time, since the beginning of the cinematic.
			this.timeDuringLastUpdate = 0f;
		}

		/// <summary>
		/// Draws pictures, subtitles, bars, tip, exit overlay and timestamp in that order; later
		/// layers cover earlier ones, so the bars hide any picture that is larger than the 4:3
		/// area.
		/// </summary>
		public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
		{
			// The cinematic area is always 4:3, letterboxed or pillarboxed within the screen.
			var aspect = ((float)Root.ScreenWidth) / ((float)Root.ScreenHeight);

			int screenXOffset;
			int screenYOffset;
			int screenRealWidth;
			int screenRealHeight;

			// Wider screens keep full height and centre a 4:3 width: at 1920x1080 the area is 1440
			// wide with a 240-pixel offset on each side.
			if (aspect >= 4 / 3f)
			{
				screenYOffset = 0;
				screenRealHeight = Root.ScreenHeight;
				screenRealWidth = (Root.ScreenHeight * 4) / 3;
				screenXOffset = (Root.ScreenWidth - screenRealWidth) / 2;
			}
			else
			{
				// Taller screens keep full width: at 1280x1024 the area is 960 high with a
				// 32-pixel offset above and below.
				screenXOffset = 0;
				screenRealWidth = Root.ScreenWidth;
				screenRealHeight = (Root.ScreenWidth * 3) / 4;
				screenYOffset = (Root.ScreenHeight - screenRealHeight) / 2;
			}

			var screenRect = new Rectangle(screenXOffset, screenYOffset, screenRealWidth, screenRealHeight);

			// A white backdrop shows wherever no opaque picture covers the area.
			Primitives.FillRectangle(Root.Screen, Color.White);

			// The caller's batch is ended and restarted with FrontToBack sorting so each picture's
			// ZLevel, passed as layer depth, decides the stacking; pictures with larger ZLevel
			// draw later and appear on top.
			sb.End();

			sb.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
			foreach (var picture in this.Pictures)
			{
				// The zoom is scaled by the area width relative to 1024, so pictures grow on
				// larger screens.
				var zoomComponent = (picture.Zoom * (screenRect.Width / 1024f + 1)) / 2;

				var spriteRect = screenRect;
				var textureWidth = picture.Texture.Width;
				var textureHeight = picture.Texture.Height;

				// The size factor simplifies to Zoom*(width/1024+1)-1: with a 1024-wide area and
				// Zoom 1 the texture is drawn at its own size, and with a 1440-wide area about
				// 1.41 times that.
				var zoomedWidth = (int)(textureWidth * (2 * (zoomComponent - 1) + 1));
				var zoomedHeight = (int)(textureHeight * (2 * (zoomComponent - 1) + 1));

				var screenCenter = Root.ScreenWidth / 2;
				var screenMiddle = Root.ScreenHeight / 2;

				// The picture is centred on the screen, then moved by its offset as a fraction of
				// its drawn size: an X offset of 0.1 on a 1000-pixel-wide picture moves it 100
				// pixels left, and positive Y moves it up.
				spriteRect = new Rectangle(Root.ScreenWidth / 2 - zoomedWidth / 2 - (int)(picture.OffsetPercentage.X * zoomedWidth),
										   Root.ScreenHeight / 2 - zoomedHeight / 2 - (int)(picture.OffsetPercentage.Y * zoomedHeight),
										   zoomedWidth, zoomedHeight);

				// Alpha in 0..1 is scaled to 0..255 for the tint; the layer depth is the picture's
				// ZLevel.
				sb.Draw(picture.Texture, spriteRect, null, Data.Alpha(Color.White, (int)(255f * picture.Alpha)), 0, Vector2.Zero, SpriteEffects.None, picture.ZLevel);
			}
			sb.End();

			// Interface elements are drawn in a default batch, in call order, on top of the
			// pictures.
			sb.Begin();

			if (this.CurrentSubtitleText != "")
			{
				// The subtitle box sits 10 pixels inside the bottom of the 4:3 area and is 90
				// pixels tall.
				Rectangle textRect = new Rectangle(screenRect.X + 10, screenRect.Bottom - 100, screenRect.Width - 20, 90);

				if (this.CurrentSubtitleText != "")
				{
					Primitives.DrawAndFillRoundedRectangle(textRect, Color.FromNonPremultiplied(255, 255, 255, 150), Color.Black);
					Primitives.DrawSingleLineText(this.CurrentSubtitleActor, new Vector2(textRect.X + 10, textRect.Y + 10), Color.Black, Data.FontBold);
				}
				// The actor name fills the first line of the box; the justified text uses the area
				// below it, inset by 10 pixels.
				Primitives.DrawMultiLineText(this.CurrentSubtitleText,
										 new Rectangle(textRect.X + 10, textRect.Y + 30, textRect.Width - 20, textRect.Height - 40),
										 Color.Black, Data.FontNormal, Primitives.TextAlignment.Justified);
			}

			// Four black bars cover the top, bottom, left and right outside the 4:3 area.
			Primitives.FillRectangle(new Rectangle(0, 0, Root.ScreenWidth, screenRect.Y), Color.Black);
			Primitives.FillRectangle(new Rectangle(0, screenRect.Bottom, Root.ScreenWidth, Root.ScreenHeight - screenRect.Bottom), Color.Black);
			Primitives.FillRectangle(new Rectangle(0, 0, screenRect.X, Root.ScreenHeight), Color.Black);
			Primitives.FillRectangle(new Rectangle(screenRect.Right, 0, Root.ScreenWidth - screenRect.Right, Root.ScreenHeight), Color.Black);

			// Measured in wall time, not sound time, so the tip timing is unaffected by
			// fast-forward.
			var diference = DateTime.Now - StartAt;
			//Shows a tip when the cinematic begins and also at the player's request.
			if ((diference.TotalSeconds >= 1 && diference.TotalSeconds < 5) || kTipEndsWhen > DateTime.Now)
			{
				Primitives.DrawMultiLineText("Press [K] to skip this cutscene.",
										 new Rectangle(0, screenRect.Y, Root.ScreenWidth, 40), Color.Black, null,
										 Primitives.TextAlignment.Center);

			}

			// The exit overlay covers the whole screen, bars and subtitles included.
			if (this.Ending)
			{
				Primitives.FillRectangle(Root.Screen, Color.FromNonPremultiplied(0, 0, 0, (int)(255f * this.EndingAlpha)));
			}

			// The timestamp is drawn first in black, one pixel up and left, then in white, so it
			// reads on both light and dark backgrounds.
			var cinematicTimeLabel = "Timestamp: " + CurrentTime.ToString();
			Primitives.DrawSingleLineText(cinematicTimeLabel,
				new Vector2(Root.ScreenWidth - 150 - 1, Root.ScreenHeight - 22 - 1), Color.Black, Data.FontSmall);
			Primitives.DrawSingleLineText(cinematicTimeLabel,
				new Vector2(Root.ScreenWidth - 150, Root.ScreenHeight - 22), Color.White, Data.FontSmall);
		}
		/// <summary>
		/// Work in each call: optional fast-forward, clock from sound position, advancing running
		/// events, starting due events, skip input, then the exit fade.
		/// </summary>
		public override void Update(Game game, float elapsedSeconds)
		{
			uint position;
			// Holding F moves the sound position forward by four times the frame time in addition
			// to normal playback, so the cinematic runs at about five times speed; at 16 ms per
			// frame that is a 64 ms jump.
			if (Root.Keyboard_NewState.IsKeyDown(Keys.F))
			{
				position = 0;
				CinematicSound.Channel.getPosition(ref position, TIMEUNIT.MS);
				CinematicSound.Channel.setPosition(position + (uint)((int)(elapsedSeconds * 4f * 1000)), TIMEUNIT.MS);
				elapsedSeconds = elapsedSeconds * 5;
			}
			// The elapsed time is replaced by the change in sound position, so everything below
			// advances in sound time.
			uint soundPosition = 0;
			CinematicSound.Channel.getPosition(ref soundPosition, TIMEUNIT.MS);
			float soundTime = ((int)soundPosition) / 1000f;
			elapsedSeconds = soundTime - this.timeDuringLastUpdate;
			this.timeDuringLastUpdate = soundTime; this.CurrentTime = soundTime;

			// Walks the list backwards so RemoveAt does not shift the events still to be visited.
			for (int i = this.EventsHappening.Count() - 1; i >= 0; i--)
			{
				var evt = this.EventsHappening[i];
				evt.ProcessedFor += elapsedSeconds;
				// The step is clamped to the event's remaining time: with Length 1, 0.95 already
				// processed and a 0.1 delta, ProcessedFor becomes 1.05 and the step is 0.05.
				var step = elapsedSeconds - Math.Max(0f, evt.ProcessedFor - evt.Length); // no further than the event's end

				// A finished event is removed, but the switch below still applies its final
				// clamped step, so the fade or move lands exactly on its end value.
				if (evt.ProcessedFor > evt.Length)
				{
					this.ExecuteEventEnd(evt);
					this.EventsHappening.RemoveAt(i);
				}

				// The fade rate per second makes alpha go from 0 to 1 over Length seconds.
				var fadeRate = 1.0f / evt.Length;
				switch (evt.Type)
				{
					case CinematicEventType.FadeIn:
						// Alpha is clamped to 1, so rounding in the last step cannot overshoot.
						evt.Picture.Alpha += fadeRate * step;
						if (evt.Picture.Alpha > 1f)
							evt.Picture.Alpha = 1f;
						break;

					case CinematicEventType.FadeOut:
						evt.Picture.Alpha -= fadeRate * step;
						if (evt.Picture.Alpha < 0f)
							evt.Picture.Alpha = 0.0f;
						break;

					case CinematicEventType.ZoomIn:
						// Strength is a zoom change per second; negative strengths reverse the
						// direction.
						evt.Picture.Zoom += evt.Strength * step;
						break;

					case CinematicEventType.ZoomOut:
						evt.Picture.Zoom -= evt.Strength * step;
						break;

					case CinematicEventType.MoveTo:
						// Vector was turned into a per-second velocity when the event started.
						evt.Picture.OffsetPercentage += evt.Vector * step;
						break;
				}
			}

			// Starts every calendar event that is due in one frame, so a large time jump such as
			// fast-forward catches up on all missed events.
			var goAround = true;
			while (goAround)
			{
				goAround = false;
				if (this.Cinematic.Calendar.IsEmpty)
					break;

				KeyValuePair<float, CinematicEvent> next = Cinematic.Calendar.Peek();

				// New events start now but first advance on the next update; setup events run
				// their start code here immediately.
				if (next.Key <= this.CurrentTime)
				{
					var ev = this.Cinematic.Calendar.DequeueValue();
					this.EventsHappening.Add(ev);
					this.ExecuteEventStart(ev);
					goAround = true;
				}
			}

			// K skips only after the first second, so a key held when the cinematic opened does
			// not skip it at once.
			var diference = DateTime.Now - StartAt;
			if (diference.TotalSeconds >= 1)
			{
				if (Root.WasKeyPressed(Keys.K))
				{
					// EndingAlpha is reset only on entering the exit fade, so pressing K again
					// during the fade does not restart it.
					if (!Ending)
						this.EndingAlpha = 0f;
					this.Ending = true;
				}
				//refreshes the timer for tip dialog to disappear if at least onle button is pressed
				else if (Root.Keyboard_NewState.GetPressedKeys().Count() != 0 || Root.WasMouseLeftClick || Root.WasMouseRightClick)
					kTipEndsWhen = DateTime.Now.AddSeconds(4);
			}

			if (this.Ending)
			{
				// The overlay becomes fully opaque after one second of sound time.
				this.EndingAlpha += elapsedSeconds;
				if (this.EndingAlpha >= 1f)
				{
					// The sound is stopped and background music resumed before the phase is
					// popped.
					CinematicSound.Stop();
					ImprovedGame.Main.ResumeBackgroundMusic();
					Root.PopFromPhase();
				}
			}

			base.Update(game, elapsedSeconds);
		}

		/// <summary>
		/// Only subtitles need cleanup when they end; the other event types leave their final state
		/// on the picture.
		/// </summary>
		private void ExecuteEventEnd(CinematicEvent endingEvent)
		{
			switch (endingEvent.Type)
			{
				case CinematicEventType.Subtitle:
					// The subtitle is cleared only if it is still this event's, so an older
					// subtitle ending cannot erase a newer one that replaced it.
					if (this.CurrentSubtitleActor == endingEvent.SubtitleActor &&
						this.CurrentSubtitleText == endingEvent.SubtitleContent)
					{
						this.CurrentSubtitleActor = "";
						this.CurrentSubtitleText = "";
					}
					break;
			}
		}

		/// <summary>
		/// Runs once when an event leaves the calendar, before any per-frame stepping; set-type
		/// events finish their work here.
		/// </summary>
		private void ExecuteEventStart(CinematicEvent startingEvent)
		{
			switch (startingEvent.Type)
			{
				case CinematicEventType.Subtitle:
					this.CurrentSubtitleActor = startingEvent.SubtitleActor;
					this.CurrentSubtitleText = startingEvent.SubtitleContent;
					break;

				case CinematicEventType.FadeIn:
					// A picture joins Pictures on its first FadeIn and always restarts from alpha
					// 0, which is why reused pictures fade in again from transparent.
					if (!this.Pictures.Contains(startingEvent.Picture))
						this.Pictures.Add(startingEvent.Picture);
					startingEvent.Picture.Alpha = 0f;
					break;

				// Scheduled exits share the fade with the K skip and also avoid resetting a fade
				// already running.
				case CinematicEventType.FadeToExit:
					if (!this.Ending)
						this.EndingAlpha = 0f;
					this.Ending = true;
					break;

				case CinematicEventType.SetZoom:
					// Set-type events take Length 0, so Update removes them on its next call with
					// a positive delta.
					startingEvent.Length = 0f;
					startingEvent.Picture.Zoom = startingEvent.Strength;
					break;

				case CinematicEventType.SetOffset:
					startingEvent.Picture.OffsetPercentage = startingEvent.Vector;
					startingEvent.Length = 0;
					break;

				case CinematicEventType.SetZOrder:
					startingEvent.Picture.ZLevel = startingEvent.Strength;
					startingEvent.Length = 0;
					break;
				case CinematicEventType.SetAlpha:
					startingEvent.Picture.Alpha = startingEvent.Strength;
					startingEvent.Length = 0;
					break;

				// Converts the absolute target into a velocity from the picture's current offset,
				// so MoveTo must start after any SetOffset for the same picture.
				case CinematicEventType.MoveTo: startingEvent.Vector = (startingEvent.Vector - startingEvent.Picture.OffsetPercentage) / startingEvent.Length; break;
				// These events need no start work; their effect is applied each frame in Update.
				case CinematicEventType.FadeOut:
				case CinematicEventType.ZoomOut:
				case CinematicEventType.ZoomIn:
					break;
				default: break;
			}

		}
	}
}
