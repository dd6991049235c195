using Brilelix.Core.DataModels;
using LandeTor.Audio;

namespace Native
{
    /// <summary>
    /// The functions the view models call on a MainDataModel: playback through the audio output
    /// stand-in, the program's flags, and the model's lifetime.
    /// </summary>
    internal unsafe static class Native
    {
        internal static void initialize(MainDataModel* model)
        {
            Module1.Clear(model, sizeof(MainDataModel));
            model->PlaybackSampleId = -1;
            model->Output.Stop();
        }

        /// <summary>
        /// Releases the image and stops the output; the model's own block stays for delete.
        /// </summary>
        internal static void freeResources(MainDataModel* model)
        {
            model->Output.Stop();
            Module1.KromeSampleImage_Dispose(&model->Image);
        }

        internal static void setSamplePlaybackParameters(MainDataModel* model, int sampleId, uint startAddress, uint endAddress)
        {
            model->PlaybackSampleId = sampleId;
            model->PlaybackStartAddress = startAddress;
            model->PlaybackEndAddress = endAddress;
        }

        /// <summary>
        /// Plays from startAddress to the end of the playback range, while playback is enabled and
        /// the sample is the one the range belongs to.
        /// </summary>
        internal static void playSample(MainDataModel* model, int sampleId, uint startAddress)
        {
            if (model->IsSamplePlaybackEnabled && 0 <= sampleId && sampleId == model->PlaybackSampleId)
            {
                model->Output.Play(sampleId, startAddress, model->PlaybackEndAddress);
            }
        }

        internal static void stopSample(MainDataModel* model)
        {
            model->Output.Stop();
        }

        internal static int getSelectedAudioOutputDeviceId(MainDataModel* model) => model->Output.SelectedDevice;

        internal static bool setSelectedAudioOutputDeviceId(MainDataModel* model, int deviceId)
        {
            if (model->Output.SelectedDevice == deviceId || deviceId < 0 || AudioOutput.DeviceNames.Length <= deviceId)
            {
                return false;
            }
            model->Output.Stop();
            model->Output.SelectedDevice = deviceId;
            return true;
        }

        internal static bool getIsSamplePlaybackEnabled(MainDataModel* model) => model->IsSamplePlaybackEnabled;

        internal static bool setIsSamplePlaybackEnabled(MainDataModel* model, bool isEnabled)
        {
            if (model->IsSamplePlaybackEnabled == isEnabled)
            {
                return false;
            }
            model->IsSamplePlaybackEnabled = isEnabled;
            if (!isEnabled)
            {
                model->Output.Stop();
            }
            return true;
        }

        internal static bool getIsAutoNormalizationEnabled(MainDataModel* model) => model->IsAutoNormalizationEnabled;

        internal static void setIsAutoNormalizationEnabled(MainDataModel* model, bool isEnabled)
        {
            model->IsAutoNormalizationEnabled = isEnabled;
        }

        internal static uint getActualSampleDataSize(MainDataModel* model) => Module1.UsedWordCount(&model->Image);

        internal static string[] getAudioOutputDeviceNames() => AudioOutput.DeviceNames;
    }
}
