/*
 * Creates unique temporary folders and 16-bit mono WAV files for the tests. It also attaches
 * handlers that fill in the view model's folder and open-file requests in place of real dialogs.
 */
using System;
using System.IO;
using Brilelix.Core.ViewModels;
using Dorvonia.Windows.Interactivity;
using NAudio.Wave;

namespace Brilelix.Tests
{
    /// <summary>
    /// Writes the files the tests read, and answers the folder and file dialogs as a user would.
    /// </summary>
    internal static class TestImage
    {
        internal static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // under the temp path. Nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "brilelix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A 16-bit mono WAV holding the given words.
        /// </summary>
        internal static string Wave(string folder, string name, int rate, params short[] words)
        {
            string path = Path.Combine(folder, name + ".wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(rate, 16, 1)))
            {
                // Each short becomes one 16-bit mono frame.
                writer.WriteSamples(words, 0, words.Length);
            }
            return path;
        }

        internal static void AnswerFolderDialog(MainWindowViewModel viewModel, string folder)
        {
            // The handler stays attached, so every later folder request on this view model gets
            // the same answer.
            viewModel.ShowFolderBrowserDialogRequest.Raised += (sender, e) =>
            {
                var confirmation = (ShowFolderBrowserDialogRequestConfirmation)e.Context;
                confirmation.SelectedPath = folder;
                // Passing null answers as if the user cancelled.
                confirmation.Confirmed = folder != null;
            };
        }

        internal static void AnswerOpenFileDialog(MainWindowViewModel viewModel, string path)
        {
            viewModel.ShowOpenFileDialogRequest.Raised += (sender, e) =>
            {
                var confirmation = (ShowOpenFileDialogRequestConfirmation)e.Context;
                confirmation.FileName = path;
                // The open-file request is always confirmed, even when the path is null.
                confirmation.Confirmed = true;
            };
        }
    }
}
