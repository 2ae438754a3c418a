// Stands in for Root of the maker's helper library "Auxiliary": screen setup, the phase stack,
// mouse and keyboard state, toasts and the FPS counter; also its GUIIcon, ModifierKey and Resolution.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Auxiliary
{
    public enum GUIIcon
    {
        None,
        Information,
        Warning,
        Error,
        Success,
        Questionmark,
        Quests,
        Red
    }

    public enum ModifierKey
    {
        Ctrl,
        Shift,
        Alt
    }

    public class Resolution
    {
        public int Width;
        public int Height;

        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public static class Root
    {
        private class Toast
        {
            public string Text;
            public Color Color;
            public float SecondsLeft;
            public GUIIcon Icon;
        }

        public static bool EXECUTE_DoNotLoadXXLTextures;
        public static Vector2 DISPLAY_DisplayFPSCounterWhere;
        public static List<GamePhase> PhaseStack = new List<GamePhase>();
        public static MouseState Mouse_NewState;
        public static MouseState Mouse_OldState;
        public static KeyboardState Keyboard_NewState;
        public static KeyboardState Keyboard_OldState;
        public static bool WasMouseLeftClick { get; set; }
        public static bool WasMouseRightClick { get; set; }

        internal static Game Game;
        internal static SpriteBatch SpriteBatch;
        internal static List<char> TypedCharacters = new List<char>();
        private static GraphicsDeviceManager graphics;
        private static GamePhase phaseBeingUpdated;
        private static List<Toast> toasts = new List<Toast>();
        private static int framesThisSecond;
        private static int framesPerSecond;
        private static double secondStartedAt;

        public static int ScreenWidth
        {
            get { return Game.GraphicsDevice.PresentationParameters.BackBufferWidth; }
        }

        public static int ScreenHeight
        {
            get { return Game.GraphicsDevice.PresentationParameters.BackBufferHeight; }
        }

        public static Rectangle Screen
        {
            get { return new Rectangle(0, 0, ScreenWidth, ScreenHeight); }
        }

        public static bool IsFullscreen
        {
            get { return graphics.IsFullScreen; }
            set
            {
                graphics.IsFullScreen = value;
                graphics.ApplyChanges();
            }
        }

        public static void Init(Game game, SpriteBatch spriteBatch, GraphicsDeviceManager graphicsDeviceManager, Resolution resolution, bool fullscreen)
        {
            Game = game;
            SpriteBatch = spriteBatch;
            graphics = graphicsDeviceManager;
            graphics.PreferredBackBufferWidth = resolution.Width;
            graphics.PreferredBackBufferHeight = resolution.Height;
            graphics.IsFullScreen = fullscreen;
            graphics.ApplyChanges();
            game.Window.TextInput += (sender, e) => TypedCharacters.Add(e.Character);
        }

        public static void PushPhase(GamePhase phase)
        {
            PhaseStack.Add(phase);
            phase.Initialize(Game);
        }

        /// <summary>Marks the phase being updated (else the top one) for removal after this frame.</summary>
        public static void PopFromPhase()
        {
            (phaseBeingUpdated ?? PhaseStack[PhaseStack.Count - 1]).Destruct(Game);
        }

        public static void Update(GameTime gameTime)
        {
            Mouse_OldState = Mouse_NewState;
            Mouse_NewState = Mouse.GetState();
            Keyboard_OldState = Keyboard_NewState;
            Keyboard_NewState = Keyboard.GetState();
            WasMouseLeftClick = Mouse_OldState.LeftButton == ButtonState.Pressed && Mouse_NewState.LeftButton == ButtonState.Released;
            WasMouseRightClick = Mouse_OldState.RightButton == ButtonState.Pressed && Mouse_NewState.RightButton == ButtonState.Released;

            if (PhaseStack.Count > 0)
            {
                phaseBeingUpdated = PhaseStack[PhaseStack.Count - 1];
                phaseBeingUpdated.Update(Game, (float)gameTime.ElapsedGameTime.TotalSeconds);
                phaseBeingUpdated = null;
            }
            PhaseStack.RemoveAll(phase => phase.Destructed);
            TypedCharacters.Clear();
        }

        internal static bool KeyWentDown(Keys key)
        {
            return Keyboard_NewState.IsKeyDown(key) && Keyboard_OldState.IsKeyUp(key);
        }

        /// <summary>True on the frame the key goes down while exactly the given modifiers are held.</summary>
        public static bool WasKeyPressed(Keys key, params ModifierKey[] modifiers)
        {
            bool ctrl = Keyboard_NewState.IsKeyDown(Keys.LeftControl) || Keyboard_NewState.IsKeyDown(Keys.RightControl);
            bool shift = Keyboard_NewState.IsKeyDown(Keys.LeftShift) || Keyboard_NewState.IsKeyDown(Keys.RightShift);
            bool alt = Keyboard_NewState.IsKeyDown(Keys.LeftAlt) || Keyboard_NewState.IsKeyDown(Keys.RightAlt);
            return KeyWentDown(key)
                && ctrl == modifiers.Contains(ModifierKey.Ctrl)
                && shift == modifiers.Contains(ModifierKey.Shift)
                && alt == modifiers.Contains(ModifierKey.Alt);
        }

        public static bool IsMouseOver(Rectangle rectangle)
        {
            return rectangle.Contains(Mouse_NewState.X, Mouse_NewState.Y);
        }

        public static void SendToast(string text, Color? color = null, float seconds = 5, GUIIcon icon = GUIIcon.None)
        {
            toasts.Add(new Toast { Text = text, Color = color ?? Color.Black, SecondsLeft = seconds, Icon = icon });
        }

        /// <summary>Draws every phase, bottom of the stack first.</summary>
        public static void DrawPhase(GameTime gameTime)
        {
            foreach (GamePhase phase in PhaseStack.ToList())
            {
                phase.Draw(SpriteBatch, Game, (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>Draws the toasts (newest at the bottom) and the FPS counter.</summary>
        public static void Draw(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            toasts.ForEach(toast => toast.SecondsLeft -= elapsed);
            toasts.RemoveAll(toast => toast.SecondsLeft <= 0);

            int width = 500;
            int y = ScreenHeight - 30;
            for (int i = toasts.Count - 1; i >= 0; i--)
            {
                Toast toast = toasts[i];
                int alpha = (int)(255 * MathHelper.Clamp(toast.SecondsLeft * 2, 0, 1));
                int height = Primitives.GetMultiLineTextBounds(toast.Text, new Rectangle(0, 0, width - 50, 0), null).Height + 12;
                y -= height + 4;
                Rectangle bounds = new Rectangle(ScreenWidth / 2 - width / 2, y, width, height);
                Primitives.DrawAndFillRoundedRectangle(bounds, Color.FromNonPremultiplied(255, 255, 240, alpha * 230 / 255), Color.FromNonPremultiplied(0, 0, 0, alpha), 1);
                if (toast.Icon != GUIIcon.None)
                {
                    Rectangle iconBounds = new Rectangle(bounds.X + 8, bounds.Y + height / 2 - 12, 24, 24);
                    Color iconColor = IconColor(toast.Icon);
                    Primitives.FillRoundedRectangle(iconBounds, Color.FromNonPremultiplied(iconColor.R, iconColor.G, iconColor.B, alpha));
                    Primitives.DrawMultiLineText(IconSymbol(toast.Icon), iconBounds, Color.FromNonPremultiplied(255, 255, 255, alpha), null, Primitives.TextAlignment.Center);
                }
                Primitives.DrawMultiLineText(toast.Text, new Rectangle(bounds.X + 40, bounds.Y + 6, width - 50, height - 12),
                    Color.FromNonPremultiplied(toast.Color.R, toast.Color.G, toast.Color.B, alpha), null, Primitives.TextAlignment.Left);
            }

            framesThisSecond++;
            if (gameTime.TotalGameTime.TotalSeconds - secondStartedAt >= 1)
            {
                framesPerSecond = framesThisSecond;
                framesThisSecond = 0;
                secondStartedAt = gameTime.TotalGameTime.TotalSeconds;
            }
            Primitives.DrawSingleLineText("FPS: " + framesPerSecond, DISPLAY_DisplayFPSCounterWhere, Color.Black);
        }

        private static Color IconColor(GUIIcon icon)
        {
            switch (icon)
            {
                case GUIIcon.Information: return Color.RoyalBlue;
                case GUIIcon.Warning: return Color.DarkOrange;
                case GUIIcon.Success: return Color.ForestGreen;
                case GUIIcon.Questionmark: return Color.MediumPurple;
                case GUIIcon.Quests: return Color.Goldenrod;
                default: return Color.Red;
            }
        }

        private static string IconSymbol(GUIIcon icon)
        {
            switch (icon)
            {
                case GUIIcon.Information: return "i";
                case GUIIcon.Error: return "x";
                case GUIIcon.Success: return "+";
                case GUIIcon.Questionmark: return "?";
                case GUIIcon.Quests: return "Q";
                default: return "!";
            }
        }
    }
}
