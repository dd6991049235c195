/*
 * Edits a sample image kept in unmanaged memory: it loads and saves the META.IMG and SAMPLE.IMG
 * pair, imports from another image, and adds, removes, moves and duplicates multisamples, indices
 * and samples. Every list is a growable vector of handle pointers whose records never move, so a
 * record pointer fetched before an Insert or Take stays valid while positions shift around it.
 * Each multisample owns a contiguous run of the index list, and UpdateMultisampleIndexes restores
 * the back-to-back order after a run changes length. Indices name samples by list position, so
 * sample edits renumber them through RenumberSampleIds. Edits end with UpdateHeader so that the
 * header counts match the lists before a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Brilelix.Core.DataModels;
using Native;
using Image = Brilelix.Core.DataModels.KromeSampleImage;

/// <summary>
/// The sample image's operations, which the forwarding methods call, and the record accessors
/// that the view models read.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// This is the largest word count that SetWords accepts.
    /// </summary>
    internal const uint AddressLimit = 0xFFFFFB;

    #region Handle vectors

    // Each list is a {First, Last, End} vector of handle pointers; a handle's first 8 bytes hold
    // its record, which is allocated with it and never moves.

    internal unsafe static int Count(void* vector) => (int)(((void***)vector)[1] - ((void***)vector)[0]);

    /// <summary>
    /// Expects position in 0 … Count - 1 and reads the handle array through First.
    /// </summary>
    internal unsafe static void* At(void* vector, int position) => (*(void***)vector)[position];

    /// <summary>
    /// Follows the handle's first pointer to its record, which NewHandle placed 16 bytes into the
    /// same block.
    /// </summary>
    internal unsafe static void* Record(void* vector, int position) => *(void**)At(vector, position);

    /// <summary>
    /// The id is a list position, so the record an id returns changes after a move or removal ahead
    /// of it.
    /// </summary>
    internal unsafe static Image.Multisample* MultisampleAt(Image* image, int id) => (Image.Multisample*)Record(&image->Multisamples, id);

    internal unsafe static Image.Index* IndexAt(Image* image, int id) => (Image.Index*)Record(&image->Indices, id);

    internal unsafe static Image.Sample* SampleAt(Image* image, int id) => (Image.Sample*)Record(&image->Samples, id);

    /// <summary>
    /// Position may run from 0 to Count, and Count appends. Handles from position onwards move up
    /// one slot.
    /// </summary>
    private unsafe static void Insert(void* vector, int position, void* handle)
    {
        void*** v = (void***)vector;
        int count = Count(vector);
        if (v[1] == v[2])
        {
            // The array grows only when Last reaches End. For example, a full vector of 8 handles
            // grows to 16 slots, and an empty one starts with 8.
            int capacity = Math.Max(8, 2 * count);
            void** storage = (void**)@new((ulong)(8 * capacity));
            if (count != 0)
            {
                Buffer.MemoryCopy(v[0], storage, 8L * count, 8L * count);
            }
            FreeVector(vector);
            // The three pointers are set after FreeVector, so from here they describe only the new
            // storage.
            v[0] = storage;
            v[1] = storage + count;
            v[2] = storage + capacity;
        }
        // The shift runs from the end downwards, so each slot is read before it is overwritten.
        for (int i = count; position < i; i--)
        {
            v[0][i] = v[0][i - 1];
        }
        v[0][position] = handle;
        v[1]++;
    }

    /// <summary>
    /// Takes the handle out of the list and returns it; the caller frees or reinserts it.
    /// </summary>
    private unsafe static void* Take(void* vector, int position)
    {
        void*** v = (void***)vector;
        void* handle = v[0][position];
        // The following handles move down one slot. Count still gives the old count here, because
        // Last drops only afterwards.
        for (int i = position + 1; i < Count(vector); i++)
        {
            v[0][i - 1] = v[0][i];
        }
        v[1]--;
        return handle;
    }

    /// <summary>
    /// Position counts in the list after the handle is taken out. For example, moving 1 to 3 in A B
    /// C D E gives A C D B E.
    /// </summary>
    private unsafe static void Move(void* vector, int id, int position)
    {
        Insert(vector, position, Take(vector, id));
    }

    /// <summary>
    /// Allocates a 16-byte handle and its record together; the record is a copy of source, or
    /// zero.
    /// </summary>
    private unsafe static void* NewHandle(int size, void* source)
    {
        // The handle and its record share one allocation: bytes 0–7 point to the record at byte
        // 16, so the record's address never changes while the handle lives.
        byte* block = (byte*)@new((ulong)(16 + size));
        // Zeroing the block leaves bytes 8–15 zero, and also the whole record when source is null.
        Clear(block, 16 + size);
        *(byte**)block = block + 16;
        if (source != null)
        {
            Buffer.MemoryCopy(source, block + 16, size, size);
        }
        return block;
    }

    internal unsafe static void Clear(void* block, int size)
    {
        for (int i = 0; i < size; i++)
        {
            ((byte*)block)[i] = 0;
        }
    }

    /// <summary>
    /// Copies count items of T from unmanaged memory into a new managed array. A count of 0 gives
    /// an empty array.
    /// </summary>
    private unsafe static T[] ToArray<T>(void* block, int count) where T : unmanaged
    {
        var items = new T[count];
        fixed (T* target = items)
        {
            Buffer.MemoryCopy(block, target, (long)count * sizeof(T), (long)count * sizeof(T));
        }
        return items;
    }

    /// <summary>
    /// Deletes each handle block and then the handle array. ClearImage zeroes the image right after
    /// this, so its three vectors end up empty.
    /// </summary>
    private unsafe static void FreeHandles(void* vector)
    {
        for (int i = 0; i < Count(vector); i++)
        {
            delete(At(vector, i), 16);
        }
        FreeVector(vector);
    }

    #endregion

    #region The image's operations

    internal unsafe static MultisampleList* GetMultisampleList(Image* image) => &image->Multisamples;

    internal unsafe static IndexList* GetIndexList(Image* image) => &image->Indices;

    internal unsafe static SampleList* GetSampleList(Image* image) => &image->Samples;

    /// <summary>
    /// The word at an address as a double in -1 … 1; an address outside SAMPLE.IMG reads 0.
    /// </summary>
    internal unsafe static double GetValueAt(Image* image, int address)
    {
        // For example, the word -16384 reads -0.5 and 32767 reads about 0.99997, while addresses
        // -1 and WordCount both read 0.
        return 0 <= address && address < image->WordCount ? image->Words[address] / 32768.0 : 0.0;
    }

    internal unsafe static uint GetImageSize(Image* image) => image->WordCount;

    /// <summary>
    /// Afterwards every list is empty, Words is null and WordCount is 0, because the last step
    /// zeroes the whole struct.
    /// </summary>
    internal unsafe static void ClearImage(Image* image)
    {
        FreeHandles(&image->Multisamples);
        FreeHandles(&image->Indices);
        FreeHandles(&image->Samples);
        if (image->Words != null)
        {
            delete(image->Words);
        }
        Clear(image, sizeof(Image));
    }

    internal unsafe static void LoadImage(Image* image, WideString* path)
    {
        string folder = WideString.Read(path);
        byte[] meta = ReadImageFile(folder, "META.IMG");
        byte[] words = ReadImageFile(folder, "SAMPLE.IMG");
        // Both files are read in full before the image is touched, so a missing file or a short
        // header leaves the current image as it was.
        if (meta.Length < sizeof(Image.MetaImageHeader))
        {
            throw new InvalidDataException("META.IMG is too short to hold its header.");
        }
        // From here on the old image is gone. Each later failure clears the image again before
        // throwing, so a failed load leaves it empty rather than half read.
        ClearImage(image);
        fixed (byte* data = meta)
        {
            image->Header = *(Image.MetaImageHeader*)data;
            // The counts are widened to long so that a uint count times a record size fits. For
            // example, counts 2, 10 and 5 need 28 + 2·28 + 10·20 + 5·92 = 744 bytes.
            long size = sizeof(Image.MetaImageHeader) + (long)image->Header.MultisampleCount * sizeof(Image.Multisample)
                + (long)image->Header.IndexCount * sizeof(Image.Index) + (long)image->Header.SampleCount * sizeof(Image.Sample);
            if (meta.Length < size)
            {
                ClearImage(image);
                throw new InvalidDataException("META.IMG is too short: its header counts need " + size + " bytes, the file holds " + meta.Length + ".");
            }
            // The records follow the header back to back: multisamples, then indices, then
            // samples. Each ReadRecords call returns the address where the next list starts.
            byte* record = data + sizeof(Image.MetaImageHeader);
            record = ReadRecords(&image->Multisamples, record, image->Header.MultisampleCount, sizeof(Image.Multisample));
            record = ReadRecords(&image->Indices, record, image->Header.IndexCount, sizeof(Image.Index));
            ReadRecords(&image->Samples, record, image->Header.SampleCount, sizeof(Image.Sample));
        }
        // An odd trailing byte is copied into the buffer but is not counted as a word.
        image->WordCount = (uint)(words.Length / 2);
        image->Words = (short*)@new((ulong)words.Length + 2);
        fixed (byte* data = words)
        {
            Buffer.MemoryCopy(data, image->Words, words.Length, words.Length);
        }
        // Validation runs only when IsValidationCheckEnabled returns true. Without it,
        // out-of-range references load as they are.
        if (IsValidationCheckEnabled())
        {
            string error = Validate(image);
            if (error != null)
            {
                ClearImage(image);
                throw new InvalidDataException(error);
            }
        }
    }

    /// <summary>
    /// Existence is checked first, so a missing file throws FileNotFoundException naming both the
    /// file and the folder.
    /// </summary>
    private static byte[] ReadImageFile(string folder, string name)
    {
        string path = Path.Combine(folder, name);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(name + " is missing in " + folder + ".", path);
        }
        return File.ReadAllBytes(path);
    }

    /// <summary>
    /// Copies count records of size bytes each into new handles in file order, and returns the
    /// address just past the last record. Inserting at i appends only because LoadImage has just
    /// emptied the list.
    /// </summary>
    private unsafe static byte* ReadRecords(void* vector, byte* record, uint count, int size)
    {
        for (int i = 0; i < count; i++, record += size)
        {
            Insert(vector, i, NewHandle(size, record));
        }
        return record;
    }

    /// <summary>
    /// Returns what points outside its list, or null.
    /// </summary>
    private unsafe static string Validate(Image* image)
    {
        // The checks run list by list and stop at the first problem. For example, with 10 indices,
        // a multisample with StartIndex 8 and IndexCount 3 ends at 11 and fails.
        for (int i = 0; i < Count(&image->Multisamples); i++)
        {
            Image.Multisample* multisample = MultisampleAt(image, i);
            if (Count(&image->Indices) < multisample->StartIndex + multisample->IndexCount)
            {
                return "Multisample " + i + " points outside the index list.";
            }
        }
        for (int i = 0; i < Count(&image->Indices); i++)
        {
            int sampleId = IndexAt(image, i)->SampleId;
            if (sampleId < -1 || Count(&image->Samples) <= sampleId)
            {
                return "Index " + i + " names sample " + sampleId + ", past the end of the sample list.";
            }
        }
        for (int i = 0; i < Count(&image->Samples); i++)
        {
            Image.Sample* sample = SampleAt(image, i);
            // EndAddress may equal WordCount, because a sample's words run up to but not including
            // EndAddress, which is how Export counts them.
            if (sample->EndAddress < sample->StartAddress || image->WordCount < sample->EndAddress)
            {
                return "Sample " + i + " points outside SAMPLE.IMG.";
            }
        }
        return null;
    }

    internal unsafe static void SaveImage(Image* image, WideString* path)
    {
        string folder = WideString.Read(path);
        // The counts are refreshed first so that META.IMG's header matches the records written
        // after it. Both files are overwritten, META.IMG first.
        UpdateHeader(image);
        using (var meta = new BinaryWriter(File.Create(Path.Combine(folder, "META.IMG"))))
        {
            WriteRecord(meta, &image->Header, sizeof(Image.MetaImageHeader));
            WriteRecords(meta, &image->Multisamples, sizeof(Image.Multisample));
            WriteRecords(meta, &image->Indices, sizeof(Image.Index));
            WriteRecords(meta, &image->Samples, sizeof(Image.Sample));
        }
        using (var words = File.Create(Path.Combine(folder, "SAMPLE.IMG")))
        {
            // Writes exactly 2·WordCount bytes, so an odd trailing byte kept by LoadImage is
            // dropped here.
            words.Write(ToArray<byte>(image->Words, 2 * (int)image->WordCount), 0, 2 * (int)image->WordCount);
        }
    }

    private unsafe static void WriteRecords(BinaryWriter writer, void* vector, int size)
    {
        for (int i = 0; i < Count(vector); i++)
        {
            WriteRecord(writer, Record(vector, i), size);
        }
    }

    /// <summary>
    /// Writes the record's raw bytes, padding included, as many as sizeof reports.
    /// </summary>
    private unsafe static void WriteRecord(BinaryWriter writer, void* record, int size)
    {
        writer.Write(ToArray<byte>(record, size));
    }

    /// <summary>
    /// The header's counts follow the lists.
    /// </summary>
    internal unsafe static void UpdateHeader(Image* image)
    {
        image->Header.MultisampleCount = (uint)Count(&image->Multisamples);
        image->Header.IndexCount = (uint)Count(&image->Indices);
        image->Header.SampleCount = (uint)Count(&image->Samples);
    }

    /// <summary>
    /// Appends the checked multisamples and samples of another image, with their indices and
    /// words; StartIndex, SampleId and addresses are renumbered for this image.
    /// </summary>
    internal unsafe static void ImportImage(Image* image, Image* source, CheckList* multisampleCheckList, CheckList* sampleCheckList)
    {
        // sampleIds maps each source sample position to its new position here, or to -1 when its
        // check flag is off. Checked samples are appended in source order. For example, with 5
        // samples here and flags off, on, on, the new ids are -1, 5, 6.
        var sampleIds = new int[Count(&source->Samples)];
        int sampleId = Count(&image->Samples);
        for (int i = 0; i < sampleIds.Length; i++)
        {
            sampleIds[i] = -1;
            if (sampleCheckList->First[i])
            {
                sampleIds[i] = sampleId;
                Insert(&image->Samples, sampleId++, NewHandle(sizeof(Image.Sample), SampleAt(source, i)));
            }
        }
        // The words are copied while the new samples still hold source addresses, and CopyWords
        // then rebases them.
        CopyWords(image, source, sampleIds);
        for (int i = 0; i < Count(&source->Multisamples); i++)
        {
            if (multisampleCheckList->First[i])
            {
                Image.Multisample* multisample = MultisampleAt(source, i);
                // The run goes to the end of the index list, matching the multisample that is
                // appended after the last one, so the runs stay in multisample order.
                int startIndex = Count(&image->Indices);
                for (int j = 0; j < multisample->IndexCount; j++)
                {
                    void* handle = NewHandle(sizeof(Image.Index), IndexAt(source, multisample->StartIndex + j));
                    Image.Index* index = *(Image.Index**)handle;
                    // An index naming an unchecked sample gets -1, so it never points at a sample
                    // that was left out.
                    index->SampleId = (short)(index->SampleId < 0 ? -1 : sampleIds[index->SampleId]);
                    Insert(&image->Indices, startIndex + j, handle);
                }
                // The copy keeps IndexCount and the rest of the record, and only StartIndex is set
                // for its new run.
                void* copy = NewHandle(sizeof(Image.Multisample), multisample);
                (*(Image.Multisample**)copy)->StartIndex = (ushort)startIndex;
                Insert(&image->Multisamples, Count(&image->Multisamples), copy);
            }
        }
        UpdateHeader(image);
    }

    /// <summary>
    /// Appends the words of each source sample that sampleIds maps to a sample of this image,
    /// and points that sample at them.
    /// </summary>
    private unsafe static void CopyWords(Image* image, Image* source, int[] sampleIds)
    {
        // Keyed by the (first, last) range in source addresses, so samples with identical ranges
        // share one copy of their words.
        var ranges = new Dictionary<(uint, uint), uint>();
        // Starts from this image's words so that the copies are appended after them.
        var words = new List<short>(ToArray<short>(image->Words, (int)image->WordCount));
        for (int i = 0; i < sampleIds.Length; i++)
        {
            if (sampleIds[i] < 0)
            {
                continue;
            }
            // This reads the copy in this image, which still holds source addresses until Rebase
            // runs.
            Image.Sample* sample = SampleAt(image, sampleIds[i]);
            (uint first, uint last) = UsedRange(sample);
            if (!ranges.TryGetValue((first, last), out uint address))
            {
                ranges[(first, last)] = address = (uint)words.Count;
                for (uint word = first; word < last; word++)
                {
                    // Words past the end of the source read as 0, so a range reaching past
                    // SAMPLE.IMG is padded.
                    words.Add(word < source->WordCount ? source->Words[word] : (short)0);
                }
            }
            // For example, the range 90 … 300 appended at 1000 gives an offset of 910, so
            // StartAddress 100 becomes 1010, still 10 words into the copy.
            Rebase(sample, address - first);
        }
        SetWords(image, words.ToArray());
    }

    /// <summary>
    /// The words a sample uses: its buffer, widened to its start and end.
    /// </summary>
    private unsafe static (uint, uint) UsedRange(Image.Sample* sample)
    {
        // With BufferSize 0 the buffer address doesn't lower the start. For example, Start 100,
        // End 300, BufferAddress 90 and BufferSize 50 give 90 … 300.
        uint first = Math.Min(sample->StartAddress, sample->BufferSize != 0 ? sample->BufferAddress : sample->StartAddress);
        uint last = Math.Max(sample->EndAddress, sample->BufferAddress + sample->BufferSize);
        return (first, last);
    }

    /// <summary>
    /// Moves every address of a sample by offset (modulo 2^32, so a move down works too).
    /// </summary>
    private unsafe static void Rebase(Image.Sample* sample, uint offset)
    {
        // For example, an offset of 4294967196 moves every address down by 100. BufferSize is a
        // length, so it is left alone.
        sample->StartAddress += offset;
        sample->EndAddress += offset;
        sample->LoopAddress += offset;
        sample->Offset1Address += offset;
        sample->Offset2Address += offset;
        sample->Offset3Address += offset;
        sample->Offset4Address += offset;
        sample->Offset5Address += offset;
        sample->Offset6Address += offset;
        sample->Offset7Address += offset;
        sample->Offset8Address += offset;
        sample->BufferAddress += offset;
    }

    internal unsafe static void SetWords(Image* image, short[] words)
    {
        // The limit is checked before the old words are freed, so a failure leaves the image's
        // words unchanged.
        if (AddressLimit < words.Length)
        {
            throw new InvalidOperationException("The sample data would pass the address limit " + AddressLimit + ".");
        }
        if (image->Words != null)
        {
            delete(image->Words);
        }
        // The two spare bytes match what LoadImage allocates, and they give an empty array a
        // two-byte block.
        image->Words = (short*)@new((ulong)(2 * words.Length + 2));
        Marshal.Copy(words, 0, new IntPtr(image->Words), words.Length);
        image->WordCount = (uint)words.Length;
    }

    /// <summary>
    /// Appends a copy of the record as the last sample.
    /// </summary>
    internal unsafe static void AddSample(Image* image, Image.Sample* sample)
    {
        // The record is copied into a new handle, so the caller's record may be a local.
        Insert(&image->Samples, Count(&image->Samples), NewHandle(sizeof(Image.Sample), sample));
        UpdateHeader(image);
    }

    /// <summary>
    /// Inserts an empty multisample at a position from 0 to Count. It starts where the multisample
    /// it displaces started, or at the end of the index list when appended, so with IndexCount 0 no
    /// other run moves.
    /// </summary>
    internal unsafe static void AddMultisample(Image* image, int multisamplePosition)
    {
        void* handle = NewHandle(sizeof(Image.Multisample), null);
        (*(Image.Multisample**)handle)->StartIndex = (ushort)(multisamplePosition < Count(&image->Multisamples)
            ? MultisampleAt(image, multisamplePosition)->StartIndex : Count(&image->Indices));
        Insert(&image->Multisamples, multisamplePosition, handle);
        UpdateHeader(image);
    }

    internal unsafe static void RemoveMultisample(Image* image, int multisampleId)
    {
        Image.Multisample* multisample = MultisampleAt(image, multisampleId);
        // The run is taken from its last index down, so the positions still to be taken don't
        // shift.
        for (int i = multisample->IndexCount - 1; 0 <= i; i--)
        {
            delete(Take(&image->Indices, multisample->StartIndex + i), 16);
        }
        // With the count zeroed, UpdateMultisampleIndexes pulls every later run down by the
        // removed length. Taking out the now empty multisample then leaves those starts correct.
        multisample->IndexCount = 0;
        UpdateMultisampleIndexes(image, multisampleId);
        delete(Take(&image->Multisamples, multisampleId), 16);
        UpdateHeader(image);
    }

    /// <summary>
    /// Moves a multisample with its run of indices, so the runs stay in multisample order.
    /// </summary>
    internal unsafe static void MoveMultisample(Image* image, int multisampleId, int multisamplePosition)
    {
        Image.Multisample* multisample = MultisampleAt(image, multisampleId);
        int count = multisample->IndexCount;
        var run = new void*[count];
        for (int i = count - 1; 0 <= i; i--)
        {
            // Taking the run backwards keeps the positions valid, and run[i] still holds the
            // indices in their original order.
            run[i] = Take(&image->Indices, multisample->StartIndex + i);
        }
        multisample->IndexCount = 0;
        UpdateMultisampleIndexes(image, multisampleId);
        // The record pointer stays valid through Move, because only handle pointers shift. For
        // example, with A 0–1, B 2–4 and C 5, moving A to 2 drops B and C to 0 and 3, then A
        // starts at 3 + 1 = 4.
        Move(&image->Multisamples, multisampleId, multisamplePosition);
        // The multisample starts where its new predecessor ends, or at 0 when it comes first.
        multisample->StartIndex = (ushort)(multisamplePosition == 0 ? 0
            : MultisampleAt(image, multisamplePosition - 1)->StartIndex + MultisampleAt(image, multisamplePosition - 1)->IndexCount);
        for (int i = 0; i < count; i++)
        {
            Insert(&image->Indices, multisample->StartIndex + i, run[i]);
        }
        multisample->IndexCount = (ushort)count;
        // Restoring the count and updating from the new position moves every later run up past the
        // reinserted one.
        UpdateMultisampleIndexes(image, multisamplePosition);
    }

    internal unsafe static void DuplicateMultisample(Image* image, int multisampleId, int multisamplePosition)
    {
        Image.Multisample* source = MultisampleAt(image, multisampleId);
        void* handle = NewHandle(sizeof(Image.Multisample), source);
        Image.Multisample* copy = *(Image.Multisample**)handle;
        // The copy starts where the multisample now at position - 1 ends, which is the one that
        // will precede the copy once it is inserted.
        copy->StartIndex = (ushort)(multisamplePosition == 0 ? 0
            : MultisampleAt(image, multisamplePosition - 1)->StartIndex + MultisampleAt(image, multisamplePosition - 1)->IndexCount);
        // For example, with the source run at 4 and 5 and the copy placed first at 0, index 4 is
        // copied to 0 and the source moves to 5 and 6. Then 4 + 1 + 1 = 6 is copied to 1.
        for (int i = 0; i < copy->IndexCount; i++)
        {
            // The copies go in before the source's run when the copy comes first, which moves
            // that run up by one for each copy.
            int sourceIndex = source->StartIndex + i + (multisamplePosition <= multisampleId ? i : 0);
            Insert(&image->Indices, copy->StartIndex + i, NewHandle(sizeof(Image.Index), IndexAt(image, sourceIndex)));
        }
        Insert(&image->Multisamples, multisamplePosition, handle);
        // The copy's run lengthened the index list, so every later run moves up, including the
        // source's run when it comes after.
        UpdateMultisampleIndexes(image, multisamplePosition);
        UpdateHeader(image);
    }

    /// <summary>
    /// indexPosition counts within the multisample's run, from 0 to IndexCount. The new index names
    /// no sample and gets TopKey 127 and OriginalKey 60.
    /// </summary>
    internal unsafe static void AddIndex(Image* image, int multisampleId, int indexPosition)
    {
        Image.Multisample* multisample = MultisampleAt(image, multisampleId);
        void* handle = NewHandle(sizeof(Image.Index), null);
        Image.Index* index = *(Image.Index**)handle;
        index->SampleId = -1;
        index->TopKey = 127;
        index->OriginalKey = 60;
        Insert(&image->Indices, multisample->StartIndex + indexPosition, handle);
        multisample->IndexCount++;
        // Later runs move up by one so that the runs stay back to back.
        UpdateMultisampleIndexes(image, multisampleId);
        UpdateHeader(image);
    }

    internal unsafe static void RemoveIndex(Image* image, int multisampleId, int indexId)
    {
        Image.Multisample* multisample = MultisampleAt(image, multisampleId);
        delete(Take(&image->Indices, multisample->StartIndex + indexId), 16);
        multisample->IndexCount--;
        // Later runs move down by one to close the gap.
        UpdateMultisampleIndexes(image, multisampleId);
        UpdateHeader(image);
    }

    /// <summary>
    /// Both positions count within the run. A move inside one run changes no IndexCount, so no
    /// StartIndex needs updating.
    /// </summary>
    internal unsafe static void MoveIndex(Image* image, int multisampleId, int indexId, int indexPosition)
    {
        int startIndex = MultisampleAt(image, multisampleId)->StartIndex;
        Move(&image->Indices, startIndex + indexId, startIndex + indexPosition);
    }

    /// <summary>
    /// The multisamples after this one start where the one before them ends.
    /// </summary>
    internal unsafe static void UpdateMultisampleIndexes(Image* image, int multisampleId)
    {
        // Multisamples up to multisampleId are left as they are. For example, if B starts at 0
        // with 3 indices, the C after it gets StartIndex 3.
        for (int i = multisampleId + 1; i < Count(&image->Multisamples); i++)
        {
            Image.Multisample* previous = MultisampleAt(image, i - 1);
            MultisampleAt(image, i)->StartIndex = (ushort)(previous->StartIndex + previous->IndexCount);
        }
    }

    /// <summary>
    /// The removed sample's words stay in SAMPLE.IMG until RebuildImage runs.
    /// </summary>
    internal unsafe static void RemoveSample(Image* image, int sampleId)
    {
        delete(Take(&image->Samples, sampleId), 16);
        // For example, removing 2 turns 2 into -1 and 5 into 4, and leaves 1 as it is.
        RenumberSampleIds(image, id => id == sampleId ? -1 : id > sampleId ? id - 1 : id);
    }

    internal unsafe static void MoveSample(Image* image, int sampleId, int samplePosition)
    {
        Move(&image->Samples, sampleId, samplePosition);
        // For example, moving 1 to 3 maps 1 to 3, 2 to 1 and 3 to 2, and leaves 0 and 4 unchanged.
        RenumberSampleIds(image, id => id == sampleId ? samplePosition
            : sampleId < id && id <= samplePosition ? id - 1
            : samplePosition <= id && id < sampleId ? id + 1 : id);
    }

    internal unsafe static void DuplicateSample(Image* image, int sampleId, int samplePosition)
    {
        // The copy shares the original's addresses. Indices keep naming the original, which is now
        // one higher if it sat at or after samplePosition.
        Insert(&image->Samples, samplePosition, NewHandle(sizeof(Image.Sample), SampleAt(image, sampleId)));
        RenumberSampleIds(image, id => id >= samplePosition ? id + 1 : id);
    }

    private unsafe static void RenumberSampleIds(Image* image, Func<int, int> renumber)
    {
        for (int i = 0; i < Count(&image->Indices); i++)
        {
            Image.Index* index = IndexAt(image, i);
            // Negative ids mean no sample and are left alone.
            if (0 <= index->SampleId)
            {
                index->SampleId = (short)renumber(index->SampleId);
            }
        }
        UpdateHeader(image);
    }

    /// <summary>
    /// SAMPLE.IMG keeps only the words that samples use, back to back.
    /// </summary>
    internal unsafe static void RebuildImage(Image* image)
    {
        // Every sample maps to its own position, so CopyWords rewrites and rebases all of them.
        var all = new int[Count(&image->Samples)];
        for (int i = 0; i < all.Length; i++)
        {
            all[i] = i;
        }
        // The snapshot shares this image's handles, so its samples are the same records that
        // CopyWords rewrites, and only its Words differ.
        Image source = *image;
        short[] words = ToArray<short>(image->Words, (int)image->WordCount);
        fixed (short* data = words)
        {
            // Reading from a pinned managed copy keeps the old words readable after SetWords frees
            // the image's buffer.
            source.Words = data;
            // A WordCount of 0 makes CopyWords start from an empty list instead of appending. For
            // example, two samples on 0 … 100 and one on 500 … 600 in a 1000-word image leave 200
            // words.
            image->WordCount = 0;
            CopyWords(image, &source, all);
        }
    }

    /// <summary>
    /// The words that samples use, each shared range counted once.
    /// </summary>
    internal unsafe static uint UsedWordCount(Image* image)
    {
        // Only identical (first, last) pairs are merged, as in CopyWords, so ranges that overlap
        // but differ are both counted.
        var ranges = new HashSet<(uint, uint)>();
        uint count = 0;
        for (int i = 0; i < Count(&image->Samples); i++)
        {
            (uint first, uint last) = UsedRange(SampleAt(image, i));
            if (ranges.Add((first, last)))
            {
                count += last - first;
            }
        }
        return count;
    }

    #endregion

    #region Accessors

    internal unsafe static void KromeSampleImage_Dispose(Image* image) => ClearImage(image);

    internal unsafe static uint MetaImageHeader_Unknown1_Get(Image.MetaImageHeader* header) => header->Unknown1;
    internal unsafe static uint MetaImageHeader_MultisampleCount_Get(Image.MetaImageHeader* header) => header->MultisampleCount;
    internal unsafe static uint MetaImageHeader_Unknown2_Get(Image.MetaImageHeader* header) => header->Unknown2;
    internal unsafe static uint MetaImageHeader_IndexCount_Get(Image.MetaImageHeader* header) => header->IndexCount;
    internal unsafe static uint MetaImageHeader_SampleCount_Get(Image.MetaImageHeader* header) => header->SampleCount;

    internal unsafe static int Multisample_StartIndex_Get(Image.Multisample* multisample) => multisample->StartIndex;
    internal unsafe static int Multisample_IndexCount_Get(Image.Multisample* multisample) => multisample->IndexCount;
    internal unsafe static int Multisample_OffsetCount_Get(Image.Multisample* multisample) => multisample->OffsetCount;

    internal unsafe static int Index_SampleId_Get(Image.Index* index) => index->SampleId;
    internal unsafe static int Index_Bank_Get(Image.Index* index) => index->Bank;
    internal unsafe static int Index_TopKey_Get(Image.Index* index) => index->TopKey;
    internal unsafe static int Index_OriginalKey_Get(Image.Index* index) => index->OriginalKey;
    /// <summary>
    /// Any nonzero byte reads as true.
    /// </summary>
    internal unsafe static bool Index_ConstantPitch_Get(Image.Index* index) => index->ConstantPitch != 0;
    internal unsafe static int Index_Pitch_Get(Image.Index* index) => index->Pitch;
    internal unsafe static int Index_Level_Get(Image.Index* index) => index->Level;
    internal unsafe static int Index_Unknown1_Get(Image.Index* index) => index->Unknown1;
    internal unsafe static int Index_Unknown2_Get(Image.Index* index) => index->Unknown2;
    internal unsafe static int Index_FilterCutoff_Get(Image.Index* index) => index->FilterCutoff;
    internal unsafe static int Index_FilterResonance_Get(Image.Index* index) => index->FilterResonance;
    internal unsafe static int Index_FadeInTime_Get(Image.Index* index) => index->FadeInTime;
    internal unsafe static int Index_Unknown3_Get(Image.Index* index) => index->Unknown3;
    internal unsafe static int Index_LevelBoost_Get(Image.Index* index) => index->LevelBoost;
    internal unsafe static int Index_LowBoost_Get(Image.Index* index) => index->LowBoost;
    internal unsafe static int Index_EqLow_Get(Image.Index* index) => index->EqLow;
    internal unsafe static int Index_EqMid_Get(Image.Index* index) => index->EqMid;
    internal unsafe static int Index_EqHigh_Get(Image.Index* index) => index->EqHigh;
    /// <summary>
    /// These setters store only the low bits. For example, TopKey 300 stores 44.
    /// </summary>
    internal unsafe static void Index_SampleId_Set(Image.Index* index, int value) => index->SampleId = (short)value;
    internal unsafe static void Index_TopKey_Set(Image.Index* index, int value) => index->TopKey = (byte)value;
    internal unsafe static void Index_OriginalKey_Set(Image.Index* index, int value) => index->OriginalKey = (byte)value;


    /// <summary>
    /// The name: up to 16 ASCII characters, zero padded.
    /// </summary>
    internal unsafe static string Sample_Name_Get(Image.Sample* sample)
    {
        // A 16-character name has no terminating zero, so the scan also stops at 16.
        int length = 0;
        while (length < 16 && sample->Name[length] != 0)
        {
            length++;
        }
        return new string((sbyte*)sample->Name, 0, length);
    }

    internal unsafe static void Sample_Name_Set(Image.Sample* sample, string name)
    {
        for (int i = 0; i < 16; i++)
        {
            // Longer names are cut at 16 characters, shorter ones are zero padded, and characters
            // above 127 are stored as '?'. For example, "Piano" writes five bytes and eleven
            // zeros.
            sample->Name[i] = i < name.Length ? (byte)(name[i] < 128 ? name[i] : '?') : (byte)0;
        }
    }

    #endregion
}
