/*
 * Tests sample import and export on MainWindowViewModel: each test writes WAV files into a fresh
 * temporary folder, imports them with AddSample, and checks the result through GetSampleData, the
 * SampleViewModel fields and the header's sample count. Import is covered across bit depths,
 * float, stereo, auto normalization and a non-WAV file, and export is checked by reading the
 * written file back with NAudio.
 */
using System;
using System.IO;
using Brilelix.Core.ViewModels;
using NAudio.Wave;
using Xunit;

namespace Brilelix.Tests
{
    public class SampleFileTests
    {
        private static string WriteWave(WaveFormat format, byte[] data)
        {
            // The file name is longer than 16 characters, so the import test can check how it is
            // cut.
            string path = Path.Combine(TestImage.NewFolder(), "Imported sample name.wav");
            using (var writer = new WaveFileWriter(path, format))
            {
                writer.Write(data, 0, data.Length);
            }
            return path;
        }

        /// <summary>
        /// Every row encodes +0.5 then -0.5. 8-bit unsigned 192 and 64 sit 64 from the 128
        /// midpoint. 16-bit 0x4000 and 0xC000 are ±16384 of 32768, and 24-bit 0x400000 and 0xC00000
        /// are ±half of 2^23. The stereo frames (0.75, 0.25) and (-0.75, -0.25) each average to
        /// ±0.5.
        /// </summary>
        public static TheoryData<WaveFormat, byte[]> Formats => new TheoryData<WaveFormat, byte[]>
        {
            { new WaveFormat(44100, 8, 1), new byte[] { 192, 64 } },
            { new WaveFormat(44100, 16, 1), new byte[] { 0, 64, 0, 192 } },
            { new WaveFormat(44100, 24, 1), new byte[] { 0, 0, 64, 0, 0, 192 } },
            { WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), BitConverter.GetBytes(0.5f).Concat(BitConverter.GetBytes(-0.5f)) },
            { new WaveFormat(44100, 16, 2), new byte[] { 0, 96, 0, 32, 0, 160, 0, 224 } },
        };

        [Theory]
        [MemberData(nameof(Formats))]
        public void ImportConvertsEachFormatToWords(WaveFormat format, byte[] data)
        {
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(WriteWave(format, data));
                SampleViewModel sample = viewModel.Samples[0];
                // GetSampleData reads the imported words as fractions of 32768.
                Assert.Equal((0.5, -0.5), (viewModel.GetSampleData(0), viewModel.GetSampleData(1)));
                // The expected name is the file name without its extension, cut to 16 characters.
                // Two frames give an end address and buffer size of 2.
                Assert.Equal(("Imported sample ", 0u, 2u, 2u), (sample.Name, sample.StartAddress, sample.EndAddress, sample.BufferSize));
                Assert.Equal((int)Math.Round(Module1.SamplingRateToPitch(44100)), sample.Pitch);
                Assert.Equal(1u, viewModel.MetaImageHeader.SampleCount);
            }
        }

        [Fact]
        public void AutoNormalizationScalesThePeakToFullScale()
        {
            string path = TestImage.Wave(TestImage.NewFolder(), "Quiet", 48000, 8192, -4096);
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(path);
                // The flag is set between the two imports, so only the second copy is normalized.
                viewModel.IsAutoNormalizationEnabled = true;
                viewModel.AddSample(path);
                // The first copy keeps 8192/32768 = 0.25 and -4096/32768 = -0.125.
                Assert.Equal((0.25, -0.125), (viewModel.GetSampleData(0), viewModel.GetSampleData(1)));
                // The second copy follows the first at indices 2 and 3 and is scaled by 4. 8192
                // becomes 32767, the top word, and -4096 becomes -16384, or -0.5.
                Assert.Equal((32767 / 32768.0, -0.5), (viewModel.GetSampleData(2), viewModel.GetSampleData(3)));
            }
        }

        [Fact]
        public void ImportOfAFileThatIsNoWaveRaisesAndAddsNothing()
        {
            string path = Path.Combine(TestImage.NewFolder(), "notes.txt");
            File.WriteAllText(path, "not a wave file");
            using (var viewModel = new MainWindowViewModel())
            {
                // A failed import must leave both the sample list and the header count unchanged.
                Assert.Contains("not a WAV file", Assert.ThrowsAny<Exception>(() => viewModel.AddSample(path)).Message);
                Assert.Empty(viewModel.Samples);
                Assert.Equal(0u, viewModel.MetaImageHeader.SampleCount);
            }
        }

        [Fact]
        public void ExportWritesTheRangeAtTheSampleRate()
        {
            string folder = TestImage.NewFolder();
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(folder, "Loop", 22050, 10, 20, 30, 40));
                // Moving the start to 1 leaves words 20, 30 and 40 for export.
                viewModel.Samples[0].StartAddress = 1;
                string path = Path.Combine(folder, "out.wav");
                viewModel.Samples[0].Export(path);
                using (var reader = new WaveFileReader(path))
                {
                    var data = new byte[reader.Length];
                    reader.Read(data, 0, data.Length);
                    // The rate is rebuilt from the sample's pitch, so it is compared after the
                    // same rounding rather than with 22050.
                    Assert.Equal(((int)Math.Round(Module1.PitchToSamplingRate(viewModel.Samples[0].Pitch)), 16, 1), (reader.WaveFormat.SampleRate, reader.WaveFormat.BitsPerSample, reader.WaveFormat.Channels));
                    // Each 16-bit word is written low byte first.
                    Assert.Equal(new byte[] { 20, 0, 30, 0, 40, 0 }, data);
                }
            }
        }
    }

    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// Returns a new array holding first's bytes followed by second's, which the float row uses
        /// to join its two encoded values.
        /// </summary>
        internal static byte[] Concat(this byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }
    }
}
