/*
 * Opaque 16-byte layout of a native standard library error condition, internal here.
 */
using LandeTor.Core;
using Brilelix.Core;
using std;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct error_condition {
    }
}
