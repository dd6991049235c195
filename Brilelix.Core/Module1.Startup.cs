using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

/// <summary>
/// The module's startup state and the steps its load and unload sequences call.
/// </summary>
internal partial class Module1
{
    internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    // NativeStartedHere: native startup ran in this module.
    internal static bool ModuleInitialized, DefaultDomainInitialized, NativeStartedHere, DomainInitialized;

    // The loads that registered for the exit sequence and have not left it yet.
    internal static int LoadRegistrationCount;

    // The process exit list: encoded begin, its capacity, and the end.
    internal unsafe static delegate*<void>* __onexitbegin_m;

    internal static ulong __exit_list_size;

    internal unsafe static delegate*<void>* __onexitend_m;

    /// <summary>
    /// The validation check; on until the user enables the unknown fields.
    /// </summary>
    internal static bool ValidationCheckEnabled = true;

    internal static bool IsDefaultDomain()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    internal static bool IsOtherDomain()
    {
        return !IsDefaultDomain();
    }

    internal static void InitializeDefaultDomainCore()
    {
        DefaultDomainInitialized = true;
    }

    /// <summary>
    /// The load sequence: the default domain where it still needs it, then the unload events.
    /// </summary>
    internal unsafe static void RunLoadSequence(LanguageSupport* support)
    {
        if (NeedsInitialization())
        {
            InitializeDefaultDomain(support);
        }
        DomainInitialized = true;
        RegisterUnloadEvents(support);
        ModuleInitialized = true;
    }

    internal static void UninitializeModule()
    {
        ModuleInitialized = false;
    }

    internal unsafe static void AllocateManagedState(object value)
    {
        ManagedStateHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal unsafe static object GetManagedStateTarget()
    {
        return ManagedStateHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Target;
    }

    internal unsafe static void FreeManagedState()
    {
        if (ManagedStateHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Free();
            ManagedStateHandle = null;
        }
    }

    internal unsafe static void _exit_callback()
    {
        RunExitList(ref __onexitbegin_m, ref __onexitend_m);
    }

    internal unsafe static void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    /// <summary>
    /// Calls the registered functions last first, then frees the list.
    /// </summary>
    private unsafe static void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end)
    {
        if (begin == null)
        {
            return;
        }
        delegate*<void>* first = (delegate*<void>*)DecodePointer(begin);
        for (delegate*<void>* item = first + (end - begin); first < item; )
        {
            (*--item)();
        }
        Marshal.FreeHGlobal(new IntPtr(first));
        begin = end = null;
    }
}

namespace CrtImplementationDetails
{
    internal enum Progress { NotStarted, Started, Finished }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct LanguageSupport { }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; }
    }

    /// <summary>
    /// Runs the registered handlers when the domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    internal class ThisModule { }
}
