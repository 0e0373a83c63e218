// Stand-in for the tablet's audio adapter, which this machine lacks. Plays the alarm's wave file
// in a loop with System.Media.SoundPlayer (a generated tone when no wave file was opened) and
// writes one line to standard output at each change, so a run shows the alarm.
using System;
using System.IO;
using System.Media;

namespace AlwaysAwareAT.AudioAdapterIntf
{
    public static class AudioAdapter
    {
        private static SoundPlayer wavePlayer;
        private static SoundPlayer playing;

        /// <summary>A relative wave file name is taken from the program's folder.</summary>
        public static void Init(string waveFile)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(AudioAdapter).Assembly.Location), waveFile);
            if (!File.Exists(path))
                throw new FileNotFoundException("Alarm wave file not found.", path);
            wavePlayer = new SoundPlayer(path);
            wavePlayer.Load();
        }

        public static void TurnAlarmOn()
        {
            playing = wavePlayer ?? new SoundPlayer(Tone());
            playing.PlayLooping();
            Console.WriteLine("AudioAdapter: ALARM ON (" + (wavePlayer != null ? wavePlayer.SoundLocation : "tone") + ")");
        }

        public static void TurnAlarmOff()
        {
            if (playing != null)
                playing.Stop();
            playing = null;
            Console.WriteLine("AudioAdapter: alarm off");
        }

        public static void Shutdown()
        {
            if (playing != null)
                playing.Stop();
            playing = null;
            wavePlayer = null;
            Console.WriteLine("AudioAdapter: shut down");
        }

        /// <summary>One second of a 880 Hz square wave, as 8 kHz 8-bit mono PCM.</summary>
        private static Stream Tone()
        {
            const int rate = 8000;
            MemoryStream wave = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(wave);
            writer.Write(new char[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + rate);
            writer.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(new char[] { 'd', 'a', 't', 'a' });
            writer.Write(rate);
            for (int i = 0; i < rate; i++)
                writer.Write((byte)((i * 880 * 2 / rate) % 2 == 0 ? 0xC0 : 0x40));
            writer.Flush();
            wave.Position = 0;
            return wave;
        }
    }
}
