/*
 * Runs the game, and if Run throws, builds a report from the exception, its stack trace and any
 * inner exception. The report is written to a new temporary file and to standard error, and on
 * Windows the file is also opened in Notepad.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the game only after the catch has finished, whether Run
            // returned normally or threw.
            using (var game = new ImprovedGame())
                try
                {
                    game.Run();
                }
                catch (Exception ex)
                {
                    string message = "An exception has occured. Apologies." + Environment.NewLine + Environment.NewLine
                        + "Please forward this information to the application programmer." + Environment.NewLine + Environment.NewLine
                        + ex.ToString() + Environment.NewLine + Environment.NewLine + ex.StackTrace.ToString() + Environment.NewLine + Environment.NewLine;
                    if (ex.InnerException != null)
                        message += "Inner Exception: " + Environment.NewLine + ex.InnerException.ToString();

                    string temp = Path.GetTempFileName();
                    File.WriteAllText(temp, message);
                    Console.Error.WriteLine(message);
                    if (OperatingSystem.IsWindows())
                        System.Diagnostics.Process.Start("notepad", temp);
                }
        }
    }
}
