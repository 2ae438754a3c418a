using System;
using System.IO;
using System.Xml.Serialization;
using Auxiliary;
using Cother;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Starbound.RealmFactoryCore;
using System.Collections.Generic;

namespace PrincessCivilization
{
    /// <summary>
    /// Game host. It reads command-line options, loads all content and data, rotates background
    /// music and drives Root.
    /// </summary>
    public class ImprovedGame : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
    	FSound BackgroundMusic;
        static public ImprovedGame Main;

        public void PauseBackgroundMusic()
        {
            BackgroundMusic.Paused = true;
        }

        public void ResumeBackgroundMusic()
        {
            BackgroundMusic.Paused = false;
        }

        static private Session _sessionInProgress;

        /// <summary>
        /// Assigning a session switches the pony/non-pony mode to match it. Assigning null leaves
        /// the current mode unchanged.
        /// </summary>
        static public Session SessionInProgress
        {
            get => _sessionInProgress;
            set
            {
                _sessionInProgress = value;
                if (value != null)
                {
                    if (value.IsPony)
                        Version.SwitchToPony();
                    else
                        Version.SwitchToNonPony();
                }
            }
        }

        private bool PreferredFullscreen;

        public bool TrackingPermitted;

        private List<FSound> BackgroundMusicTracks = new List<FSound>();

        private Resolution PreferredResolution = new Resolution(1024, 768);

        public ImprovedGame()
        {
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            /* CHECK COMMAND LINE ARGUMENTS */

            string[] args = Environment.GetCommandLineArgs();

            // Arguments are positional: [1] WIDTHxHEIGHT (e.g. "1280x720"), [2] "fullscreen", [3]
            // "allowtracking", [4] "pony" or "nonpony". To pass a later one, the earlier ones must
            // be given too. A malformed resolution aborts startup.
            if (args.Length >= 2)
            {
                try
                {
                    string[] parameters = args[1].Split('x');
                    int width = int.Parse(parameters[0]);
                    int height = int.Parse(parameters[1]);
                    this.PreferredResolution = new Resolution(width, height);
                }
                catch
                {
                    throw new Exception("You have passed incorrect resolution parameter to this game.");
                }
            }
            if (args.Length >= 3)
            {
                if (args[2] == "fullscreen") // require exact string
                    this.PreferredFullscreen = true;
            }

            // allow for telemetry
            if (args.Length >= 4)
            {
                if (args[3] == "allowtracking")
                    this.TrackingPermitted = true;
            }

            // force either pony version or nonpony version
            if (args.Length >= 5)
            {
                // Any other value leaves the mode unchanged. Loading a session later switches it
                // again through SessionInProgress.
                if (args[4] == "pony")
                    Version.SwitchToPony();
                else if (args[4] == "nonpony")
                    Version.SwitchToNonPony();
            }

            /* END COMMAND LINE ARGUMENTS */

            // this is the master object that allows us to access the game instance
            // from nested data in the game that doesn't necessarily hold this object
            // as its own member
            ImprovedGame.Main = this;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Root.EXECUTE_DoNotLoadXXLTextures = true;
            
            Root.Init(this, spriteBatch, graphics, PreferredResolution, false);
            // Applied after Root.Init, which receives the resolution but not the fullscreen
            // preference.
            Root.IsFullscreen = PreferredFullscreen;


            // Textures and fonts come first. The XML data is loaded next, and the intro phase is
            // pushed only after everything is loaded.
            LoadTextures();
            
            Quest.LoadQuests();
            FriendshipProblem.LoadFriendshipProblems();
           	LoreChapter.LoadLore();
            Festival.LoadFestivals();
            SFX.LoadSoundEffects();

            Root.PushPhase(new IntroGamePhase());
            
            BackgroundMusic = Audio.LoadSoundFromAudioSubfolder("CrepuscularityBig");
            BackgroundMusic.Volume = 0.1f;
            BackgroundMusic.Play(-1);
            
            // The playing track is the first list entry, so the rotation in Update starts from
            // index 0. All tracks play at volume 0.1.
            BackgroundMusicTracks.Add(BackgroundMusic);
            FSound balladTrack = Audio.LoadSoundFromAudioSubfolder("FluttershysBallad");
            balladTrack.Volume = 0.1f;
            BackgroundMusicTracks.Add(balladTrack);
            FSound orchestralTrack = Audio.LoadSoundFromAudioSubfolder("PrincessTwilightOrchestralBig");
            orchestralTrack.Volume = 0.1f;
            BackgroundMusicTracks.Add(orchestralTrack);
        }

        protected override void Update(GameTime gameTime)
        {
            if (IsActive)
            {
                if (Root.WasKeyPressed(Keys.Enter, ModifierKey.Alt))
                	graphics.ToggleFullScreen();
            }
            
            // play next track when current one ends
            if (BackgroundMusic != null)
            {
                // The pause rules run in order. Lose focus: pause. Regain focus: resume unless a
                // CinematicPhase is on top. Session music off: pause again in the same frame, so
                // that setting overrides the resume.
                if (!IsActive && BackgroundMusic.IsPlaying && ! BackgroundMusic.Paused)
                {
                    BackgroundMusic.Paused = true;
                }
                   
                if (IsActive && BackgroundMusic.IsPlaying && BackgroundMusic.Paused
                    && !(Root.PhaseStack[Root.PhaseStack.Count - 1] is CinematicPhase))
                {
                    BackgroundMusic.Paused = false;
                }
                
                if (BackgroundMusic.IsPlaying && SessionInProgress != null && ! SessionInProgress.Sound_BackgroundMusic)
                {
                    BackgroundMusic.Paused = true;
                }

                // When a track ends, the next one in the list plays. The last track, or one not in
                // the list, wraps to index 0. Example: the ballad is followed by the orchestral
                // track, which is followed by the first track.
                if (!BackgroundMusic.IsPlaying)
                {
                    FSound nextTrack = null;

                    bool thisWasTrack = false;

                    foreach (FSound track in BackgroundMusicTracks)
                    {
                        if (thisWasTrack)
                        {
                            nextTrack = track;
                            break;
                        }

                        if (track == BackgroundMusic)
                        {
                            thisWasTrack = true;
                            // и даљи лооп ће да стане
                        }
                    }

                    // not found => the current track is unknown => add reference from null to default and play that
                    if (nextTrack == null)
                    {
                        nextTrack = BackgroundMusicTracks[0];
                    }

                    BackgroundMusic = nextTrack;
                    BackgroundMusic.Play(-1);
                }
            }
            
            SFX.PlaySFXsInQueue();

            // Phases and input only update while the window is active. Music and queued sound
            // effects are still processed when inactive.
            if (IsActive)
            {
                Root.Update(gameTime);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.AliceBlue);

            // All phase and Root drawing happens inside this single Begin/End pair.
            spriteBatch.Begin();

            Root.DrawPhase(gameTime);
            
            // Set every frame just before Root.Draw places the FPS counter.
            Root.DISPLAY_DisplayFPSCounterWhere = new Vector2(10, 400);
            Root.Draw(gameTime);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Button textures are keyed by pixel size, e.g. (200, 40), with separate normal,
        /// mouse-over and disabled sets.
        /// </summary>
        public void LoadTextures()
        {
            Data.BarBackground = Content.Load<Texture2D>(@"UINew\GeneralCutie");
            Data.MenuTwilightBackground = Content.Load<Texture2D>(@"UINew\PrincessCivilizationMenuBackground");
            Data.Buttons = new Dictionary<Point, Texture2D>();

            Data.Buttons[new Point(118, 35)] = Content.Load<Texture2D>(@"UINew\Button118x35");
            Data.Buttons[new Point(190, 35)] = Content.Load<Texture2D>(@"UINew\Button190x35");
            Data.Buttons[new Point(200, 40)] = Content.Load<Texture2D>(@"UINew\Button200x40");
            Data.Buttons[new Point(300, 40)] = Content.Load<Texture2D>(@"UINew\Button300x40");
            Data.Buttons[new Point(310, 35)] = Content.Load<Texture2D>(@"UINew\Button310x35");
            Data.Buttons[new Point(354, 60)] = Content.Load<Texture2D>(@"UINew\Button354x60");
            Data.Buttons[new Point(680, 40)] = Content.Load<Texture2D>(@"UINew\Button680x40");
            
            Data.ButtonsMouseOver = new Dictionary<Point, Texture2D>();

            Data.ButtonsMouseOver[new Point(118, 35)] = Content.Load<Texture2D>(@"UINew\Button118x35mo");
            Data.ButtonsMouseOver[new Point(190, 35)] = Content.Load<Texture2D>(@"UINew\Button190x35mo");
            Data.ButtonsMouseOver[new Point(200, 40)] = Content.Load<Texture2D>(@"UINew\Button200x40mo");
            Data.ButtonsMouseOver[new Point(300, 40)] = Content.Load<Texture2D>(@"UINew\Button300x40mo");
            Data.ButtonsMouseOver[new Point(310, 35)] = Content.Load<Texture2D>(@"UINew\Button310x35mo");
            Data.ButtonsMouseOver[new Point(354, 60)] = Content.Load<Texture2D>(@"UINew\Button354x60mo");
            Data.ButtonsMouseOver[new Point(680, 40)] = Content.Load<Texture2D>(@"UINew\Button680x40mo");
            
            Data.ButtonsDisabled = new Dictionary<Point, Texture2D>();

            Data.ButtonsDisabled[new Point(118, 35)] = Content.Load<Texture2D>(@"UINew\Button118x35ds");
            Data.ButtonsDisabled[new Point(190, 35)] = Content.Load<Texture2D>(@"UINew\Button200x40ds");
            Data.ButtonsDisabled[new Point(200, 40)] = Content.Load<Texture2D>(@"UINew\Button200x40ds");
            Data.ButtonsDisabled[new Point(300, 40)] = Content.Load<Texture2D>(@"UINew\Button300x40ds");
            Data.ButtonsDisabled[new Point(310, 35)] = Content.Load<Texture2D>(@"UINew\Button300x40ds");
            Data.ButtonsDisabled[new Point(354, 60)] = Content.Load<Texture2D>(@"UINew\Button354x60ds");
            Data.ButtonsDisabled[new Point(680, 40)] = Content.Load<Texture2D>(@"UINew\Button680x40ds");
            
            Data.CloudsBackground = Content.Load<Texture2D>(@"clouds");
            Data.AndChaosWillComeTexture = Content.Load<Texture2D>(@"AndChaos");
            Data.Discord = Content.Load<Texture2D>(@"discordenemy");
            
            Data.FontSmall = Content.Load<SpriteFont>(@"Fonts\fontSmall");
            Data.FontNormal = Content.Load<SpriteFont>(@"Fonts\fontNormal");
            Data.FontMidi = Content.Load<SpriteFont>(@"Fonts\fontMidi");
            Data.FontMidiBold = Content.Load<SpriteFont>(@"Fonts\fontMidiBold");
            Data.FontBold = Content.Load<SpriteFont>(@"Fonts\fontBold");
            
            Data.MLGD = Content.Load<Texture2D>(@"UI\mlgd");
            Data.Logo = Content.Load<Texture2D>(@"UI\logo");
            Data.AlicornTwilight = Content.Load<Texture2D>(@"UI\TwilightAlicorn");
            Data.IdleBearer = Content.Load<Texture2D>("IdleBearer");
            Data.IdleExplorer = Content.Load<Texture2D>("IdleExplorer");
            
            Data.AlternateGrass2 = Content.Load<Texture2D>("grass2");
            Data.AlternateGrass3 = Content.Load<Texture2D>("grass3");
            
            Data.IconSpike = Content.Load<Texture2D>("Spike");
            Data.IconCelestia = Content.Load<Texture2D>("Celestia");
            
            Data.CloudBlue = Content.Load<Texture2D>(@"bluecloud");
            Data.CloudRed = Content.Load<Texture2D>(@"chaosCloud");
            
            Data.TownSize1 = Content.Load<Texture2D>(@"Town3");
            Data.TownSize2 = Content.Load<Texture2D>(@"Town3");
            
            // Tiles and the map level come from this level set. Each tile's texture is sorted into
            // the dictionaries below.
            LevelSet set = Content.Load<LevelSet>("EverwinterRealm");

            Data.StarboundLevel = (Level)(set.GetLevel("Map").CreateInstance());

            Data.Ponies = new Dictionary<Elements, Texture2D>();
            Data.Ponies.Add(Elements.Generosity, Content.Load<Texture2D>("Ponies\\rarityEdit"));
            Data.Ponies.Add(Elements.Honesty, Content.Load<Texture2D>("Ponies\\applejackEdit"));
            Data.Ponies.Add(Elements.Kindness, Content.Load<Texture2D>("Ponies\\fluttershyEdit"));
            Data.Ponies.Add(Elements.Friendship, Content.Load<Texture2D>("Ponies\\lyrafullEdit"));
            Data.Ponies.Add(Elements.Laughter, Content.Load<Texture2D>("Ponies\\pinkiepieEdit"));
            Data.Ponies.Add(Elements.Loyalty, Content.Load<Texture2D>("Ponies\\rainbowdashEdit"));
            Data.Ponies.Add(Elements.Null, Content.Load<Texture2D>("Ponies\\raindropsfullEdit"));

            Data.TileTextures = new Dictionary<TileType, Texture2D>();
            Data.ElementTextures = new Dictionary<Elements, Texture2D>();
            Data.CultivatedElementTextures = new Dictionary<Elements, Texture2D>();
            Data.CultivatedTileTextures = new Dictionary<TileType, Texture2D>();
            // The Friendship element texture is loaded directly; the other element textures come
            // from the level set's tiles.
            Data.ElementTextures[Elements.Friendship] = Content.Load<Texture2D>("ElementsOfHarmony");

            Data.CultivatedElementTextures.Add(Elements.Generosity, Content.Load<Texture2D>("Cultivated\\CGenerosity"));
            Data.CultivatedElementTextures.Add(Elements.Honesty, Content.Load<Texture2D>("Cultivated\\CHonesty"));
            Data.CultivatedElementTextures.Add(Elements.Kindness, Content.Load<Texture2D>("Cultivated\\CKindness"));
            Data.CultivatedElementTextures.Add(Elements.Laughter, Content.Load<Texture2D>("Cultivated\\CLaughter"));
            Data.CultivatedElementTextures.Add(Elements.Loyalty, Content.Load<Texture2D>("Cultivated\\CLoyalty"));
            
            // Names the converters reject land in the catch. So does a duplicate key, because
            // Dictionary.Add throws on it. There the switch decides whether to ignore the tile,
            // keep it elsewhere, or abort.
            foreach (AbstractTile ab in set.Tiles)
            {
                Starbound.RealmFactoryCore.Tile tile = (Starbound.RealmFactoryCore.Tile)ab;

                // assigning element and getting their correct textures
                try
                {
                    if (Tile.GetTileTypeFromStarboundString(tile.Name) == TileType.Element)
                    {
                        Data.ElementTextures.Add(Tile.GetElementFromStarboundString(tile.Name), tile.Texture);
                    }
                    else
                    {
                        // try if this is one of the normal tiles
                        Data.TileTextures.Add(Tile.GetTileTypeFromStarboundString(tile.Name), tile.Texture);
                        
                    }
                }
                catch
                {
                    // it must be from starbound and considered exepted from migration
                    switch (tile.Name)
                    {
                        case "SnowSimple":
                        case "WaterSimple":
                            // snow&water not in use atm
                            break;

                        case "Generosity":
                        case "Honesty":
                        case "Kindness":
                        case "Loyalty":
                        case "Laughter":
                            // elements must be already loaded
                            break;
                            
                        case "ElementOverlay":
                            Data.ElementOverlay = tile.Texture;
                            break;
                            
                        case "Fields":
                            Data.CultivatedTileTextures.Add(TileType.Meadow, tile.Texture);
                            break;
                            
                        case "Sawmill":
                            Data.CultivatedTileTextures.Add(TileType.Forest, tile.Texture);
                            break;
                        
                        default:
                        	// Any tile name not handled above stops loading with an IOException.
                        	throw new IOException("Tile with starbound name " + tile.Name +
                                                 " has not had its texture loaded into memory.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Element is only set by the second constructor. Given and RequirementMet start at 0 and false
    /// in both.
    /// </summary>
    [Serializable]
    public class AcquisitionRequirement
    {
        public AcquisitionRequirementType Type;
        public int Value;
        public int Given;
        public bool RequirementMet;
        public Elements Element;

        public AcquisitionRequirement(AcquisitionRequirementType type, int value)
        {
            this.Type = type;
            this.Value = value;
        }
        
        public AcquisitionRequirement(AcquisitionRequirementType acquisitionRequirementType, 
                                      Elements element,
                                      int amount)
        {
            // for waiting requirement - counting NPCs of change
            this.Type = acquisitionRequirementType;
            this.Element = element;
            this.Value = amount;
        }
    }

    /// <summary>
    /// Static content holders, filled by LoadTextures. They are null until LoadContent has run.
    /// </summary>
    class Data
    {
        public static Texture2D MenuTwilightBackground;
        public static Texture2D ImgButton300x40;
        public static Texture2D BarBackground;
        public static Texture2D Discord;
        public static SpriteFont FontSmall;
        public static SpriteFont FontNormal;
        public static SpriteFont FontMidi;
        public static SpriteFont FontMidiBold;
        public static SpriteFont FontBold;
        public static Texture2D MLGD;
        public static Texture2D AlicornTwilight;
        public static Texture2D Logo;
        public static Texture2D IconCelestia;
        public static Texture2D IconSpike;
        public static Texture2D CloudBlue;
        public static Texture2D CloudRed;
        public static Texture2D AlternateGrass2;
        public static Texture2D AlternateGrass3;
        public static Texture2D IdleBearer;
        public static Texture2D IdleExplorer;
        public static Level StarboundLevel;
        public static Dictionary<TileType, Texture2D> TileTextures;
        public static Dictionary<Elements, Texture2D> ElementTextures;
        public static Dictionary<TileType, Texture2D> CultivatedTileTextures;
        public static Dictionary<Elements, Texture2D> CultivatedElementTextures;
        public static Dictionary<Elements, Texture2D> Ponies;
        public static Dictionary<Point, Texture2D> Buttons;
        public static Dictionary<Point, Texture2D> ButtonsMouseOver;
        public static Dictionary<Point, Texture2D> ButtonsDisabled;
        public static Texture2D ElementOverlay;
        public static Texture2D TownSize1;
        public static Texture2D TownSize2;
        public static Texture2D AndChaosWillComeTexture;
        public static Texture2D CloudsBackground;
        
        /* background colors */
        /* use these always */
        
        static Microsoft.Xna.Framework.Color PonyBackgroundColor 
            = Microsoft.Xna.Framework.Color.FromNonPremultiplied(255, 178, 235, 255);
        
        static Microsoft.Xna.Framework.Color PonyLightBackgroundColor 
            = Microsoft.Xna.Framework.Color.FromNonPremultiplied(255, 198, 235, 255);
        
        static Microsoft.Xna.Framework.Color PonyMouseOverButtonColor
            = Microsoft.Xna.Framework.Color.Pink;
        
        static Microsoft.Xna.Framework.Color NonponyBackgroundColor 
            = Microsoft.Xna.Framework.Color.CornflowerBlue;
        
        static Microsoft.Xna.Framework.Color NonponyLightBackgroundColor 
            = Microsoft.Xna.Framework.Color.LightBlue;
        
        static Microsoft.Xna.Framework.Color NonponyMouseOverButtonColor
            = Microsoft.Xna.Framework.Color.Azure;
        
        /// <summary>
        /// Read on every access, so switching the pony/non-pony mode recolours the UI on the next
        /// frame without reloading.
        /// </summary>
        public static Microsoft.Xna.Framework.Color BackgroundColor
        {
            get
            {
                if (! Version.IsPony)
                    return NonponyBackgroundColor;
                else
                    return PonyBackgroundColor;
            }
        }
        
        public static Microsoft.Xna.Framework.Color LightBackgroundColor
        {
            get
            {
                if (! Version.IsPony)
                    return NonponyLightBackgroundColor;
                else
                    return PonyLightBackgroundColor;
            }
        }
        
        public static Microsoft.Xna.Framework.Color MouseOverButtonColor
        {
            get
            {
                if (! Version.IsPony)
                    return NonponyMouseOverButtonColor;
                else
                    return PonyMouseOverButtonColor;
            }
        }

        /// <summary>
        /// Keeps RGB and replaces alpha; FromNonPremultiplied scales RGB by alpha/255. Example:
        /// channel 255 at alpha 128 becomes 128.
        /// </summary>
        public static Microsoft.Xna.Framework.Color Alpha(Microsoft.Xna.Framework.Color color, int alpha)
        {
            return Microsoft.Xna.Framework.Color.FromNonPremultiplied(color.R, color.G, color.B, alpha);
        }
    }
    
        /// <summary>
        /// Popup that displays a letter. OK appears only when an event is attached and dismisses
        /// it; Return or Esc leaves it pending.
        /// </summary>
        internal class LetterReadPhase : PrincessPopupGamePhase
        {
            public Letter Letter;
            public IInterventionEvent Event;
            public PrincessCivilization.Session Session;
            
            FSound pinkieSong;
            
            public override void Initialize(Game game)
            {
                // An exact headline match starts a dedicated song, loaded before base.Initialize.
                if (Letter.Headline == "And Chaos Will Come")
                {
                    pinkieSong = Audio.LoadSoundFromAudioSubfolder("AndChaosWillCome");
                    pinkieSong.Play(-1f);
                }
                
                base.Initialize(game);
            }

            public LetterReadPhase(Session session, Letter letter, IInterventionEvent letterEvent)
            {
                this.Session = session;
                Event = letterEvent;
                Letter = letter;
            }

            public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
            {
                base.Draw(sb, game, elapsedSeconds);
                
                Rectangle PanelBounds = new Rectangle(
                    Root.ScreenWidth / 2 - 350,
                    Root.ScreenHeight / 2 - 350,
                    700, 700);
                
                Primitives.DrawAndFillRoundedRectangle(PanelBounds, Data.Alpha(Data.BackgroundColor, this.AlphaInt),
                                                       Microsoft.Xna.Framework.Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);
                
                Primitives.DrawMultiLineText(Letter.Headline, new Rectangle(PanelBounds.X, PanelBounds.Y, PanelBounds.Width, 40),
                                             AlphaBlack,
                                             Data.FontBold, Primitives.TextAlignment.Center);
                
                Primitives.DrawMultiLineText(Letter.Contents, new Rectangle(PanelBounds.X + 10, PanelBounds.Y + 50, PanelBounds.Width - 20, PanelBounds.Height - 150),
                                             AlphaBlack,
                                             Data.FontNormal, Primitives.TextAlignment.Right);
                
                if (Event != null)
                    UI.DrawButton("OK",
                                  new Rectangle(PanelBounds.X + 10, PanelBounds.Bottom - 60, 300, 40),
                                  () => { Session.DismissEvent(Event); BeginFade(); }, "Dismisses the event",
                                  ButtonStyle.Regular, false, false, false, AlphaInt);

                UI.DrawButton("Return",
                              new Rectangle(PanelBounds.Right - 220, PanelBounds.Bottom - 60, 200, 40),
                              () => BeginFade(), "[Esc] Resume",
                              ButtonStyle.Regular, false, false, false, AlphaInt);

                DrawTooltip();
            }

            /// <summary>
            /// Stops the song so it does not keep playing after the letter closes.
            /// </summary>
            public override void Destruct(Game game)
            {
                if (pinkieSong != null)
                    pinkieSong.Stop();
                
                base.Destruct(game);
            }

            public override void Update(Game game, float elapsedSeconds)
            {
                if (Root.WasKeyPressed(Keys.Escape))
                    BeginFade();

                base.Update(game, elapsedSeconds);
            }
        }
}
