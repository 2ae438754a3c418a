// Stands in for Audio and FSound of the maker's helper library "Auxiliary": sounds played
// through FMOD (here the FMOD stand-in, which makes no sound but keeps time).
using System;
using System.IO;

namespace Auxiliary
{
    public static class Audio
    {
        public static FSound LoadSound(string path)
        {
            string fullPath = Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/'));
            FMOD.Sound sound = null;
            FMOD.RESULT result = FMOD.Sound.createSound(fullPath, ref sound);
            if (result == FMOD.RESULT.ERR_FILE_NOTFOUND)
                throw new FileNotFoundException("Sound file not found.", fullPath);
            if (result != FMOD.RESULT.OK)
                throw new InvalidDataException("Sound file could not be opened (" + result + "): " + fullPath);
            return new FSound(sound);
        }

        public static FSound LoadSoundFromAudioSubfolder(string name)
        {
            return LoadSound("Audio/" + name + ".wav");
        }
    }

    public class FSound
    {
        private readonly FMOD.Sound sound;
        private bool paused;

        public FMOD.Channel Channel { get; private set; }

        public float Volume { private get; set; } = 1;

        internal FSound(FMOD.Sound sound)
        {
            this.sound = sound;
        }

        /// <summary>Starts the sound from the beginning; a negative volume keeps Volume.</summary>
        public void Play(float volume = -1)
        {
            if (volume >= 0)
                Volume = volume;
            Stop();
            FMOD.Channel channel = null;
            sound.playSound(false, ref channel);
            Channel = channel;
            paused = false;
        }

        public void Stop()
        {
            if (Channel != null)
                Channel.stop();
        }

        public bool IsPlaying
        {
            get
            {
                bool playing = false;
                if (Channel != null)
                    Channel.isPlaying(ref playing);
                return playing;
            }
        }

        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                if (Channel != null)
                    Channel.setPaused(value);
            }
        }
    }
}
