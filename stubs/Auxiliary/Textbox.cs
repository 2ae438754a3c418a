// Stands in for Textbox of the maker's helper library "Auxiliary": a single-line or multi-line
// text entry fed by the game window's TextInput event (through Root); Backspace deletes, Enter
// raises EnterPress (single-line) or starts a new line (multi-line).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Auxiliary
{
    public class Textbox
    {
        private readonly Rectangle bounds;
        private readonly bool multiline;

        public string Text { get; set; }

        public event Action<Textbox> EnterPress;

        public Textbox(string text, int x, int y, int width)
            : this(text, new Rectangle(x, y, width, 32), false)
        {
        }

        public Textbox(string text, Rectangle rectangle, bool multiline)
        {
            Text = text;
            bounds = rectangle;
            this.multiline = multiline;
        }

        public void Update()
        {
            foreach (char character in Root.TypedCharacters)
            {
                if (!char.IsControl(character))
                    Text += character;
            }
            if (Root.KeyWentDown(Keys.Back) && Text.Length > 0)
                Text = Text.Substring(0, Text.Length - 1);
            if (Root.KeyWentDown(Keys.Enter))
            {
                if (multiline)
                    Text += "\n";
                else if (EnterPress != null)
                    EnterPress(this);
            }
        }

        public void Draw()
        {
            Primitives.DrawAndFillRectangle(bounds, Color.White, Color.Black);
            string shown = Text + (DateTime.Now.Millisecond < 500 ? "|" : "");
            Rectangle inside = new Rectangle(bounds.X + 6, bounds.Y + 6, bounds.Width - 12, bounds.Height - 12);
            if (multiline)
                Primitives.DrawMultiLineText(shown, inside, Color.Black);
            else
                Primitives.DrawSingleLineText(shown, new Vector2(inside.X, inside.Y), Color.Black);
        }
    }
}
