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
    internal unsafe struct WideString
    {
        public char* Chars;
        public long Length;

        internal static WideString* From(string text)
        {
            WideString* result = (WideString*)Module1.@new((ulong)sizeof(WideString));
            result->Length = text.Length;
            result->Chars = (char*)Module1.@new((ulong)(2 * text.Length + 2));
            fixed (char* source = text)
            {
                Buffer.MemoryCopy(source, result->Chars, 2 * text.Length + 2, 2 * text.Length + 2);
            }
            return result;
        }

        internal static string Read(WideString* text)
        {
            return new string(text->Chars, 0, (int)text->Length);
        }

        internal static void Delete(WideString* text)
        {
            Module1.delete(text->Chars);
            Module1.delete(text, (ulong)sizeof(WideString));
        }
    }

    /// <summary>
    /// The handles of the image's lists: the first 8 bytes hold the record's pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct MultisampleHandle { public KromeSampleImage.Multisample* Record; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct IndexHandle { public KromeSampleImage.Index* Record; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal unsafe struct SampleHandle { public KromeSampleImage.Sample* Record; }

    /// <summary>
    /// Vectors of handle pointers: First … Last hold the items, End closes the storage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct MultisampleList { public MultisampleHandle** First; public MultisampleHandle** Last; public MultisampleHandle** End; }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct IndexList { public IndexHandle** First; public IndexHandle** Last; public IndexHandle** End; }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct SampleList { public SampleHandle** First; public SampleHandle** Last; public SampleHandle** End; }

    /// <summary>
    /// A check list: one flag an item.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal unsafe struct CheckList { public bool* First; public bool* Last; public bool* End; }
}
