/*
 * Immediate-mode controls. Each frame, drawing a button or checkbox also checks whether the mouse
 * is over it and, if so, records its tooltip and the action to run. BeginDraw clears these
 * records, the draw calls fill them, and Update runs the recorded action when a left click
 * arrived. Update must therefore come after the controls are drawn and before the next BeginDraw.
 * Each hovered control overwrites the record, so the last one drawn under the cursor wins. Update
 * also consumes the click, and a recorded button action takes precedence over a recorded checkbox
 * action.
 */
using System;
using Microsoft.Xna.Framework;
using Auxiliary;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization
{
    enum ButtonStyle
    {
        Regular,
        EndTurn,
        Small,
        CheckButton,
    }
    class UI
    {
        /// <summary>
        /// Action of the last hovered enabled button drawn this frame; null when there is none.
        /// </summary>
        public static System.Action ActionToTake = null;
        public static System.Action<bool> CheckboxActionToTake = null;
        /// <summary>
        /// State of the hovered checkbox when it was drawn. Update passes its opposite to the
        /// checkbox action, so a click toggles it.
        /// </summary>
        static bool CheckboxOldValue = false;

        /// <summary>
        /// Tooltip of the last hovered control, reset to empty by BeginDraw.
        /// </summary>
        public static string CurrentTooltip;

        public static int SMALL_WIDTH = 200;
        public static int MEDIUM_WIDTH = 300;
        public static int MIDDLE_WIDTH = 300;


        public static void BeginDraw()
        {
            CurrentTooltip = "";
            ActionToTake = null;
            CheckboxActionToTake = null;
        }

        public static void Update()
        {
            // Clearing WasMouseLeftClick before running the action consumes the click, so the
            // checkbox branch below sees no click.
            if (ActionToTake != null && Root.WasMouseLeftClick)
            {
                Root.WasMouseLeftClick = false;
                ActionToTake();
            }

            if (CheckboxActionToTake != null && Root.WasMouseLeftClick)
            {
                Root.WasMouseLeftClick = false;
                CheckboxActionToTake(!CheckboxOldValue);
            }
        }

        /// <summary>
        /// Draws a square box as tall as the rectangle, with the caption to its right and a check
        /// mark when pressed is true. The action is only recorded here, not run: Update calls it
        /// with !pressed after a click.
        /// </summary>
        public static void DrawCheckbox(string caption, Rectangle rectangle, bool pressed, System.Action<bool> action, string tooltip, int alpha)
        {
            bool mouseOver = Root.IsMouseOver(rectangle);
            var leftClick = Root.WasMouseLeftClick;

            Color edge = Data.Alpha(Color.Black, alpha);
            Color mouseOverColor = Data.Alpha(Data.LightBackgroundColor, alpha);
            Color baseColor = Data.Alpha(Data.LightBackgroundColor, alpha);

            if (pressed)
            {
                baseColor = Data.Alpha(Color.Yellow, alpha);
            }
            if (mouseOver)
            {
                Primitives.FillRectangle(rectangle, mouseOverColor);
            }

            // The box side equals the rectangle height, so a 30-pixel-high rectangle gets a 30 by
            // 30 box and its caption starts 35 pixels in.
            var largeRect = new Rectangle(rectangle.X, rectangle.Y, rectangle.Height, rectangle.Height);
            Primitives.DrawAndFillRectangle(largeRect, baseColor, edge, 1);
            if (pressed)
            {
                // The check mark is two 3-pixel lines meeting at the bottom center, 6 pixels above
                // the box bottom. For a 30-pixel box at the origin these are (6,15) to (15,24) and
                // (24,6) to (15,24).
                Primitives.DrawLine(new Vector2(largeRect.X + 6, largeRect.Y + largeRect.Height / 2), new Vector2(largeRect.X + (largeRect.Height / 2), largeRect.Y + (largeRect.Height - 6)), edge, 3);
                Primitives.DrawLine(new Vector2(largeRect.Height + largeRect.X - 6, largeRect.Y + 6), new Vector2(largeRect.X + (largeRect.Height / 2), largeRect.Y + (largeRect.Height - 6)), edge, 3);
            }
            Primitives.DrawSingleLineText(caption, new Vector2(rectangle.X + rectangle.Height + 5, rectangle.Y + 2), edge);

            if (mouseOver)
            {
                CheckboxActionToTake = action;
                CheckboxOldValue = pressed;
                CurrentTooltip = tooltip;
            }
        }

        /// <summary>
        /// Draws one button in the given style. When hovered, it sets the tooltip, prefixed with
        /// "[disabled] " if disabled, and records the action for Update only if enabled. A disabled
        /// button is still drawn and still shows its tooltip, but it cannot be clicked.
        /// </summary>
        public static void DrawButton(string caption, Rectangle rectangle, System.Action action, string tooltip, ButtonStyle style = ButtonStyle.Regular, bool centerText = false, bool disabled = false, bool depressed = false, int alpha = 255)
        {
            bool mouseOver = Root.IsMouseOver(rectangle);
            var leftClick = Root.WasMouseLeftClick;

            switch (style)
            {
                case ButtonStyle.Regular:
                case ButtonStyle.Small:
                case ButtonStyle.CheckButton:
                    Color mouseOverColor;

                    // Check buttons are plain rectangles. They are yellow when depressed,
                    // otherwise orange-red while pressed under the mouse, the hover color when
                    // hovered, and the light background color the rest of the time.
                    if (style == ButtonStyle.CheckButton)
                    {
                        mouseOverColor = mouseOver ?
                            (Root.Mouse_NewState.LeftButton == ButtonState.Pressed ? Data.Alpha(Color.OrangeRed, alpha) : Data.Alpha(Data.MouseOverButtonColor, alpha))
                            : Data.Alpha(Data.LightBackgroundColor, alpha);

                        Primitives.DrawAndFillRectangle(rectangle, (depressed ? Data.Alpha(Color.Yellow, alpha) : mouseOverColor), Data.Alpha(Color.Black, alpha), 1);
                    }
                    else
                    {

                        int width = rectangle.Width;
                        int height = rectangle.Height;
                        // Button images are looked up by exact pixel size. A size with no image of
                        // its own falls back to the 300 by 40 image stretched to the rectangle. If
                        // that is missing too, the button is a plain yellow fill.
                        if (!Data.Buttons.ContainsKey(new Point(width, height)))
                        {
                            width = 300; height = 40;
                        }
                        if (Data.Buttons.ContainsKey(new Point(width, height)))
                        {
                            if (mouseOver)
                            {
                                // While the left button is held over it, the button uses its
                                // disabled image as the pressed look.
                                if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed)
                                {
                                    Primitives.DrawImage(Data.ButtonsDisabled[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                                }
                                else
                                {
                                    Primitives.DrawImage(Data.ButtonsMouseOver[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                                }
                            }
                            else
                            {
                                Primitives.DrawImage(Data.Buttons[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                            }
                        }
                        else
                        {
                            Primitives.FillRectangle(rectangle, Color.Yellow);
                        }

                        // Disabled buttons get the disabled image drawn over the normal one.
                        if (disabled)
                        {
                            Primitives.DrawImage(Data.ButtonsDisabled[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                        }
                    }

                    // Regular style uses the normal font and the other styles use the smaller one.
                    // Centered text wraps inside the rectangle; otherwise a single line starts 10
                    // by 6 pixels in.
                    if (centerText)
                    {
                        Primitives.DrawMultiLineText(caption, rectangle, Color.FromNonPremultiplied(0, 0, 0, alpha), style == ButtonStyle.Regular ? Data.FontNormal : Data.FontMidi, Primitives.TextAlignment.Center);
                    }
                    else
                    {
                        Primitives.DrawSingleLineText(caption, new Vector2(rectangle.X + 10, rectangle.Y + 6), Color.FromNonPremultiplied(0, 0, 0, alpha), style == ButtonStyle.Regular ? Data.FontNormal : Data.FontMidi);
                    }
                    break;
                case ButtonStyle.EndTurn:
                    // The end-turn button reads the session's end-of-turn warning. The warning
                    // gives it an orange background when not hovered, a bold sub-caption and the
                    // text "(warning!)".
                    var warning = ImprovedGame.SessionInProgress.IsEndOfTurnWarning;
                    Primitives.DrawAndFillRoundedRectangle(rectangle,
                        mouseOver ? (Root.Mouse_NewState.LeftButton == ButtonState.Pressed ? Color.OrangeRed : Data.MouseOverButtonColor) : (warning ? Color.Orange : Data.LightBackgroundColor),
                        Color.Black, 1);

                    {
                        int width = rectangle.Width;
                        int height = rectangle.Height;
                        // Unlike the other styles there is no 300 by 40 fallback: an image is
                        // drawn only when one matches the exact size, and otherwise the rounded
                        // rectangle alone shows.
                        if (Data.Buttons.ContainsKey(new Point(width, height)))
                        {
                            if (mouseOver)
                            {
                                if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed)
                                {
                                    Primitives.DrawImage(Data.ButtonsDisabled[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                                }
                                else
                                {
                                    Primitives.DrawImage(Data.ButtonsMouseOver[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                                }
                            }
                            else
                            {
                                Primitives.DrawImage(Data.Buttons[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                            }
                        }
                        if (disabled)
                        {
                            Primitives.DrawImage(Data.ButtonsDisabled[new Point(width, height)], rectangle, Data.Alpha(Color.White, alpha));
                        }
                    }


                    // The title fills the top two thirds and the sub-caption the bottom half, so
                    // the two areas overlap by one sixth of the height.
                    Primitives.DrawMultiLineText("END TURN", new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height * 2 / 3), Color.Black, Data.FontBold, Primitives.TextAlignment.Center);
                    string caption2 = "[Ctrl+Enter]";
                    // Later assignments win: disabled overrides warning, and warning overrides the
                    // shortcut hint.
                    if (warning) caption2 = "(warning!)";
                    if (disabled) caption2 = "[disabled (tutorial)]";

                    Primitives.DrawMultiLineText(caption2, new Rectangle(rectangle.X, rectangle.Y + rectangle.Height / 2, rectangle.Width, rectangle.Height / 2), Color.Black, (warning ? Data.FontMidiBold : Data.FontSmall), Primitives.TextAlignment.Center);
                    break;
            }
            if (mouseOver)
            {
                CurrentTooltip = (disabled ? "[disabled] " : "") + tooltip;
                if (!disabled)
                {
                    ActionToTake = action;
                }
            }
        }

        /// <summary>
        /// Fills the bar in proportion to where points falls between minimum and maximum, using
        /// integer division and capping at the full width. With width 200 and a range of 0 to 50,
        /// 20 points give 80 pixels, while 60 points give 240, capped to 200.
        /// </summary>
        internal static void DrawProgressBar(int points, int minimum, int maximum, Rectangle rectangle, int alpha = 255)
        {
            int range = maximum - minimum;

            Primitives.FillRectangle(rectangle, Data.Alpha(Color.Gray, alpha));
            int percentWidth = rectangle.Width * (points - minimum) / range;
            if (percentWidth > rectangle.Width)
            {
                percentWidth = rectangle.Width;
            }
            Primitives.FillRectangle(new Rectangle(rectangle.X, rectangle.Y, percentWidth, rectangle.Height), Data.Alpha(Color.LimeGreen, alpha));
            Primitives.DrawRectangle(rectangle, Data.Alpha(Color.Black, alpha), 1);
        }
    }

}
