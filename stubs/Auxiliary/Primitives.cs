// Stands in for Primitives of the maker's helper library "Auxiliary": shapes, images and text,
// drawn through the SpriteBatch given to Root.Init (shapes with a 1x1 white texture).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Auxiliary
{
    public static class Primitives
    {
        /// <summary>The callers use several names for one alignment; those share a value.</summary>
        public enum TextAlignment
        {
            Left = 0,
            UpperLeft = Left,
            CenterLeftY = Left,
            Center = 1,
            CenterX = Center,
            CenterLeftX = 2,
            CenterRightX = 3,
            Justified = 4,
            CenterJustified = Justified,
            Right = 5
        }

        private const int CornerRadius = 8;
        private static Texture2D pixel;
        private static SpriteFont defaultFont;

        private static Texture2D Pixel
        {
            get
            {
                if (pixel == null)
                {
                    pixel = new Texture2D(Root.SpriteBatch.GraphicsDevice, 1, 1);
                    pixel.SetData(new[] { Color.White });
                }
                return pixel;
            }
        }

        private static SpriteFont DefaultFont
        {
            get { return defaultFont ?? (defaultFont = Root.Game.Content.Load<SpriteFont>("Fonts\\fontNormal")); }
        }

        public static void FillRectangle(Rectangle rectangle, Color color)
        {
            Root.SpriteBatch.Draw(Pixel, rectangle, color);
        }

        public static void DrawRectangle(Rectangle rectangle, Color color, int thickness = 1)
        {
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, thickness), color);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Bottom - thickness, rectangle.Width, thickness), color);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y + thickness, thickness, rectangle.Height - 2 * thickness), color);
            FillRectangle(new Rectangle(rectangle.Right - thickness, rectangle.Y + thickness, thickness, rectangle.Height - 2 * thickness), color);
        }

        public static void DrawAndFillRectangle(Rectangle rectangle, Color fillColor, Color borderColor, int thickness = 1)
        {
            FillRectangle(new Rectangle(rectangle.X + thickness, rectangle.Y + thickness, rectangle.Width - 2 * thickness, rectangle.Height - 2 * thickness), fillColor);
            DrawRectangle(rectangle, borderColor, thickness);
        }

        public static void FillRoundedRectangle(Rectangle rectangle, Color color)
        {
            DrawAndFillRoundedRectangle(rectangle, color, color, 0);
        }

        /// <summary>Corner rows one by one: border where the outer shape is and the inner one is not, fill inside.</summary>
        public static void DrawAndFillRoundedRectangle(Rectangle rectangle, Color fillColor, Color borderColor, int thickness = 1)
        {
            int radius = Math.Min(CornerRadius, Math.Min(rectangle.Width, rectangle.Height) / 2);
            int band = Math.Max(radius, thickness);
            int middle = rectangle.Height - 2 * band;
            if (middle > 0)
            {
                // the straight middle in one piece: only the rows of the corners go one by one
                FillRectangle(new Rectangle(rectangle.X, rectangle.Y + band, thickness, middle), borderColor);
                FillRectangle(new Rectangle(rectangle.X + thickness, rectangle.Y + band, rectangle.Width - 2 * thickness, middle), fillColor);
                FillRectangle(new Rectangle(rectangle.Right - thickness, rectangle.Y + band, thickness, middle), borderColor);
            }
            for (int row = 0; row < rectangle.Height; row++)
            {
                if (row == band && middle > 0)
                {
                    row += middle - 1;
                    continue;
                }
                int y = rectangle.Y + row;
                int outer = Inset(row, rectangle.Height, radius);
                if (row < thickness || row >= rectangle.Height - thickness)
                {
                    FillRectangle(new Rectangle(rectangle.X + outer, y, rectangle.Width - 2 * outer, 1), borderColor);
                    continue;
                }
                int inner = Math.Max(outer + thickness, thickness + Inset(row - thickness, rectangle.Height - 2 * thickness, radius - thickness));
                FillRectangle(new Rectangle(rectangle.X + outer, y, inner - outer, 1), borderColor);
                FillRectangle(new Rectangle(rectangle.X + inner, y, rectangle.Width - 2 * inner, 1), fillColor);
                FillRectangle(new Rectangle(rectangle.Right - inner, y, inner - outer, 1), borderColor);
            }
        }

        /// <summary>How far a row of a rounded rectangle starts from its left edge.</summary>
        private static int Inset(int row, int height, int radius)
        {
            float fromEdge = Math.Min(row, height - 1 - row) + 0.5f;
            if (radius <= 0 || fromEdge >= radius)
                return 0;
            float dy = radius - fromEdge;
            return (int)Math.Round(radius - Math.Sqrt(radius * radius - dy * dy));
        }

        public static void FillCircle(Vector2 center, int radius, Color color)
        {
            for (int dy = -radius; dy < radius; dy++)
            {
                float y = dy + 0.5f;
                int halfWidth = (int)Math.Round(Math.Sqrt(radius * radius - y * y));
                FillRectangle(new Rectangle((int)center.X - halfWidth, (int)center.Y + dy, 2 * halfWidth, 1), color);
            }
        }

        public static void DrawCircle(Vector2 center, int radius, Color color)
        {
            int segments = Math.Max(12, radius);
            for (int i = 0; i < segments; i++)
            {
                double a = 2 * Math.PI * i / segments, b = 2 * Math.PI * (i + 1) / segments;
                DrawLine(center + radius * new Vector2((float)Math.Cos(a), (float)Math.Sin(a)),
                    center + radius * new Vector2((float)Math.Cos(b), (float)Math.Sin(b)), color, 1);
            }
        }

        public static void DrawLine(Vector2 from, Vector2 to, Color color, int thickness = 1)
        {
            Vector2 direction = to - from;
            Root.SpriteBatch.Draw(Pixel, from, null, color, (float)Math.Atan2(direction.Y, direction.X),
                new Vector2(0, 0.5f), new Vector2(direction.Length(), thickness), SpriteEffects.None, 0);
        }

        public static void DrawImage(Texture2D texture, Rectangle rectangle)
        {
            DrawImage(texture, rectangle, Color.White);
        }

        public static void DrawImage(Texture2D texture, Rectangle rectangle, Color color)
        {
            Root.SpriteBatch.Draw(texture, rectangle, color);
        }

        public static void DrawSingleLineText(string text, Vector2 position, Color color, SpriteFont font = null, float TextSizeMultiplier = 1)
        {
            Root.SpriteBatch.DrawString(font ?? DefaultFont, text, position, color, 0, Vector2.Zero, TextSizeMultiplier, SpriteEffects.None, 0);
        }

        /// <summary>Word-wraps the text into the rectangle's width and draws it in the given alignment.</summary>
        public static void DrawMultiLineText(string text, Rectangle rectangle, Color color, SpriteFont font = null, TextAlignment TextAlignment = TextAlignment.Left)
        {
            font = font ?? DefaultFont;
            List<(string Text, bool EndsParagraph)> lines = Wrap(text, rectangle.Width, font);
            int y = rectangle.Y;
            if (TextAlignment == TextAlignment.Center || TextAlignment == TextAlignment.CenterLeftX || TextAlignment == TextAlignment.CenterRightX)
                y += (rectangle.Height - lines.Count * font.LineSpacing) / 2;
            foreach ((string line, bool endsParagraph) in lines)
            {
                float width = font.MeasureString(line).X;
                float x = rectangle.X;
                if (TextAlignment == TextAlignment.Center)
                    x += (rectangle.Width - width) / 2;
                else if (TextAlignment == TextAlignment.CenterRightX || TextAlignment == TextAlignment.Right)
                    x += rectangle.Width - width;
                string[] words = line.Split(' ');
                if (TextAlignment == TextAlignment.Justified && !endsParagraph && words.Length > 1)
                {
                    float gap = (rectangle.Width - words.Sum(word => font.MeasureString(word).X)) / (words.Length - 1);
                    foreach (string word in words)
                    {
                        Root.SpriteBatch.DrawString(font, word, new Vector2((int)x, y), color);
                        x += font.MeasureString(word).X + gap;
                    }
                }
                else
                {
                    Root.SpriteBatch.DrawString(font, line, new Vector2((int)x, y), color);
                }
                y += font.LineSpacing;
            }
        }

        /// <summary>The area the word-wrapped text takes, from the rectangle's top-left corner.</summary>
        public static Rectangle GetMultiLineTextBounds(string text, Rectangle rectangle, SpriteFont font)
        {
            font = font ?? DefaultFont;
            List<(string Text, bool EndsParagraph)> lines = Wrap(text, rectangle.Width, font);
            int width = (int)Math.Ceiling(lines.Max(line => font.MeasureString(line.Text).X));
            return new Rectangle(rectangle.X, rectangle.Y, width, lines.Count * font.LineSpacing);
        }

        private static List<(string Text, bool EndsParagraph)> Wrap(string text, int width, SpriteFont font)
        {
            List<(string, bool)> lines = new List<(string, bool)>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line == "" ? word : line + " " + word;
                    if (line != "" && font.MeasureString(longer).X > width)
                    {
                        lines.Add((line, false));
                        line = word;
                    }
                    else
                    {
                        line = longer;
                    }
                }
                lines.Add((line, true));
            }
            return lines;
        }
    }
}
