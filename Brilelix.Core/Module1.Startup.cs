using System;
using System.Runtime.InteropServices;

/// <summary>
/// The module's startup state and the steps its load and unload sequences call.
/// </summary>
internal partial class Module1
{
    internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    // pn: the module is initialized; pp: the default domain is initialized; pq: exit
    // registrations; ps: native startup ran here; pv: this domain is initialized.
    internal static bool pn, pp, ps, pv;

    internal static int pq;

    // The process exit list: encoded begin, its capacity, and the end.
    internal unsafe static delegate*<void>* qh;

    internal static ulong qi;

    internal unsafe static delegate*<void>* ql;

    /// <summary>
    /// The validation check; on until the user enables the unknown fields.
    /// </summary>
    internal static bool mf = true;

    internal static bool ape()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    internal static bool apf()
    {
        return !ape();
    }

    internal static void api()
    {
        pp = true;
    }

    /// <summary>
    /// The load sequence: the default domain where it still needs it, then the unload events.
    /// </summary>
    internal unsafe static void apw(b.LanguageSupport* support)
    {
        if (NeedsInitialization())
        {
            InitializeDefaultDomain(support);
        }
        pv = true;
        RegisterUnloadEvents(support);
        pn = true;
    }

    internal static void apz()
    {
        pn = false;
    }

    internal unsafe static void aqm(object value)
    {
        ManagedStateHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal unsafe static object aqn()
    {
        return ManagedStateHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Target;
    }

    internal unsafe static void aqo()
    {
        if (ManagedStateHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Free();
            ManagedStateHandle = null;
        }
    }

    internal unsafe static void _exit_callback()
    {
        RunExitList(ref qh, ref ql);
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

namespace b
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
