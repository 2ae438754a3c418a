// Stands in for FMOD Ex, the native audio engine, through its C# wrapper (namespace FMOD).
// A device: no sound comes out. A sound knows its length (read from the WAV header) and a
// channel keeps time as if it played: it runs while not paused and stops at the end.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT
    }

    public enum TIMEUNIT
    {
        MS = 1
    }

    public class Sound
    {
        private uint lengthMs;

        /// <summary>
        /// Only RIFF/WAVE files are accepted, and the length comes from the data chunk size divided
        /// by the fmt byte rate; FMOD Ex also decodes formats such as MP3 and Ogg Vorbis, which
        /// give ERR_FORMAT here.
        /// </summary>
        public static RESULT createSound(string path, ref Sound sound)
        {
            if (!File.Exists(path))
                return RESULT.ERR_FILE_NOTFOUND;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    return RESULT.ERR_FORMAT;
                reader.ReadUInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    return RESULT.ERR_FORMAT;
                uint byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    uint size = reader.ReadUInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (chunk == "fmt ")
                    {
                        reader.ReadUInt32(); // format tag, channels
                        reader.ReadUInt32(); // sample rate
                        byteRate = reader.ReadUInt32();
                    }
                    else if (chunk == "data" && byteRate > 0)
                    {
                        sound = new Sound { lengthMs = (uint)(size * 1000L / byteRate) };
                        return RESULT.OK;
                    }
                    reader.BaseStream.Position = next;
                }
            }
            return RESULT.ERR_FORMAT;
        }

        public RESULT playSound(bool paused, ref Channel channel)
        {
            channel = new Channel(lengthMs, paused);
            return RESULT.OK;
        }
    }

    public class Channel
    {
        private readonly uint length;
        private readonly Stopwatch clock = new Stopwatch();
        private uint startedAt;
        private bool stopped;

        internal Channel(uint length, bool paused)
        {
            this.length = length;
            if (!paused)
                clock.Start();
        }

        private uint Position
        {
            get { return (uint)Math.Min(length, startedAt + clock.ElapsedMilliseconds); }
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = !stopped && Position < length;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (paused)
                clock.Stop();
            else if (!stopped)
                clock.Start();
            return RESULT.OK;
        }

        /// <summary>
        /// The time unit is ignored here and in setPosition, so milliseconds are always used; FMOD
        /// Ex honours other units such as PCM samples.
        /// </summary>
        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            position = Position;
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            startedAt = Math.Min(position, length);
            bool running = clock.IsRunning;
            clock.Reset();
            if (running)
                clock.Start();
            return RESULT.OK;
        }

        public RESULT stop()
        {
            stopped = true;
            clock.Stop();
            return RESULT.OK;
        }
    }
}
