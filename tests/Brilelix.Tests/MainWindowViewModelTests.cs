/*
 * Exercises MainWindowViewModel's commands with xUnit, each test on its own view model. The tests
 * cover saving and reopening, keeping sample numbers, names and index runs in step as samples,
 * multisamples and indices move, and packing the sample data on save. They also cover playback
 * through the audio output's recorded state, change notifications and the sample data display.
 * Samples come from TestImage.Wave, and GetSampleData returns their words divided by 32768.
 */
using System.IO;
using System.Linq;
using Brilelix.Core.ViewModels;
using Xunit;

namespace Brilelix.Tests
{
    public class MainWindowViewModelTests
    {
        [Fact]
        public void SaveThenOpenBringsBackTheImage()
        {
            string folder = TestImage.NewFolder();
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(folder, "Kick", 48000, 100, -200, 300));
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                IndexViewModel index = viewModel.SelectedMultisample.Indices[0];
                index.SampleId = 0;
                index.TopKey = 72;
                // Setting SampleId and TopKey marks the document modified; Save clears the flag
                // and records the folder as CurrentPath.
                Assert.True(viewModel.IsModified);
                viewModel.Save(folder);
                Assert.False(viewModel.IsModified);
                Assert.Equal(folder, viewModel.CurrentPath);
            }
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.Load(folder);
                // Entry 0 of SampleNames is the no-sample entry, so Kick, sample 0, is entry 1.
                Assert.Equal(new[] { "(none)", "Kick" }, viewModel.SampleNames);
                Assert.Equal(1u, viewModel.MetaImageHeader.MultisampleCount);
                Assert.Equal(1u, viewModel.MetaImageHeader.IndexCount);
                IndexViewModel index = viewModel.Multisamples[0].Indices[0];
                Assert.Equal(("Kick", 72), (index.SampleName, index.TopKey));
                SampleViewModel sample = viewModel.Samples[0];
                // Three words give addresses 0 to 3, end exclusive, and ActualSampleDataSize
                // counts the same three words.
                Assert.Equal((0u, 3u), (sample.StartAddress, sample.EndAddress));
                // Multiplying each value back by 32768 gives the words that were written: 100,
                // -200 and 300.
                Assert.Equal(new[] { 100, -200, 300 }, Enumerable.Range(0, 3).Select(a => (int)(viewModel.GetSampleData(a) * 32768)));
                Assert.Equal(3u, viewModel.ActualSampleDataSize);
            }
        }

        [Fact]
        public void SampleCommandsKeepNamesAndIndicesInStep()
        {
            string folder = TestImage.NewFolder();
            using (var viewModel = new MainWindowViewModel())
            {
                foreach (string name in new[] { "A", "B", "C" })
                    viewModel.AddSample(TestImage.Wave(folder, name, 48000, 1, 2));
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                // A, B and C are two words each; first names A and second names C.
                IndexViewModel first = viewModel.SelectedMultisample.Indices[0], second = viewModel.SelectedMultisample.Indices[1];
                first.SampleId = 0;
                second.SampleId = 2;
                // The index list's Sample column shows SampleName, so each edit must raise it.
                var raised = new System.Collections.Generic.List<string>();
                first.PropertyChanged += (s, e) => raised.Add("first." + e.PropertyName);
                second.PropertyChanged += (s, e) => raised.Add("second." + e.PropertyName);

                viewModel.SelectedSample = viewModel.Samples[0];
                // Removing A leaves first with no sample, -1, and shifts second from 2 to 1 so it
                // still names C; both raise SampleName because the name they show changed.
                viewModel.RemoveSampleCommand.Execute(null);
                Assert.Equal(new[] { "(none)", "B", "C" }, viewModel.SampleNames);
                Assert.Equal((-1, 1, "C"), (first.SampleId, second.SampleId, second.SampleName));
                Assert.Equal("(none)", first.SampleName);
                Assert.Contains("first.SampleName", raised);
                Assert.Contains("second.SampleName", raised);

                raised.Clear();
                viewModel.SelectedSample = viewModel.Samples[1];
                // Moving C up swaps it with B, so second follows it from 1 to 0.
                viewModel.UpSampleCommand.Execute(null);
                Assert.Equal(new[] { "(none)", "C", "B" }, viewModel.SampleNames);
                Assert.Equal(0, second.SampleId);
                Assert.Contains("second.SampleName", raised);

                // The copy goes in right after C and becomes the selected sample, number 1; second
                // keeps naming the original at 0.
                viewModel.CopySampleCommand.Execute(null);
                Assert.Equal(new[] { "(none)", "C", "C", "B" }, viewModel.SampleNames);
                Assert.Equal((1, 3u), (viewModel.SelectedSample.Number, viewModel.MetaImageHeader.SampleCount));
                Assert.Equal(0, second.SampleId);

                TestImage.AnswerOpenFileDialog(viewModel, TestImage.Wave(folder, "D", 48000, 5));
                // D lands at 1, the selected sample's number, which pushes the copy to 2 and B to
                // 3, while second stays at 0.
                viewModel.InsertSampleCommand.Execute(null);
                Assert.Equal(new[] { "(none)", "C", "D", "C", "B" }, viewModel.SampleNames);
                Assert.Equal(0, second.SampleId);
            }
        }

        [Fact]
        public void MultisampleCommandsKeepIndexRunsInStep()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                viewModel.SelectedMultisample.Indices[0].TopKey = 10;
                viewModel.AppendMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                viewModel.SelectedMultisample.AppendIndexCommand.Execute(null);
                viewModel.SelectedMultisample.Indices[0].TopKey = 20;
                viewModel.CopyMultisampleCommand.Execute(null);
                // Multisample 0 owns index 0 and multisample 1 indices 1 and 2; the copy of
                // multisample 1 appends its two indices at 3 and carries TopKey 20 with it.
                Assert.Equal(new[] { (0, 1), (1, 2), (3, 2) }, viewModel.Multisamples.Select(m => (m.StartIndex, m.IndexCount)));
                Assert.Equal(20, viewModel.Multisamples[2].Indices[0].TopKey);

                viewModel.SelectedMultisample = viewModel.Multisamples[1];
                // Moving multisample 1 up moves its index run as well: it now starts at 0 with two
                // indices, the single-index one follows at 2, and the TopKeys read 20, 10, 20.
                viewModel.UpMultisampleCommand.Execute(null);
                Assert.Equal(new[] { (0, 2), (2, 1), (3, 2) }, viewModel.Multisamples.Select(m => (m.StartIndex, m.IndexCount)));
                Assert.Equal(new[] { 20, 10, 20 }, viewModel.Multisamples.Select(m => m.Indices[0].TopKey));

                // The inserted multisample goes in at 0 and is removed again at once, which
                // restores the order from before.
                viewModel.InsertMultisampleCommand.Execute(null);
                Assert.Equal(0, viewModel.SelectedMultisample.Number);
                viewModel.RemoveMultisampleCommand.Execute(null);
                viewModel.SelectedMultisample = viewModel.Multisamples[0];
                // Removing the first multisample and its two indices leaves the 10 run and the
                // copied 20 run, starting at 0 and 1 and numbered 0 and 1, with three indices in
                // all.
                viewModel.RemoveMultisampleCommand.Execute(null);
                Assert.Equal(new[] { (0, 1), (1, 2) }, viewModel.Multisamples.Select(m => (m.StartIndex, m.IndexCount)));
                Assert.Equal((2u, 3u), (viewModel.MetaImageHeader.MultisampleCount, viewModel.MetaImageHeader.IndexCount));
                Assert.Equal(new[] { 0, 1 }, viewModel.Multisamples.Select(m => m.Number));
            }
        }

        [Fact]
        public void IndexCommandsMoveAndRemoveWithinTheMultisample()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AppendMultisampleCommand.Execute(null);
                MultisampleViewModel multisample = viewModel.SelectedMultisample;
                for (int key = 1; key <= 3; key++)
                {
                    multisample.AppendIndexCommand.Execute(null);
                    multisample.SelectedIndex.TopKey = 10 * key;
                }
                // TopKeys 10, 20 and 30 rise in order, so this check passes without throwing.
                multisample.CheckIndices();
                multisample.SelectedIndex = multisample.Indices[2];
                multisample.UpIndexCommand.Execute(null);
                Assert.Equal(new[] { 10, 30, 20 }, multisample.Indices.Select(i => i.TopKey));
                // After the move the order is 10, 30, 20, and the check names index 2, whose 20 is
                // below the 30 before it.
                Assert.Contains("Index 2", Assert.ThrowsAny<System.Exception>(() => multisample.CheckIndices()).Message);
                multisample.SelectedIndex = multisample.Indices[0];
                multisample.RemoveIndexCommand.Execute(null);
                // Removing index 0 shifts the rest down and lowers the header's IndexCount to 2.
                Assert.Equal(new[] { 30, 20 }, multisample.Indices.Select(i => i.TopKey));
                Assert.Equal(2u, viewModel.MetaImageHeader.IndexCount);
                multisample.Indices[0].TopKey = 128;
                // With 128 and 20, the failure reported is index 0 rather than the descent at
                // index 1.
                Assert.Contains("Index 0", Assert.ThrowsAny<System.Exception>(() => multisample.CheckIndices()).Message);
            }
        }

        [Fact]
        public void SaveWritesOnlyTheWordsThatSamplesUse()
        {
            string folder = TestImage.NewFolder();
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(folder, "A", 48000, 1, 2, 3));
                viewModel.AddSample(TestImage.Wave(folder, "B", 48000, 4, 5));
                viewModel.Samples[1].LoopAddress = 4;
                // A fills words 0 to 3 and B words 3 to 5, with its loop at word 4; deleting A
                // leaves words 0 to 3 unused.
                viewModel.DeleteSample(0);
                viewModel.Save(folder);
                // Only B's two words are written, so Save moves B down by 3: start 0, end 2, loop
                // 4 - 3 = 1.
                Assert.Equal(new byte[] { 4, 0, 5, 0 }, File.ReadAllBytes(Path.Combine(folder, "SAMPLE.IMG")));
                SampleViewModel sample = viewModel.Samples[0];
                Assert.Equal((0u, 2u, 1u, 0u), (sample.StartAddress, sample.EndAddress, sample.LoopAddress, sample.ActualStartAddress));
            }
        }

        [Fact]
        public void PlaybackFollowsTheSelectedSampleWhileEnabled()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                unsafe
                {
                    viewModel.AddSample(TestImage.Wave(TestImage.NewFolder(), "A", 48000, 1, 2, 3, 4));
                    SampleViewModel sample = viewModel.Samples[0];
                    sample.Offset1Address = 2;
                    // With playback off, this call starts nothing.
                    sample.Play(1);
                    Assert.False(viewModel.MainDataModel->Output.IsActive);
                    viewModel.IsSamplePlaybackEnabled = true;
                    sample.Play(1);
                    // A copy of the output struct taken after playing. It plays sample 0 from 2,
                    // the value just given to Offset1Address, to the sample's end at 4, and
                    // Position stays at the start.
                    var output = viewModel.MainDataModel->Output;
                    Assert.Equal((true, 0, 2u, 4u), (output.IsActive, output.SampleId, output.Position, output.EndAddress));
                    sample.Stop();
                    Assert.False(viewModel.MainDataModel->Output.IsActive);
                    viewModel.SelectedSample = null;
                    // With no sample selected, the play call starts nothing.
                    sample.Play(0);
                    Assert.False(viewModel.MainDataModel->Output.IsActive);
                }
            }
        }

        [Fact]
        public void SettersReportOnlyRealChanges()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                var changes = new System.Collections.Generic.List<string>();
                viewModel.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
                // Each of these sets the value that a new view model already has, so none of them
                // raises PropertyChanged.
                viewModel.SelectedAudioOutputDeviceId = 0;
                viewModel.IsSamplePlaybackEnabled = false;
                viewModel.AreUnknownFieldsEnabled = false;
                Assert.Empty(changes);
                viewModel.IsSamplePlaybackEnabled = true;
                viewModel.AreUnknownFieldsEnabled = true;
                Assert.Equal(new[] { "IsSamplePlaybackEnabled", "AreUnknownFieldsEnabled" }, changes);
                viewModel.AreUnknownFieldsEnabled = false;
                Assert.Single(viewModel.AudioOutputDeviceNames);
            }
        }

        [Fact]
        public void MuLawModeCompressesTheShownData()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(TestImage.NewFolder(), "A", 48000, 3277));
                // 3277 / 32768 gives a linear value of about 0.1.
                double linear = viewModel.GetSampleData(0);
                viewModel.SampleDataMode = 1;
                // Mode 1 shows log(1 + 255 x) / log 256 of the linear value x, matched to six
                // decimal places; an address past the one-word sample reads 0.
                Assert.Equal(System.Math.Log(1 + 255 * linear) / System.Math.Log(256), viewModel.GetSampleData(0), 6);
                Assert.Equal(0.0, viewModel.GetSampleData(1));
            }
        }

        [Fact]
        public void EmphasisFilterFitsTheResponseToTheWidth()
        {
            using (var viewModel = new MainWindowViewModel())
            {
                viewModel.AddSample(TestImage.Wave(TestImage.NewFolder(), "Filter", 48000, 0, 8192, 16384, 24576, -32768));
                using (var filter = new EmphasisFilterWindowViewModel(viewModel, viewModel.Samples[0]))
                {
                    filter.ViewWidth = 3;
                    // The five words read 0, 0.25, 0.5, 0.75 and -1 as linear values; with a width
                    // of 3, Response holds the values of words 0, 2 and 4.
                    Assert.Equal(new[] { 0.0, 0.5, -1.0 }, filter.Response);
                    Assert.Equal(new[] { "Filter: 5 words from 0" }, filter.ChannelTexts);
                }
            }
        }
    }
}
