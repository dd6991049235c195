// Stand-in for LandeTor, the native library the module linked and that can't be had: opaque
// mirrors of the types that the module's signatures name.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LandeTor.Mathematics
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ExponentialIndex { }
}

namespace LandeTor.Audio
{
    [StructLayout(LayoutKind.Sequential, Size = 3)]
    [NativeCppClass]
    internal struct Monaural24BitSample { }
}
