/*
 * Lays out the sample image and the program state as fixed-offset unmanaged structs, so Module1
 * can reach every part of them through raw pointers. The image holds META.IMG's header, three
 * lists of record handles filled in header order, and the words of SAMPLE.IMG. Each record struct
 * is packed to the exact byte size it takes in META.IMG, so loading and saving copy records as raw
 * bytes and never field by field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LandeTor.Audio;
using Native;

namespace Brilelix.Core.DataModels
{
    /// <summary>
    /// The sample image: META.IMG's header and lists, then SAMPLE.IMG's words.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 160)]
    [NativeCppClass]
    public unsafe struct KromeSampleImage
    {
        [FieldOffset(0)] internal MetaImageHeader Header;
        /// <summary>
        /// Each list is 24 bytes, so the three sit back to back at 32, 56 and 80, with Words
        /// following at 104.
        /// </summary>
        [FieldOffset(32)] internal MultisampleList Multisamples;
        [FieldOffset(56)] internal IndexList Indices;
        [FieldOffset(80)] internal SampleList Samples;
        /// <summary>
        /// Holds WordCount 16-bit words plus two spare bytes, and is null once ClearImage has
        /// zeroed the image.
        /// </summary>
        [FieldOffset(104)] internal short* Words;
        [FieldOffset(112)] internal uint WordCount;

        /// <summary>
        /// Size pads the five uints to 28 bytes. LoadImage copies all 28 and SaveImage writes all
        /// 28, so the padding bytes survive a load and save.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 28)]
        [NativeCppClass]
        public struct MetaImageHeader
        {
            public uint Unknown1, MultisampleCount, Unknown2, IndexCount, SampleCount;
        }

        /// <summary>
        /// Only the first six bytes are named. The other 22 of the 28 are carried unchanged through
        /// load, save and copies, and AddMultisample leaves them zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 28)]
        [NativeCppClass]
        public struct Multisample
        {
            /// <summary>
            /// StartIndex and IndexCount mark this multisample's run in the index list.
            /// </summary>
            public ushort StartIndex, IndexCount, OffsetCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        [NativeCppClass]
        public struct Index
        {
            /// <summary>
            /// A negative value means no sample. Validate accepts -1 or a position in the sample
            /// list.
            /// </summary>
            public short SampleId;
            public byte Bank, TopKey, OriginalKey, ConstantPitch;
            public short Pitch;
            public byte Level, Unknown1, Unknown2, FilterCutoff, FilterResonance, FadeInTime, Unknown3, LevelBoost, LowBoost;
            public sbyte EqLow, EqMid, EqHigh;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 92)]
        [NativeCppClass]
        public struct Sample
        {
            public short Pitch;
            public sbyte LoopTune;
            public byte Unknown1, Reverse, Unknown2, OneShot, Boost12dB, Unknown3;
            public sbyte EqLow, EqHigh;
            public byte Pad;
            /// <summary>
            /// Addresses count 16-bit words in SAMPLE.IMG, not bytes.
            /// </summary>
            public uint StartAddress, EndAddress, LoopAddress, Offset1Address, Unknown4, Unknown5;
            public uint Offset2Address, Offset3Address, Offset4Address, Offset5Address, Offset6Address, Offset7Address, Offset8Address;
            public uint BufferAddress, BufferSize;
            public fixed byte Name[16];
        }
    }

    /// <summary>
    /// The program's state: the image first (Module1's forwarding methods cast the model to it),
    /// then playback and the audio output stand-in.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 344)]
    [NativeCppClass]
    internal unsafe struct MainDataModel
    {
        [FieldOffset(0)] public KromeSampleImage Image;
        [FieldOffset(160)] public bool IsSamplePlaybackEnabled;
        [FieldOffset(161)] public bool IsAutoNormalizationEnabled;
        [FieldOffset(164)] public int PlaybackSampleId;
        [FieldOffset(168)] internal uint PlaybackStartAddress;
        [FieldOffset(172)] internal uint PlaybackEndAddress;
        [FieldOffset(176)] public AudioOutput Output;
    }

    /// <summary>
    /// The channels of an emphasis filter response, each starting with its text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct EmphasisFilterDataModel
    {
        public Channel* First, Last, End;

        [StructLayout(LayoutKind.Sequential, Size = 32)]
        [NativeCppClass]
        internal struct Channel { public WideString Text; }
    }
}
