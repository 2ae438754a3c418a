// Stands in for SaveLoad of the maker's helper library "Auxiliary": one BinaryFormatter file per
// save slot in the user's application-data folder. Surrogates cover the types that are not
// serializable on .NET 10 (System.Random, MonoGame's Point and Vector2).
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;

namespace Auxiliary
{
    public static class SaveLoad
    {
        /// <summary>Keeps a seed drawn from the generator; loading makes a new generator from it.</summary>
        private class RandomSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Seed", ((Random)obj).Next());
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                return new Random(info.GetInt32("Seed"));
            }
        }

        private class PointSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                info.AddValue("X", ((Point)obj).X);
                info.AddValue("Y", ((Point)obj).Y);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                return new Point(info.GetInt32("X"), info.GetInt32("Y"));
            }
        }

        private class Vector2Surrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                info.AddValue("X", ((Vector2)obj).X);
                info.AddValue("Y", ((Vector2)obj).Y);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                return new Vector2(info.GetSingle("X"), info.GetSingle("Y"));
            }
        }

        private static string SlotPath(int slot)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "PrincessCivilization", "slot" + slot + ".sav");
        }

        private static BinaryFormatter CreateFormatter()
        {
            StreamingContext context = new StreamingContext(StreamingContextStates.All);
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(Random), context, new RandomSurrogate());
            selector.AddSurrogate(typeof(Point), context, new PointSurrogate());
            selector.AddSurrogate(typeof(Vector2), context, new Vector2Surrogate());
            return new BinaryFormatter(selector, context);
        }

        /// <summary>Writes the session to the slot; false if it could not be saved.</summary>
        public static bool SaveSession(object session, int slot)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    CreateFormatter().Serialize(stream, session);
                    Directory.CreateDirectory(Path.GetDirectoryName(SlotPath(slot)));
                    File.WriteAllBytes(SlotPath(slot), stream.ToArray());
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The session saved in the slot, or null if the slot is empty.</summary>
        public static T LoadSession<T>(int slot) where T : class
        {
            if (!File.Exists(SlotPath(slot)))
                return null;
            using (FileStream stream = File.OpenRead(SlotPath(slot)))
            {
                return (T)CreateFormatter().Deserialize(stream);
            }
        }
    }
}
