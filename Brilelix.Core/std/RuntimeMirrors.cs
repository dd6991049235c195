/*
 * Declares empty structs for C and C++ runtime types, so managed signatures can name them. Each
 * struct has no members, only the byte size in its layout, and NativeCppClass marks it as a native
 * C++ type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Opaque mirrors of the C and C++ runtime types that the module's signatures name.
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct __std_exception_data { }
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct _s__ThrowInfo { }
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS { }

namespace std
{
    /// <summary>
    /// Size 1 matches the one byte that C++ gives an empty class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _General_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Any_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct allocator { }
}
