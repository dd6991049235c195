// Stand-in for LandeTor's audio output, a sound device that can't be had here: it keeps the
// device list, the selected device, whether output is active, and the sample being played with
// its range and position. It makes no sound, so the position stays where playback started.
using System.Runtime.InteropServices;

namespace LandeTor.Audio
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct AudioOutput
    {
        internal static readonly string[] DeviceNames = { "Default output (stand-in, silent)" };

        public int SelectedDevice;
        public bool IsActive;
        public int SampleId;
        public uint StartAddress;
        public uint EndAddress;
        public uint Position;

        internal void Play(int sampleId, uint startAddress, uint endAddress)
        {
            SampleId = sampleId;
            StartAddress = startAddress;
            EndAddress = endAddress;
            Position = startAddress;
            IsActive = true;
        }

        internal void Stop()
        {
            IsActive = false;
            SampleId = -1;
        }
    }
}
