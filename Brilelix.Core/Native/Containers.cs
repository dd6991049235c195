using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Brilelix.Core.DataModels;

namespace Native
{
    /// <summary>
    /// A wide string: UTF-16 characters and their count, in one native block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal unsafe struct Bay32
    {
        public char* Chars;
        public long Length;

        internal static Bay32* From(string text)
        {
            Bay32* result = (Bay32*)Module1.@new(32);
            result->Length = text.Length;
            result->Chars = (char*)Module1.@new((ulong)(2 * text.Length + 2));
            fixed (char* source = text)
            {
                Buffer.MemoryCopy(source, result->Chars, 2 * text.Length + 2, 2 * text.Length + 2);
            }
            return result;
        }

        internal static string Read(Bay32* text)
        {
            return new string(text->Chars, 0, (int)text->Length);
        }

        internal static void Delete(Bay32* text)
        {
            Module1.delete(text->Chars);
            Module1.delete(text, 32);
        }
    }

    /// <summary>
    /// The handles of the image's lists: the first 8 bytes hold the record's pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct Pod16 { public KromeSampleImage.Multisample* Record; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct Cask16 { public KromeSampleImage.Index* Record; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct Cell16 { public KromeSampleImage.Sample* Record; }

    /// <summary>
    /// Vectors of handle pointers: First … Last hold the items, End closes the storage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct Bolt24 { public Pod16** First; public Pod16** Last; public Pod16** End; }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct Bale24 { public Cask16** First; public Cask16** Last; public Cask16** End; }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct Spool24 { public Cell16** First; public Cell16** Last; public Cell16** End; }

    /// <summary>
    /// A check list: one flag an item.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal unsafe struct Hold32 { public bool* First; public bool* Last; public bool* End; }
}
