/*
 * Declares fixed-size value types with no fields, so managed code can allocate, hold and step
 * pointers over native objects without seeing their layout. Each StructLayout Size sets the byte
 * count that sizeof reports and that pointer arithmetic moves by. NativeCppClass marks each type
 * as a native C++ class for the runtime. The types share no state and need no call order. Their
 * one rule is that each Size must equal the native object's size, because allocations and array
 * walks elsewhere rely on sizeof.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Native
{
    // Opaque mirrors of native types that the module's signatures name; no job reads their fields.
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct ChannelList { }
    /// <summary>
    /// With no fields, Size alone sets the extent, so adding 1 to a Husk24 pointer moves exactly 24
    /// bytes. If a Size stops matching the native object, any buffer allocated with sizeof is too
    /// small or too large, and any walk over an array of these lands between elements.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Husk24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Pack24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Capsule24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Bundle24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Casing24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Shell24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Sheath24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Jacket24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Wrap24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Frame24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Sleeve24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Pail24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Canister24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Tin24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Hull24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Reel24 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct Barrel24 { }
    /// <summary>
    /// Locker64 takes 64 bytes, so a block allocated as sizeof(Locker64) is 64 bytes long, and
    /// consecutive elements in an array of them sit 64 bytes apart.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [NativeCppClass]
    internal struct Locker64 { }
    /// <summary>
    /// Eight bytes each from here on. A pointer to one of these advances 8 bytes per element, and
    /// copying a value copies those 8 bytes as they stand.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Key8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Slot8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Gauge8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Flag8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Bit8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Marker8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Tag8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Stamp8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Mark8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Link8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Knot8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Pointer8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Hook8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Lamp8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Cursor8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Beacon8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Anchor8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Span8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Latch8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Ticket8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Node8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Lever8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Rotor8 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct Valve8 { }
    /// <summary>
    /// TextHandle has no fields either, so managed code can reach its bytes only by passing its
    /// address on or by casting the pointer to another type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct TextHandle { }
    /// <summary>
    /// The short-named mirrors follow the same pattern, and only their sizes are given here: gw and
    /// eo are 24 bytes, ga is 64, bm and bn are 32, and the rest are 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct gw { }
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [NativeCppClass]
    internal struct ga { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ff { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct fg { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct fh { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct er { }
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal struct eo { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ep { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct ee { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct cp { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct bk { }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct bl { }
    /// <summary>
    /// bm's 32 bytes come from its own Size alone. The nested _Bxty is a type declaration, not a
    /// field, so it adds nothing to bm's layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal struct bm
    {
        /// <summary>
        /// The nested type is named bm._Bxty and is a separate 16-byte type. bn declares its own
        /// _Bxty, so pointers to the two don't convert into each other without a cast.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        [NativeCppClass]
        internal struct _Bxty { }
    }
    /// <summary>
    /// bn repeats bm's shape, 32 bytes with a nested 16-byte _Bxty, but it is a distinct type, so a
    /// bm* and a bn* are not interchangeable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal struct bn
    {
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        [NativeCppClass]
        internal struct _Bxty { }
    }
}
