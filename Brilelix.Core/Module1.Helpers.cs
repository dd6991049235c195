using System;
using LandeTor.Audio;
using Native;
using std;

/// <summary>
/// The container helpers that the module's destroy, copy and conversion methods call.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// Frees a vector's storage, whose first 8 bytes point at it, and leaves it empty.
    /// </summary>
    internal unsafe static void FreeVector(void* vector)
    {
        void** pointers = (void**)vector;
        if (pointers[0] != null)
        {
            delete(pointers[0]);
        }
        pointers[0] = pointers[1] = pointers[2] = null;
    }

    /// <summary>
    /// Frees count × size bytes at an address.
    /// </summary>
    internal unsafe static void Deallocate(long address, ulong count, ulong size)
    {
        delete((void*)address, count * size);
    }

    /// <summary>
    /// Reads a signed 24-bit little-endian value.
    /// </summary>
    internal unsafe static int ReadInt24(Monaural24BitSample* source)
    {
        byte* bytes = (byte*)source;
        return (bytes[0] | (bytes[1] << 8) | (bytes[2] << 16)) << 8 >> 8;
    }

    /// <summary>
    /// Copies the range First … Last to Dest and returns the end of the copy.
    /// </summary>
    internal unsafe static SampleHandle* CopyRange(SampleHandle* first, SampleHandle* last, SampleHandle* dest, allocator* allocator, _General_ptr_iterator_tag tag1, _Any_tag tag2)
    {
        long size = (byte*)last - (byte*)first;
        Buffer.MemoryCopy(first, dest, size, size);
        return (SampleHandle*)((byte*)dest + size);
    }
}
