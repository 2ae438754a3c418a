using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PrincessCivilization;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the game once (ImprovedGame: window, content, data) on one thread that owns its window
    /// and GL context, and runs each test's work on that thread. Saves go to a temporary folder.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public TestGame Game;

        public GameFixture()
        {
            // On Linux, .NET resolves ApplicationData from XDG_CONFIG_HOME, so saves and logs land
            // in this fresh temporary folder. It must be set before the game first asks for that
            // folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            // The game reads its options from the command line; the test host's own arguments are not them.
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new[] { "PrincessCivilization", "1024x768" });
            // This is the only consumer of the work queue, so every action runs on this one
            // thread, which creates the window and GL context in Run below. It is a background
            // thread so that it does not keep the process alive.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                Game = new TestGame();
                // One frame initialises the game, loading window, content and data, before any
                // test runs.
                Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Blocks until the action has run on the game thread and rethrows its exception with the
        /// original stack trace. Calling Run from inside an action deadlocks, because the only
        /// consumer thread would wait on itself.
        /// </summary>
        public void Run(Action action)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { failure = e; }
                    // Set after the catch so that the caller always wakes, even when the action
                    // throws.
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>A new game as the main menu starts it, with the session in progress set.</summary>
        public static Session NewSession(bool storyMode)
        {
            Session session = new Session();
            session.GenerateNewSession(storyMode, true);
            ImprovedGame.SessionInProgress = session;
            return session;
        }

        /// <summary>Draws a frame with the mouse at (x, y), then clicks there, as the phase on top sees it.</summary>
        public void Click(GamePhase phase, int x, int y)
        {
            // Every button is released: the click reaches the phase only through
            // WasMouseLeftClick. That flag is true for this one Update.
            Root.Mouse_NewState = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Game.DrawFrame();
            Root.WasMouseLeftClick = true;
            phase.Update(Game, 0.016f);
            Root.WasMouseLeftClick = false;
        }

        /// <summary>The next frame: Root updates the phase on top and removes the phases that ended.</summary>
        public void Frame()
        {
            Root.Update(new GameTime());
        }

        /// <summary>A second passes on the fading popup, then the frame that removes it.</summary>
        public void Fade(GamePhase popup)
        {
            popup.Update(Game, 1f);
            Frame();
        }

        /// <summary>Types the text into the game window (its TextInput event), then a frame passes.</summary>
        public void Type(string text)
        {
            MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.Instance | BindingFlags.NonPublic);
            // OnTextInput is not public, so reflection raises one event per character.
            foreach (char c in text) onTextInput.Invoke(Game.Window, new object[] { new TextInputEventArgs(c) });
            Frame();
        }

        /// <summary>A private field of the game's, static where instance is null.</summary>
        public static object Private(Type type, object instance, string field)
        {
            // A misspelt field name makes GetField return null, and this line then throws
            // NullReferenceException.
            return type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(instance);
        }

        /// <summary>Presses the keys for one frame, as Root.Update would see them, and updates the phase.</summary>
        public void Press(GamePhase phase, params Keys[] keys)
        {
            // An empty old state makes every key count as newly pressed in this frame.
            Root.Keyboard_OldState = new KeyboardState();
            Root.Keyboard_NewState = new KeyboardState(keys);
            try { phase.Update(Game, 0.016f); }
            finally { Root.Keyboard_NewState = new KeyboardState(); }
        }

        public void Dispose()
        {
            // The game is disposed on its own thread. CompleteAdding then ends the consumer loop,
            // which lets the thread exit.
            Run(() => Game.Dispose());
            work.CompleteAdding();
        }
    }

    public class TestGame : ImprovedGame
    {
        public void DrawFrame()
        {
            // Draw and Update are protected, so the subclass exposes them to the tests.
            Draw(new GameTime());
        }

        /// <summary>Updates one frame as the game loop does (music, queued effects, then Root with the real input).</summary>
        public void UpdateFrame()
        {
            Update(new GameTime());
        }
    }

    /// <summary>
    /// Every class in the "Game" collection shares the one fixture, and xUnit runs them one at a
    /// time. This matters because the game and Root are static state.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
