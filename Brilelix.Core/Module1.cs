/*
 * Collects the module's shared static helpers. It binds native runtime and system functions,
 * allocates memory through Marshal, converts 8-, 16-, 24-, 32-bit and float PCM samples to float,
 * does mu-law and pitch/sampling-rate math, and reads containers and models through their leading
 * bytes. Every MainDataModel operation casts the model pointer to KromeSampleImage and forwards,
 * so the image data must start at the model's first byte. The load path is
 * InitializeLanguageSupport, which raises a registration count and runs the load sequence;
 * OnDomainUnload or CleanupAfterFailure undo it, and whichever brings the count to zero calls
 * UninitializeModule. Failure text travels through a GCHandle kept in the LanguageSupport memory,
 * so LanguageSupportConstruct must run before any text is set and LanguageSupportDestroy after the
 * last read.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using LandeTor.Audio;
using LandeTor.Mathematics;
using Native;
using std;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each static value at one address for the life of the domain, so
    /// native code can hold a pointer to it. AppExitInProgress is 0 or 1: OnDomainUnload flips it
    /// with Interlocked.Exchange so only the first unload call gets through, and
    /// ResetAppExitInProgress reopens that gate.
    /// </summary>
    [FixedAddressValueType]
    internal static int AppExitInProgress;

    /// <summary>
    /// The Progress fields are returned to NotStarted by their matching Reset methods.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress DomainProgress;

    [FixedAddressValueType]
    internal static Progress ModuleProgress;

    /// <summary>
    /// OnDomainUnload does nothing while this count is zero; ResetExitRegistrationCount puts it
    /// back to zero.
    /// </summary>
    [FixedAddressValueType]
    internal static int ExitRegistrationCount;

    [FixedAddressValueType]
    internal static bool NativeStartupPending;

    [FixedAddressValueType]
    internal static Progress ThreadProgress;

    [FixedAddressValueType]
    internal static Progress ProcessProgress;

    /// <summary>
    /// End of the app-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
    /// which marks the list as empty. Both pointers hold EncodePointer results, so they must go
    /// through DecodePointer before use.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// IntPtr form of the GCHandle for the managed state object, or null when none is allocated;
    /// GetManagedState turns it back into a GCHandle.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* ManagedStateHandle;

    /// <summary>
    /// Counts AcquireManagedState calls not yet matched by ReleaseManagedState; it restarts at zero
    /// whenever a new state object is created.
    /// </summary>
    [FixedAddressValueType]
    internal static int ManagedStateRefCount;

    /// <summary>
    /// Capacity of the app-domain exit list in entries: 32 slots of 8-byte function pointers fill
    /// the 256 bytes that _initatexit_app_domain allocates.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// EncodePointer and DecodePointer are inverse kernel32 transforms. The exit-list pointers here
    /// are stored encoded, so a reader must decode them in the same process before dereferencing.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe extern static void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe extern static void* EncodePointer(void* _Ptr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "perror", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static void perror(sbyte* text);

    [DllImport("ucrtbase.dll", EntryPoint = "lround", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int lround(double value);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "_Dtest", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static short _Dtest(double* value);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "puts", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static void puts(sbyte* text);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxUnregisterExceptionObject", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __CxxUnregisterExceptionObject(void* exceptionObject, int rethrow);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("vcruntime140.dll", EntryPoint = "__CxxQueryExceptionSize", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal extern static int __CxxQueryExceptionSize();

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxDetectRethrow", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __CxxDetectRethrow(void* exceptionPointers);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("vcruntime140.dll", EntryPoint = "__CxxRegisterExceptionObject", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxExceptionFilter", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __CxxExceptionFilter(void* exceptionPointers, void* type, int flags, void* handler);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("vcruntime140.dll", EntryPoint = "_CxxThrowException", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void delete(void* pointer, ulong size)
    {
        Marshal.FreeHGlobal(new IntPtr(pointer));
    }

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "_invalid_parameter_noinfo_noreturn", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal extern static void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Allocates with Marshal.AllocHGlobal, which throws OutOfMemoryException on failure rather
    /// than returning null. Pair every result with one of the delete overloads that call
    /// FreeHGlobal.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void* @new(ulong size)
    {
        return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__std_terminate", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void __std_terminate();

    [SuppressUnmanagedCodeSecurity]
    internal unsafe static void delete(void* pointer)
    {
        Marshal.FreeHGlobal(new IntPtr(pointer));
    }

    [DllImport("vcruntime140.dll", EntryPoint = "__std_exception_destroy", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void __std_exception_destroy(__std_exception_data* data);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("vcruntime140.dll", EntryPoint = "__std_exception_copy", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static void __std_exception_copy(__std_exception_data* source, __std_exception_data* target);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "memmove", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal unsafe extern static void* memmove(void* target, void* source, ulong size);

    [DllImport("ucrtbase.dll", EntryPoint = "ldexp", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static double ldexp(double value, int exponent);

    [DllImport("shlwapi.dll", EntryPoint = "PathFileExistsW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int PathFileExistsW(char* path);

    [DllImport("ucrtbase.dll", EntryPoint = "round", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static double round(double value);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "roundf", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal extern static float roundf(float value);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "_cexit", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal extern static void _cexit();

    [DllImport("kernel32.dll", EntryPoint = "Sleep", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void Sleep(uint milliseconds);

    [DllImport("ucrtbase.dll", EntryPoint = "abort", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void abort();

    [DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", EntryPoint = "terminate", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    internal extern static void terminate();

    internal unsafe static void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Unsigned 8-bit samples are centred on 128 and scaled by 1/128: 0 gives -1.0, 128 gives 0.0
    /// and 255 gives 0.9921875.
    /// </summary>
    internal unsafe static float Sample8ToFloat(byte* source)
    {
        return (((*source) - 128) * 0.0078125f);
    }

    /// <summary>
    /// Scales a signed 16-bit value by 1/32768 in double precision before narrowing: -32768 maps to
    /// -1.0 and 32767 to about 0.99997.
    /// </summary>
    internal unsafe static float Sample16ToFloat(short* source)
    {
        return (float)((*source) * 3.0517578125e-05);
    }

    /// <summary>
    /// Scales the integer from ReadInt24 by 2^-23, so 8388608 would map to 1.0 and -4194304 to
    /// -0.5.
    /// </summary>
    internal unsafe static float Sample24ToFloat(Monaural24BitSample* source)
    {
        return ReadInt24(source) * 1.1920929E-07f;
    }

    /// <summary>
    /// Scales by about 2^-31 in single precision: int.MinValue maps to about -1.0 and 1073741824 to
    /// about 0.5.
    /// </summary>
    internal unsafe static float Sample32ToFloat(int* source)
    {
        return (*source) * 4.656613E-10f;
    }

    internal unsafe static void Destroy(ExponentialIndex* self)
    {
    }

    /// <summary>
    /// The text is read at offset zero, so the WideString must be the channel's first member.
    /// </summary>
    internal unsafe static WideString* ChannelText(Brilelix.Core.DataModels.EmphasisFilterDataModel.Channel* channel)
    {
        return (WideString*)channel;
    }

    /// <summary>
    /// Frees the vector that FilterChannels exposes at the model's start; no other part of the
    /// model is released here.
    /// </summary>
    internal unsafe static void Destroy(Brilelix.Core.DataModels.EmphasisFilterDataModel* model)
    {
        FreeVector(model);
    }

    /// <summary>
    /// The channel list shares the model's address, which is the same storage Destroy frees.
    /// </summary>
    internal unsafe static ChannelList* FilterChannels(Brilelix.Core.DataModels.EmphasisFilterDataModel* model)
    {
        return (ChannelList*)model;
    }

    /// <summary>
    /// Copies the container's first eight bytes (its pointer to the first element) into the
    /// caller's iterator storage and returns that storage. Every Begin overload in this class does
    /// the same copy for its own container type.
    /// </summary>
    internal unsafe static Slot8* Begin(Husk24* self, Slot8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    /// <summary>
    /// FreeVector releases the element storage behind the container. The container struct itself
    /// stays where it is and belongs to the caller.
    /// </summary>
    internal unsafe static void Destroy(Husk24* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(ChannelList* self)
    {
        FreeVector(self);
    }

    internal unsafe static Gauge8* Begin(Pack24* self, Gauge8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Pack24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Flag8* Begin(Capsule24* self, Flag8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Capsule24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Bit8* Begin(Bundle24* self, Bit8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Bundle24* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(bk* self)
    {
    }

    internal unsafe static void Destroy(bl* self)
    {
    }

    internal unsafe static Marker8* Begin(Bundle24* self, Marker8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(bm._Bxty* self)
    {
    }

    internal unsafe static void Destroy(bn._Bxty* self)
    {
    }

    internal unsafe static Tag8* Begin(Casing24* self, Tag8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Casing24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Stamp8* Begin(Shell24* self, Stamp8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Shell24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Mark8* Begin(Sheath24* self, Mark8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Sheath24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Link8* Begin(Jacket24* self, Link8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Jacket24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Knot8* Begin(Wrap24* self, Knot8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Wrap24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Pointer8* Begin(Frame24* self, Pointer8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Frame24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Hook8* Begin(Sleeve24* self, Hook8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Sleeve24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Lamp8* Begin(Pail24* self, Lamp8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Pail24* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(Canister24* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(Tin24* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(cp* self)
    {
    }

    /// <summary>
    /// Float samples are already in the target form, so the value is returned unchanged.
    /// </summary>
    internal unsafe static float SampleFloatToFloat(float *source)
    {
        return *source;
    }

    /// <summary>
    /// The default tag arguments pick which CopyRange overload runs, and that overload's return
    /// value is passed straight back.
    /// </summary>
    internal unsafe static SampleHandle* UninitializedCopy(SampleHandle* _First, SampleHandle* _Last, SampleHandle* _Dest, allocator* _Al)
    {
        return CopyRange(_First, _Last, _Dest, _Al, default(_General_ptr_iterator_tag), default(_Any_tag));
    }

    internal unsafe static Cursor8* Begin(Capsule24* self, Cursor8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static Beacon8* Begin(SampleList* self, Beacon8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static Anchor8* Begin(MultisampleList* self, Anchor8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    /// <summary>
    /// Reads the header's first four bytes as an unsigned value.
    /// </summary>
    internal unsafe static uint ReadLeadingField(Brilelix.Core.DataModels.KromeSampleImage.MetaImageHeader* header)
    {
        return *((uint*)header);
    }

    /// <summary>
    /// Reads the leading two bytes as unsigned, so bytes FF FF give 65535. The Index and Sample
    /// overloads below read them as signed and give -1 for the same bytes.
    /// </summary>
    internal unsafe static int ReadLeadingField(Brilelix.Core.DataModels.KromeSampleImage.Multisample* multisample)
    {
        return *((ushort*)multisample);
    }

    internal unsafe static int ReadLeadingField(Brilelix.Core.DataModels.KromeSampleImage.Index* index)
    {
        return *((short*)index);
    }

    internal unsafe static int ReadLeadingField(Brilelix.Core.DataModels.KromeSampleImage.Sample* sample)
    {
        return *((short*)sample);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsValidationCheckEnabled()
    {
        return ValidationCheckEnabled;
    }

    /// <summary>
    /// Returns true only when the flag actually changes; asking for the current value leaves it
    /// alone and returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetValidationCheckEnabled([MarshalAs(UnmanagedType.U1)] bool isValidationCheckEnabled)
    {
        if (ValidationCheckEnabled == isValidationCheckEnabled)
        {
            return false;
        }
        ValidationCheckEnabled = isValidationCheckEnabled;
        return true;
    }

    /// <summary>
    /// Maps |v| through ln(1 + mu*|v|) / ln(1 + mu) and restores the sign; with mu = 255, 1.0 maps
    /// to 1.0 and 0.5 to about 0.876. mu must be positive, because at mu = 0 numerator and
    /// denominator are both zero.
    /// </summary>
    internal static double MuLawCompress(double mu, double value)
    {
        if (value >= 0.0)
        {
            return Math.Log(mu * value + 1.0) / Math.Log(mu + 1.0);
        }
        return -(Math.Log(1.0 - mu * value) / Math.Log(mu + 1.0));
    }

    /// <summary>
    /// Inverse of MuLawCompress: ((1 + mu)^|v| - 1) / mu with the sign restored, so with mu = 255
    /// an input of 0.876 returns about 0.5.
    /// </summary>
    internal static double MuLawExpand(double mu, double value)
    {
        if (value >= 0.0)
        {
            return (Math.Pow(mu + 1.0, value) - 1.0) / mu;
        }
        return -((Math.Pow(mu + 1.0, -value) - 1.0) / mu);
    }

    /// <summary>
    /// Pitch runs at 1536 units per octave relative to 48000: 96000 gives 1536, 24000 gives -1536
    /// and 48000 gives 0. A rate of zero gives negative infinity and a negative rate gives NaN from
    /// Math.Log.
    /// </summary>
    internal static double SamplingRateToPitch(double samplingRate)
    {
        return Math.Log(samplingRate / 48000.0) * 1536.0 / Math.Log(2.0);
    }

    /// <summary>
    /// Inverse of SamplingRateToPitch: pitch 768 is half an octave above 48000, about 67882.
    /// </summary>
    internal static double PitchToSamplingRate(double pitch)
    {
        return Math.Pow(2.0, pitch / 1536.0) * 48000.0;
    }

    /// <summary>
    /// The header is the image's first member, so the image pointer is reused unchanged.
    /// </summary>
    internal unsafe static Brilelix.Core.DataModels.KromeSampleImage.MetaImageHeader* GetMetaImageHeader(Brilelix.Core.DataModels.KromeSampleImage* image)
    {
        return (Brilelix.Core.DataModels.KromeSampleImage.MetaImageHeader*)image;
    }

    internal unsafe static ee* Begin(Hull24* self, ee* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static Span8* Begin(Hull24* self, Span8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Hull24* self)
    {
        FreeVector(self);
    }

    internal unsafe static Latch8* Begin(SampleList* self, Latch8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(SampleList* self)
    {
        FreeVector(self);
    }

    internal unsafe static Ticket8* Begin(IndexList* self, Ticket8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static Node8* Begin(IndexList* self, Node8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(IndexList* self)
    {
        FreeVector(self);
    }

    internal unsafe static Lever8* Begin(MultisampleList* self, Lever8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(MultisampleList* self)
    {
        FreeVector(self);
    }

    internal unsafe static void FreeNode(er* node)
    {
        Deallocate(*((long*)node), 1uL, 40uL);
    }

    internal unsafe static ep* Begin(eo* self, ep* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(ff* self)
    {
    }

    internal unsafe static void Destroy(fg* self)
    {
    }

    internal unsafe static void Destroy(fh* self)
    {
    }

    /// <summary>
    /// Stores the address in the Key8's first eight bytes and returns the same Key8 so calls can
    /// chain.
    /// </summary>
    internal unsafe static Key8* SetPointer(Key8* self, int *value)
    {
        *((long*)self) = (long)value;
        return self;
    }

    /// <summary>
    /// These MainDataModel overloads each reinterpret the model as a KromeSampleImage and forward.
    /// That holds only while the image data begins at the model's first byte, so changing the
    /// model's layout breaks all of them.
    /// </summary>
    internal unsafe static Brilelix.Core.DataModels.KromeSampleImage.MetaImageHeader* GetMetaImageHeader(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return GetMetaImageHeader((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static MultisampleList* GetMultisampleList(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return GetMultisampleList((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static IndexList* GetIndexList(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return GetIndexList((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static SampleList* GetSampleList(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return GetSampleList((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static double GetValueAt(Brilelix.Core.DataModels.MainDataModel* model, int address)
    {
        return GetValueAt((Brilelix.Core.DataModels.KromeSampleImage*)model, address);
    }

    internal unsafe static uint GetImageSize(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return GetImageSize((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static void ClearImage(Brilelix.Core.DataModels.MainDataModel* model)
    {
        ClearImage((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    internal unsafe static void LoadImage(Brilelix.Core.DataModels.MainDataModel* model, WideString* path)
    {
        LoadImage((Brilelix.Core.DataModels.KromeSampleImage*)model, path);
    }

    internal unsafe static void SaveImage(Brilelix.Core.DataModels.MainDataModel* model, WideString* path)
    {
        SaveImage((Brilelix.Core.DataModels.KromeSampleImage*)model, path);
    }

    internal unsafe static void ImportImage(Brilelix.Core.DataModels.MainDataModel* model, Brilelix.Core.DataModels.KromeSampleImage* kromeSampleImage, CheckList* multisampleCheckList, CheckList* sampleCheckList)
    {
        ImportImage((Brilelix.Core.DataModels.KromeSampleImage*)model, kromeSampleImage, multisampleCheckList, sampleCheckList);
    }

    internal unsafe static void AddMultisample(Brilelix.Core.DataModels.MainDataModel* model, int multisamplePosition)
    {
        AddMultisample((Brilelix.Core.DataModels.KromeSampleImage*)model, multisamplePosition);
    }

    internal unsafe static void RemoveMultisample(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId)
    {
        RemoveMultisample((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId);
    }

    internal unsafe static void MoveMultisample(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId, int multisamplePosition)
    {
        MoveMultisample((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId, multisamplePosition);
    }

    internal unsafe static void DuplicateMultisample(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId, int multisamplePosition)
    {
        DuplicateMultisample((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId, multisamplePosition);
    }

    internal unsafe static void AddIndex(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId, int indexPosition)
    {
        AddIndex((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId, indexPosition);
    }

    internal unsafe static void RemoveIndex(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId, int indexId)
    {
        RemoveIndex((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId, indexId);
    }

    internal unsafe static void MoveIndex(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId, int indexId, int indexPosition)
    {
        MoveIndex((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId, indexId, indexPosition);
    }

    internal unsafe static void UpdateMultisampleIndexes(Brilelix.Core.DataModels.MainDataModel* model, int multisampleId)
    {
        UpdateMultisampleIndexes((Brilelix.Core.DataModels.KromeSampleImage*)model, multisampleId);
    }

    internal unsafe static void RemoveSample(Brilelix.Core.DataModels.MainDataModel* model, int sampleId)
    {
        RemoveSample((Brilelix.Core.DataModels.KromeSampleImage*)model, sampleId);
    }

    internal unsafe static void MoveSample(Brilelix.Core.DataModels.MainDataModel* model, int sampleId, int samplePosition)
    {
        MoveSample((Brilelix.Core.DataModels.KromeSampleImage*)model, sampleId, samplePosition);
    }

    internal unsafe static void DuplicateSample(Brilelix.Core.DataModels.MainDataModel* model, int sampleId, int samplePosition)
    {
        DuplicateSample((Brilelix.Core.DataModels.KromeSampleImage*)model, sampleId, samplePosition);
    }

    internal unsafe static void RebuildImage(Brilelix.Core.DataModels.MainDataModel* model)
    {
        RebuildImage((Brilelix.Core.DataModels.KromeSampleImage*)model);
    }

    /// <summary>
    /// The answer is the shared validation flag negated, so it is the same for every model passed
    /// in.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreUnknownFieldsEnabled(Brilelix.Core.DataModels.MainDataModel* model)
    {
        return !IsValidationCheckEnabled();
    }

    /// <summary>
    /// Stores the negated request in the validation flag and returns true only if that changed the
    /// flag.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool SetUnknownFieldsEnabled(Brilelix.Core.DataModels.MainDataModel* model, [MarshalAs(UnmanagedType.U1)] bool areUnknownFieldsEnabled)
    {
        return SetValidationCheckEnabled(!areUnknownFieldsEnabled);
    }

    internal unsafe static void Destroy(Locker64* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(ga* self)
    {
        FreeVector(self);
    }

    internal unsafe static Rotor8* Begin(Reel24* self, Rotor8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(CheckList* self)
    {
        FreeVector(self);
    }

    internal unsafe static void Destroy(gw* self)
    {
        FreeVector(self);
    }

    internal unsafe static Valve8* Begin(Barrel24* self, Valve8* result)
    {
        *((long*)result) = *((long*)self);
        return result;
    }

    internal unsafe static void Destroy(Barrel24* self)
    {
        FreeVector(self);
    }

    /// <summary>
    /// The thrown exception keeps both the failure that stopped loading and the one raised while
    /// cleaning up after it. nestedException is null when the cleanup threw an object not derived
    /// from Exception.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the module uninitializer's list; RegisterUnloadEvents uses this to hook
    /// OnDomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns true for any stored reason value above 1; values 0 and 1 give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason > 1u;
    }

    [SecuritySafeCritical]
    internal unsafe static int DefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical]
    internal static bool NeedsInitialization()
    {
        // In the default domain, the first clause is true until DefaultDomainInitialized is set.
        // In any other domain, the result is true only while DomainInitialized is false and native
        // startup is still uninitialized, so a domain that finds native startup already begun does
        // not initialize.
        return (IsDefaultDomain() && !DefaultDomainInitialized) || (IsOtherDomain() && !DomainInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitialized()
    {
        return ModuleInitialized;
    }

    internal static void ResetExitRegistrationCount()
    {
        ExitRegistrationCount = 0;
    }

    /// <summary>
    /// Clearing the flag lets OnDomainUnload's Interlocked.Exchange succeed once more.
    /// </summary>
    internal static void ResetAppExitInProgress()
    {
        AppExitInProgress = 0;
    }

    internal static void ResetNativeStartupPending()
    {
        NativeStartupPending = false;
    }

    internal static void ResetThreadProgress()
    {
        ThreadProgress = Progress.NotStarted;
    }

    internal static void ResetDomainProgress()
    {
        DomainProgress = Progress.NotStarted;
    }

    internal static void ResetProcessProgress()
    {
        ProcessProgress = Progress.NotStarted;
    }

    internal static void ResetModuleProgress()
    {
        ModuleProgress = Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultDomain(LanguageSupport* support)
    {
        // Sets the failure text for this stage before the work starts, so a throw from
        // InitializeDefaultDomainCore reports the default-domain step.
        SetHandleText((TextHandle*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomainCore();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void RegisterUnloadEvents(LanguageSupport* support)
    {
        // The text is set before registering, so a failure here is reported as the
        // unload-registration step.
        SetHandleText((TextHandle*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(OnDomainUnload);
    }

    [SecurityCritical]
    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// The order matters. Exit callbacks run first, then the native runtime is shut down only if
    /// NativeStartedHere records that it was started here. The startup state is then reset so a
    /// later load initializes it again.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int DomainUnloadCallback(void* cookie)
    {
        _exit_callback();
        DefaultDomainInitialized = false;
        if (NativeStartedHere)
        {
            // _cexit runs the C runtime's exit processing without ending the process.
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            NativeStartedHere = false;
        }
        DomainInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void OnDomainUnload(object sender, EventArgs args)
    {
        // Both conditions are needed. With no exit registrations nothing runs, and the exchange
        // lets only the first caller through. Repeated or concurrent unload notifications
        // therefore run the callbacks at most once until ResetAppExitInProgress clears the flag.
        if (ExitRegistrationCount != 0 && Interlocked.Exchange(ref AppExitInProgress, 1) == 0)
        {
            // The decrement result is taken before the callbacks run. This way UninitializeModule
            // depends on this registration being the last, not on what the callbacks change.
            bool isLast = Interlocked.Decrement(ref LoadRegistrationCount) == 0;
            RunAppExitCallbacks();
            if (isLast)
            {
                UninitializeModule();
            }
        }
    }

    /// <summary>
    /// Undoes the exit registration made by InitializeLanguageSupport and runs the app-exit
    /// callbacks. Only the registration that brings the count to zero also runs UninitializeModule.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void CleanupAfterFailure(LanguageSupport* support, Exception innerException)
    {
        // Any throw during cleanup is rewrapped, so the caller still sees the original load
        // failure next to the cleanup failure.
        try
        {
            bool isLast = Interlocked.Decrement(ref LoadRegistrationCount) == 0;
            RunAppExitCallbacks();
            if (isLast)
            {
                UninitializeModule();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Must run before InitializeLanguageSupport, because the text setters and getters dereference
    /// the GCHandle that AllocateHandle stores in the support memory.
    /// </summary>
    [SecurityCritical]
    internal unsafe static LanguageSupport* LanguageSupportConstruct(LanguageSupport* support)
    {
        AllocateHandle((TextHandle*)support);
        return support;
    }

    /// <summary>
    /// After this the support memory holds zero, so GetHandleText and SetHandleText must not be
    /// called on it again.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void LanguageSupportDestroy(LanguageSupport* support)
    {
        FreeHandle((TextHandle*)support);
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void InitializeLanguageSupport(LanguageSupport* support)
    {
        // registered records whether the count was raised, so the catch blocks undo a registration
        // only if one happened.
        bool registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleText((TextHandle*)support, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a constrained region. A
            // thread abort cannot interrupt a finally block, so the count and the registered flag
            // change together.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {

            }
            finally
            {
                Interlocked.Increment(ref LoadRegistrationCount);
                registered = true;
            }
            // Stages of the load sequence may replace the handle text, so a failure reports the
            // text of the last stage that set it.
            RunLoadSequence(support);
        }
        catch (Exception exception)
        {
            if (registered)
            {
                CleanupAfterFailure(support, exception);
            }
            // ThrowModuleLoadException always throws, so this catch never returns normally;
            // cleanup runs first so the registration is undone before the failure leaves.
            ThrowModuleLoadException(GetHandleText((TextHandle*)support), exception);
        }
        catch
        {
            // This catch receives thrown objects that do not derive from Exception, so there is no
            // inner exception to pass on.
            if (registered)
            {
                CleanupAfterFailure(support, null);
            }
            ThrowModuleLoadException(GetHandleText((TextHandle*)support), null);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static string GetHandleText(TextHandle* handle)
    {
        // The first eight bytes hold the IntPtr form of a GCHandle; its target is the current
        // stage text, cast back to string.
        return (string)GCHandle.FromIntPtr(new IntPtr(*((long*)handle))).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static TextHandle* SetHandleText(TextHandle* handle, string text)
    {
        // Setting Target updates the handle's shared entry, so later GetHandleText calls see the
        // new text.
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*((long*)handle)));
        gcHandle.Target = text;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeHandle(TextHandle* handle)
    {
        // The field is zeroed after Free so no freed handle value is left in the support memory.
        GCHandle.FromIntPtr(new IntPtr(*((long*)handle))).Free();
        *((long*)handle) = 0L;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its IntPtr in the first eight
    /// bytes; GetHandleText returns null until SetHandleText gives it a string.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static TextHandle* AllocateHandle(TextHandle* handle)
    {
        *((long*)handle) = (long)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetManagedState()
    {
        // Returns the boxed GCHandle itself, not its target, or null when no state handle is
        // stored.
        if (ManagedStateHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle));
        }
        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void SetManagedState(object value)
    {
        // The cached handle is cleared before AllocateManagedState stores the new object, so the
        // stale handle is never read back.
        ManagedStateHandle = null;
        AllocateManagedState(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasManagedState()
    {
        return GetManagedStateTarget() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AcquireManagedState()
    {
        // The first acquire creates a placeholder object and restarts the count at zero, so the
        // count leaves this method as 1; later acquires only increment it. Example: two acquires
        // then one release leave the count at 1 and the state alive.
        if (!HasManagedState())
        {
            SetManagedState(new object());
            ManagedStateRefCount = 0;
        }
        ManagedStateRefCount++;
    }

    /// <summary>
    /// When the count returns to zero, FreeManagedState runs. A release without a matching acquire
    /// drives the count negative, so FreeManagedState is never reached again.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseManagedState()
    {
        ManagedStateRefCount--;
        if (ManagedStateRefCount == 0)
        {
            FreeManagedState();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnterManagedState()
    {
        // Returns whether state exists after the acquire; each call must be paired with
        // LeaveManagedState for the count to reach zero again.
        AcquireManagedState();
        return HasManagedState();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void LeaveManagedState()
    {
        ReleaseManagedState();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        // Allocates 256 bytes for 32 eight-byte function pointers. Begin and end start equal,
        // which is an empty list, and both are kept encoded. Returns 0 when EnterManagedState
        // reports no state, leaving the list unallocated.
        if (EnterManagedState())
        {
            __onexitbegin_m = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32uL;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_app_domain()
    {
        // Same set-up for the app-domain list, but the result is 1 even when EnterManagedState
        // returns false. Each of the two initializers takes its own reference on the managed
        // state.
        if (EnterManagedState())
        {
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Handle of the module that defines ThisModule; ResolveFunctionPointer resolves its tokens
        // against this module.
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The incoming pointer value is treated as a metadata method token. It is cut to 32 bits,
        // resolved in this module, and the method's native entry point is returned as a function
        // pointer.
        return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }

}
