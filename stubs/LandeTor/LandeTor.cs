// Stand-in for LandeTor, the native library the module linked and that can't be had: opaque
// mirrors of the types that the module's signatures name.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LandeTor.Core
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct Stream
    {
        internal enum Mode { Read, Write }
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct FileStream { }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    internal struct Exception { }

    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [NativeCppClass]
    internal struct ComException { }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    internal struct OutOfRangeException { }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct CriticalSection
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [NativeCppClass]
        internal struct AutoLock { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct ComInitializer { }
}

namespace LandeTor.Multimedia
{
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [NativeCppClass]
    internal struct RiffStream
    {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [NativeCppClass]
        internal struct Chunk { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 136)]
    [NativeCppClass]
    internal struct WaveStream
    {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [NativeCppClass]
        internal struct DataChunk { }

        [StructLayout(LayoutKind.Sequential, Size = 48)]
        [NativeCppClass]
        internal struct FormatChunk { }

        [StructLayout(LayoutKind.Sequential, Size = 32)]
        [NativeCppClass]
        internal struct FactChunk { }
    }
}

namespace LandeTor.Mathematics
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ExponentialIndex { }
}

namespace LandeTor.Audio
{
    internal enum AudioSampleType { Integer8, Integer16, Integer24, Integer32, Float32 }

    [StructLayout(LayoutKind.Sequential, Size = 3)]
    [NativeCppClass]
    internal struct Monaural24BitSample { }
}
