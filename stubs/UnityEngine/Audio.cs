// Stand-in for the engine's audio: clips of samples, sources that play them on the audio clock, the
// listener's mix, spectra by FFT, and a mixer of named parameters. The speakers are a device: each
// sound that starts or stops prints one line to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace UnityEngine
{
    public enum FFTWindow { BlackmanHarris }

    public class AudioClip : Object
    {
        private float[] data;

        public int samples => data.Length;
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        /// <summary>
        /// The channels and stream arguments are ignored here, so the clip holds lengthSamples
        /// samples in a single channel. Unity allots lengthSamples per channel.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, data = new float[lengthSamples], frequency = frequency };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples, Math.Min(values.Length, data.Length - offsetSamples));
            return true;
        }

        internal float Sample(double position, bool loop)
        {
            long i = (long)Math.Floor(position);
            if (loop) i = ((i % data.Length) + data.Length) % data.Length;
            return i >= 0 && i < data.Length ? data[i] : 0f;
        }
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
        /// <summary>
        /// Fixed at 44100 in this stub. Unity reports the output device's actual rate.
        /// </summary>
        public static int outputSampleRate => 44100;
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> all = new List<AudioSource>();
        private readonly List<(AudioClip clip, double position, float volume)> oneShots = new List<(AudioClip, double, float)>();
        private double position, startAt;
        private bool playing;

        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;

        public AudioSource() { all.Add(this); }

        public bool isPlaying => playing;

        public int timeSamples
        {
            get => (int)position;
            set => position = value;
        }

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            if (clip == null) return;
            if (playing && startAt <= AudioSettings.dspTime) Heard(clip, "stops");
            position = 0;
            startAt = time;
            playing = true;
            if (time <= AudioSettings.dspTime) Heard(clip, "starts");
        }

        public void Stop()
        {
            if (!playing) return;
            playing = false;
            position = 0;
            if (startAt <= AudioSettings.dspTime) Heard(clip, "stops");
        }

        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            oneShots.Add((shot, 0, volume * volumeScale));
            Heard(shot, "starts", volume * volumeScale);
        }

        private void Heard(AudioClip sound, string what, float? at = null) =>
            Console.WriteLine(FormattableString.Invariant($"[sound] {name}: {sound.name} {what} (volume {at ?? volume:0.00}, pitch {pitch:0.00})"));

        /// <summary>The last samples this source sent out, at the output rate.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            // The channel argument is ignored, so every source reads as mono here. Unity returns
            // the samples of the requested channel.
            Array.Clear(samples, 0, samples.Length);
            if (!isActiveAndEnabled) return;
            double step = (double)(clip?.frequency ?? 0) * pitch / AudioSettings.outputSampleRate;
            for (int i = 0; i < samples.Length; i++)
            {
                int back = samples.Length - 1 - i;
                if (playing && startAt <= AudioSettings.dspTime) samples[i] += clip.Sample(position - back * step, loop) * volume;
                foreach ((AudioClip shot, double at, float v) in oneShots)
                    samples[i] += shot.Sample(at - back * (double)shot.frequency / AudioSettings.outputSampleRate, false) * v;
            }
        }

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // The window argument is ignored; Spectrum always applies the same fixed window.
            float[] output = new float[samples.Length * 2];
            GetOutputData(output, channel);
            Spectrum(output, samples);
        }

        /// <summary>Magnitudes of a Blackman-Harris windowed FFT of twice as many samples as bins.</summary>
        internal static void Spectrum(float[] output, float[] bins)
        {
            double[] windowed = new FftSharp.Windows.Blackman().Apply(output.Select(s => (double)s).ToArray());
            Complex[] spectrum = FftSharp.FFT.Forward(windowed);
            for (int i = 0; i < bins.Length; i++) bins[i] = (float)(spectrum[i].Magnitude / bins.Length);
        }

        /// <summary>Moves every playing source on by the elapsed time; the audio clock follows.</summary>
        internal static void Advance(float dt)
        {
            double from = AudioSettings.dspTime, to = from + dt;
            AudioSettings.dspTime = to;
            foreach (AudioSource source in all.Where(s => !s.destroyed).ToArray()) source.Move(from, to);
            all.RemoveAll(s => s.destroyed);
        }

        private void Move(double from, double to)
        {
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                (AudioClip shot, double at, float v) = oneShots[i];
                at += (to - from) * shot.frequency;
                if (at < shot.samples) oneShots[i] = (shot, at, v);
                else
                {
                    oneShots.RemoveAt(i);
                    Heard(shot, "ends", v);
                }
            }
            if (!playing || startAt >= to) return;
            if (startAt > from)
            {
                Heard(clip, "starts");
                from = startAt;
            }
            position += (to - from) * clip.frequency * pitch;
            if (position < clip.samples) return;
            if (loop) position %= clip.samples;
            else
            {
                playing = false;
                position = 0;
                Heard(clip, "ends");
            }
        }

        internal static void Clear()
        {
            all.Clear();
            AudioSettings.dspTime = 0;
        }
    }

    public static class AudioListener
    {
        /// <summary>The mix of every playing source.</summary>
        public static void GetOutputData(float[] samples, int channel)
        {
            float[] one = new float[samples.Length];
            Array.Clear(samples, 0, samples.Length);
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
            {
                source.GetOutputData(one, channel);
                for (int i = 0; i < samples.Length; i++) samples[i] += one[i];
            }
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            float[] output = new float[samples.Length * 2];
            GetOutputData(output, channel);
            AudioSource.Spectrum(output, samples);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored, and true is returned. Unity's mixer only sets exposed parameters and
        /// returns false for any other name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
