/*
 * Declares fixed-size native layouts for the data model and its parts: 208 bytes for the model, 20
 * per index, 28 for the header and for each multisample, 92 per sample and 112 for the exception.
 * Managed code never reads their fields; it only passes pointers to them to NativeMethods.
 */
using std;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brilelix.Core {
    [StructLayout(LayoutKind.Sequential, Size = 208)]
    [NativeCppClass]
    public struct DataModel {
        [StructLayout(LayoutKind.Sequential, Size = 20)]
        [CLSCompliant(false)]
        [NativeCppClass]
        public struct Index {
        }

        [StructLayout(LayoutKind.Sequential, Size = 28)]
        [CLSCompliant(false)]
        [NativeCppClass]
        public struct MetaImageHeader {
        }

        [StructLayout(LayoutKind.Sequential, Size = 112)]
        [CLSCompliant(false)]
        [NativeCppClass]
        [UnsafeValueType]
        public struct ModelException {
        }

        [StructLayout(LayoutKind.Sequential, Size = 28)]
        [CLSCompliant(false)]
        [NativeCppClass]
        [UnsafeValueType]
        public struct Multisample {
        }

        [StructLayout(LayoutKind.Sequential, Size = 92)]
        [CLSCompliant(false)]
        [NativeCppClass]
        [UnsafeValueType]
        public struct Sample {
        }
    }
}
