/*
 * Opaque 8-byte layout of the native standard library's system error category.
 */
using LandeTor.Core;
using Brilelix.Core;
using std;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct _System_error_category {
    }
}
