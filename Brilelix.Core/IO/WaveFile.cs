/*
 * Brings samples into the image from WAV files and writes them back out. Import reads a WAV
 * through NAudio and averages its channels into one. It can scale the result to full range,
 * converts it to 16-bit words appended to SAMPLE.IMG, and adds a sample record that covers exactly
 * those words. Export reads a sample's words back through GetValueAt and writes them as 16-bit
 * mono. The sampling rate and the sample's Pitch are converted through Module1's
 * SamplingRateToPitch and PitchToSamplingRate.
 */
using System;
using System.IO;
using Brilelix.Core.DataModels;
using LandeTor.Audio;
using NAudio.Wave;

namespace Brilelix.Core.IO
{
    /// <summary>
    /// Brings a sample into the image from a WAV file and writes one out as a WAV file.
    /// </summary>
    internal unsafe static class WaveFile
    {
        /// <summary>
        /// Appends the file's frames, mixed to one channel, as a new sample at the end of the list.
        /// </summary>
        internal static void Import(MainDataModel* model, string path)
        {
            float[] frames = ReadFrames(path, out int samplingRate);
            // Scales the frames so the largest magnitude becomes 1. For example, a peak of 0.5
            // doubles every frame, and an all-zero file is left as it is.
            if (model->IsAutoNormalizationEnabled)
            {
                float peak = 0;
                foreach (float frame in frames)
                {
                    peak = Math.Max(peak, Math.Abs(frame));
                }
                for (int i = 0; peak != 0 && i < frames.Length; i++)
                {
                    frames[i] /= peak;
                }
            }
            KromeSampleImage* image = &model->Image;
            // The old words come first and the new frames follow, so the new sample starts at the
            // old WordCount.
            var words = new short[image->WordCount + frames.Length];
            for (int i = 0; i < image->WordCount; i++)
            {
                words[i] = image->Words[i];
            }
            for (int i = 0; i < frames.Length; i++)
            {
                // For example, 0.5 gives 16384, and 1.0 gives 32768, which is clamped to 32767.
                words[image->WordCount + i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(frames[i] * 32768.0)));
            }
            var sample = new KromeSampleImage.Sample();
            // Every address starts at the first new word, and EndAddress lies one past the last,
            // so the sample covers frames.Length words.
            sample.BufferAddress = sample.StartAddress = sample.LoopAddress = image->WordCount;
            sample.Offset1Address = sample.Offset2Address = sample.Offset3Address = sample.Offset4Address = sample.StartAddress;
            sample.Offset5Address = sample.Offset6Address = sample.Offset7Address = sample.Offset8Address = sample.StartAddress;
            sample.BufferSize = (uint)frames.Length;
            sample.EndAddress = image->WordCount + (uint)frames.Length;
            sample.Pitch = (short)Math.Round(Module1.SamplingRateToPitch(samplingRate));
            Module1.Sample_Name_Set(&sample, Path.GetFileNameWithoutExtension(path));
            // The words go in before the record, so if SetWords throws at the address limit, no
            // sample is added.
            Module1.SetWords(image, words);
            Module1.AddSample(image, &sample);
        }

        private static float[] ReadFrames(string path, out int samplingRate)
        {
            WaveFileReader reader;
            try
            {
                // A FormatException from opening the file becomes an InvalidDataException naming
                // the file.
                reader = new WaveFileReader(path);
            }
            catch (FormatException exception)
            {
                throw new InvalidDataException(Path.GetFileName(path) + " is not a WAV file: " + exception.Message, exception);
            }
            using (reader)
            {
                WaveFormat format = reader.WaveFormat;
                int channels = format.Channels;
                int bytesPerSample = format.BitsPerSample / 8;
                bool isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat
                    || (format is WaveFormatExtensible extensible && extensible.SubFormat == NAudio.Dmo.AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);
                // A float format passes only with 4-byte values. Any other format must be PCM or
                // extensible, with each value 1 to 4 bytes wide.
                if (isFloat ? bytesPerSample != 4 : format.Encoding != WaveFormatEncoding.Pcm && format.Encoding != WaveFormatEncoding.Extensible || bytesPerSample < 1 || 4 < bytesPerSample)
                {
                    throw new InvalidDataException("The format of " + Path.GetFileName(path) + " can't be read: " + format + ".");
                }
                var data = new byte[reader.Length];
                // Read may return fewer bytes than Length. Frames are counted from what was
                // actually read, and a trailing partial frame is dropped. For example, 2 channels
                // of 16 bits and 10 bytes give 2 frames.
                int length = reader.Read(data, 0, data.Length);
                var frames = new float[length / (bytesPerSample * channels)];
                fixed (byte* bytes = data)
                {
                    for (int frame = 0; frame < frames.Length; frame++)
                    {
                        float sum = 0;
                        for (int channel = 0; channel < channels; channel++)
                        {
                            // The data is interleaved: channel c of frame f sits at (f · channels
                            // + c) · bytesPerSample.
                            byte* source = bytes + (frame * channels + channel) * bytesPerSample;
                            sum += isFloat ? Module1.SampleFloatToFloat((float*)source)
                                : bytesPerSample == 1 ? Module1.Sample8ToFloat(source)
                                : bytesPerSample == 2 ? Module1.Sample16ToFloat((short*)source)
                                : bytesPerSample == 3 ? Module1.Sample24ToFloat((Monaural24BitSample*)source)
                                : Module1.Sample32ToFloat((int*)source);
                        }
                        // Averaging means a full-scale left channel with a silent right channel
                        // gives 0.5.
                        frames[frame] = sum / channels;
                    }
                }
                samplingRate = format.SampleRate;
                return frames;
            }
        }

        /// <summary>
        /// Writes StartAddress … EndAddress as a 16-bit mono WAV at the sample's rate.
        /// </summary>
        internal static void Export(KromeSampleImage* image, int sampleId, string path)
        {
            KromeSampleImage.Sample* sample = Module1.SampleAt(image, sampleId);
            // The rate is rounded to a whole number for the WAV header.
            int rate = (int)Math.Round(Module1.PitchToSamplingRate(sample->Pitch));
            using (var writer = new WaveFileWriter(path, new WaveFormat(rate, 16, 1)))
            {
                // The size is computed in long, so an end before the start gives no words instead
                // of a negative size.
                var words = new short[Math.Max(0, (long)sample->EndAddress - sample->StartAddress)];
                for (int i = 0; i < words.Length; i++)
                {
                    // Reading through GetValueAt means addresses outside SAMPLE.IMG write 0. The
                    // value times 32768 gives the stored word back exactly.
                    words[i] = (short)(Module1.GetValueAt(image, (int)(sample->StartAddress + i)) * 32768.0);
                }
                writer.WriteSamples(words, 0, words.Length);
            }
        }
    }
}
