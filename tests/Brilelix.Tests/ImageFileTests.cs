/*
 * Loads, saves and imports images on disk through MainWindowViewModel. WriteImage puts a META.IMG,
 * whole or cut short, and a four-byte SAMPLE.IMG into a new folder. The load tests read that image
 * back, compare its bytes after a save, or check the message that each bad file raises. The import
 * test saves an image with one view model and pulls chosen parts of it into another by answering
 * that view model's import request.
 */
using System;
using System.IO;
using System.Linq;
using Brilelix.Core.ViewModels;
using Xunit;

namespace Brilelix.Tests
{
    public class ImageFileTests
    {
        /// <summary>
        /// An image with one multisample, one index naming the given sample, and one sample.
        /// </summary>
        private static string WriteImage(short sampleId, int metaLength = -1)
        {
            string folder = TestImage.NewFolder();
            // 168 bytes in all; every byte not written below stays zero, and the caller's sampleId
            // goes in at offset 56.
            var meta = new byte[28 + 28 + 20 + 92];
            BitConverter.GetBytes(1u).CopyTo(meta, 4);
            BitConverter.GetBytes(1u).CopyTo(meta, 12);
            BitConverter.GetBytes(1u).CopyTo(meta, 16);
            meta[24] = 0xAB;
            BitConverter.GetBytes((ushort)1).CopyTo(meta, 28 + 2);
            BitConverter.GetBytes(sampleId).CopyTo(meta, 56);
            BitConverter.GetBytes(2u).CopyTo(meta, 76 + 16);
            // A negative metaLength writes all 168 bytes, otherwise only the first metaLength of
            // them, so WriteImage(0, 100) gives a file 68 bytes short.
            File.WriteAllBytes(Path.Combine(folder, "META.IMG"), metaLength < 0 ? meta : new ArraySegment<byte>(meta, 0, metaLength).ToArray());
            File.WriteAllBytes(Path.Combine(folder, "SAMPLE.IMG"), new byte[] { 1, 0, 2, 0 });
            return folder;
        }

        [Fact]
        public void LoadKeepsFieldsAsReadAcrossASave()
        {
            // The file must match byte for byte after Load and Save, so Load keeps every field as
            // it read it, including the nonzero byte at offset 24.
            string folder = WriteImage(0);
            byte[] before = File.ReadAllBytes(Path.Combine(folder, "META.IMG"));
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.Load(folder);
                Assert.Equal(0, viewModel.Multisamples[0].Indices[0].SampleId);
                viewModel.Save(folder);
            }
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(folder, "META.IMG")));
        }

        [Fact]
        public void LoadRaisesOnMissingShortOrInconsistentFiles()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                // One view model takes all four loads, so the asserts after the three failures
                // show that a failed Load leaves no multisample behind and a header count of zero.
                string missing = WriteImage(0);
                File.Delete(Path.Combine(missing, "SAMPLE.IMG"));
                Assert.Contains("SAMPLE.IMG is missing", Assert.ThrowsAny<Exception>(() => viewModel.Load(missing)).Message);
                Assert.Contains("too short", Assert.ThrowsAny<Exception>(() => viewModel.Load(WriteImage(0, 100))).Message);
                // The image holds one sample, number 0, so an index naming sample 1 fails the
                // check while unknown fields are off.
                Assert.Contains("Index 0 names sample 1", Assert.ThrowsAny<Exception>(() => viewModel.Load(WriteImage(1))).Message);
                Assert.Empty(viewModel.Multisamples);
                Assert.Equal(0u, viewModel.MetaImageHeader.MultisampleCount);
                // With unknown fields on, the same file loads and keeps the sample number as it
                // was read.
                viewModel.AreUnknownFieldsEnabled = true;
                viewModel.Load(WriteImage(1));
                Assert.Equal(1, viewModel.Multisamples[0].Indices[0].SampleId);
                // Turned back off, the value a new view model starts with.
                viewModel.AreUnknownFieldsEnabled = false;
            }
        }

        [Fact]
        public void ImportAppendsTheCheckedPartsRenumbered()
        {
            // The source image has samples One, Two and Three of one, two and three words, and two
            // multisamples; the second of them gets one index naming sample 2, Three.
            string source = TestImage.NewFolder();
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(source, "One", 48000, 1));
                viewModel.AddSample(TestImage.Wave(source, "Two", 48000, 2, 2));
                viewModel.AddSample(TestImage.Wave(source, "Three", 48000, 3, 3, 3));
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                viewModel.SelectedMultisample.Indices[0].SampleId = 2;
                viewModel.Save(source);
            }
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(TestImage.NewFolder(), "Own", 48000, 9));
                TestImage.AnswerFolderDialog(viewModel, source);
                viewModel.ShowImportWindowRequest.Raised += (sender, e) =>
                {
                    var confirmation = (ShowImportWindowRequestConfirmation)e.Context;
                    ImportWindowViewModel import = confirmation.ViewModel;
                    import.CheckAllSamplesCommand.Execute(null);
                    import.Multisamples[1].IsSelected = true;
                    // Multisample 1 is checked and its index needs sample 2, so that sample is not
                    // independent and unchecking all keeps it; with only it left, there is nothing
                    // more to uncheck.
                    Assert.False(import.Samples[2].IsIndependent);
                    Assert.True(import.UncheckAllSamplesCommand.CanExecute(null));
                    import.UncheckAllSamplesCommand.Execute(null);
                    Assert.Equal(new[] { false, false, true }, new[] { import.Samples[0].IsSelected, import.Samples[1].IsSelected, import.Samples[2].IsSelected });
                    Assert.False(import.UncheckAllSamplesCommand.CanExecute(null));
                    import.Samples[0].IsSelected = true;
                    confirmation.Confirmed = true;
                };
                viewModel.ImportCommand.Execute(null);
                Assert.Equal(new[] { "(none)", "Own", "One", "Three" }, viewModel.SampleNames);
                Assert.Equal((3u, 1u), (viewModel.MetaImageHeader.SampleCount, viewModel.MetaImageHeader.MultisampleCount));
                IndexViewModel index = viewModel.Multisamples[0].Indices[0];
                // Three was sample 2 in the source and is sample 2 here too, because Own comes
                // first and Two is left out: Own 0, One 1, Three 2.
                Assert.Equal((2, "Three"), (index.SampleId, index.SampleName));
                // Own takes word 0 and One word 1, so Three's three words run from 2 to 5, end
                // exclusive, and word 4 is the last of them, value 3.
                Assert.Equal((2u, 5u), (viewModel.Samples[2].StartAddress, viewModel.Samples[2].EndAddress));
                Assert.Equal(3.0 / 32768, viewModel.GetSampleData(4));
                Assert.True(viewModel.IsModified);
            }
        }
    }
}
