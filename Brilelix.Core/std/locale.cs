/*
 * Opaque 8-byte layout of the native standard locale, with its nested 8-byte id type, which the
 * standard library uses to identify locale facets.
 */
using LandeTor.Core;
using Brilelix.Core;
using std;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct locale {
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [CLSCompliant(false)]
        [NativeCppClass]
        public struct id {
        }
    }
}
