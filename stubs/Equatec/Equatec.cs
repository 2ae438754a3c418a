// Stands for the EQATEC analytics and feedback service the game reported to.
// A plain stand-in: nothing goes over the network; each call is appended to
// <ApplicationData>/PrincessCivilization/equatec.log so it can be read back.
using System;
using System.IO;

namespace Auxiliary
{
    public static class Equatec
    {
        public const string RENAME = "Rename";
        public const string ENTERCHAPTER = "EnterChapter";
        public const string QUESTCOMPLETED = "QuestCompleted";
        public const string EASTEREGG = "EasterEgg";
        public const string PLAYCINEMATIC = "PlayCinematic";
        public const string TOWNACQUIRED = "TownAcquired";

        private static string LogPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "PrincessCivilization", "equatec.log");
            }
        }

        public static void SendEvent(string eventName, string value)
        {
            Append("event", eventName + " = " + value);
        }

        public static void SendFeedback(string text)
        {
            Append("feedback", text);
        }

        private static void Append(string kind, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + kind + "\t" + text + Environment.NewLine);
        }
    }
}
