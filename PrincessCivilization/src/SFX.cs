/*
 * Loads three sound effects into a table keyed by SoundEffect and plays them either at once or in
 * sequence. An enqueued sound is started and then paused straight away, and its channel is queued.
 * PlaySFXsInQueue must be called repeatedly: each call unpauses the next queued channel once
 * nothing queued is playing. LoadSoundEffects must run before PlaySFX, because the lookup throws
 * for a missing key. Calling it a second time throws on the duplicate keys.
 */
using System.Collections.Generic;
using FMOD;

namespace PrincessCivilization
{
    public static class SFX
    {
        private static Dictionary<SoundEffect, Auxiliary.FSound> SoundEffects = new Dictionary<SoundEffect, Auxiliary.FSound>();
        private static Queue<Channel> EffectQueue = new Queue<Channel>();
        /// <summary>
        /// Tracks only sounds released from the queue, so immediate sounds can overlap a queued
        /// one.
        /// </summary>
        private static Channel SFXInProgress = null;

        public static void LoadSoundEffects()
        {
            SoundEffects.Add(SoundEffect.Bell, Auxiliary.Audio.LoadSound("Audio/sfx/townBell.wav"));
            SoundEffects.Add(SoundEffect.QuestComplete, Auxiliary.Audio.LoadSound("Audio/sfx/smallFanfare.wav"));
            SoundEffects.Add(SoundEffect.PrincessPowerIncreased, Auxiliary.Audio.LoadSound("Audio/sfx/greatFanfare.wav"));
        }

        public static void PlaySFX(SoundEffect sfx, PlaybackDelay delay = PlaybackDelay.PlayImmediately)
        {
            Auxiliary.FSound sound = SoundEffects[sfx];
            sound.Play();
            if (delay == PlaybackDelay.Enqueue)
            {
                // held paused until PlaySFXsInQueue lets it play after the effect in progress
                sound.Paused = true;
                EffectQueue.Enqueue(sound.Channel);
            }
        }

        public static void PlaySFXsInQueue()
        {
            // Returns early with an empty queue.
            if (EffectQueue.Count == 0) return;

            bool ready = false;

            if (SFXInProgress == null)
            {
                ready = true;
            }
            else
            {
                bool playing = false;
                // FMOD reports playback state through the ref parameter.
                SFXInProgress.isPlaying(ref playing);
                if (!playing)
                {
                    ready = true;
                }
            }

            if (ready)
            {
                // Releases at most one sound per call.
                SFXInProgress = EffectQueue.Dequeue();
                SFXInProgress.setPaused(false);
            }
        }
    }
}
