/*
 * Opaque 8-byte layout of the native standard library's generic error category.
 */
using LandeTor.Core;
using Brilelix.Core;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct _Generic_error_category {
    }
}
