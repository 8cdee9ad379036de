/*
 * Holds a shared list of sound players addressed by the index AddSound returns, and one shared
 * speech synthesizer that queues text spoken in a male or female adult voice.
 */
using System;
using System.Collections.Generic;
using SDL2;
using System.Media;
using System.Speech.Synthesis;


namespace TAWS
{
    public static class Sound
    {
        static public List<System.Media.SoundPlayer> sp = new List<SoundPlayer>();

        private const int MAX_SOUNDS = 25;

        public static int AddSound(String fname)
        {
            sp.Add(new System.Media.SoundPlayer(fname));
            // The index is the new player's list position and stays valid while no entry is
            // removed.
            return sp.Count - 1;
        }

        public static void PlaySound(int soundidx)
        {
            // Errors such as a bad index or unreadable file are swallowed, so the sound just stays
            // silent.
            try
            {
                sp[soundidx].Play();
            }
            catch(Exception)
            {
            }
        }

        public static void LoopSound(int soundidx)
        {
            sp[soundidx].PlayLooping();
        }

        public static void StopSound(int soundidx)
        {
            sp[soundidx].Stop();
        }

        public static SpeechSynthesizer TTS = new SpeechSynthesizer();

        public static void SpeakAsMale(string text)
        {
            // The lock serializes queuing on the shared synthesizer; SpeakAsync returns without
            // waiting for speech to finish.
            lock (TTS)
            {
                PromptBuilder pb = new PromptBuilder();
                pb.StartVoice(VoiceGender.Male, VoiceAge.Adult);

                pb.AppendText(text);
                pb.EndVoice();
                TTS.SpeakAsync(pb);
            }
        }

        public static void SpeakAsFemale(string text)
        {
            lock (TTS)
            {
                PromptBuilder pb = new PromptBuilder();
                pb.StartVoice(VoiceGender.Female, VoiceAge.Adult);

                pb.AppendText(text);
                pb.EndVoice();
                TTS.SpeakAsync(pb);
            }
        }
    }
}
