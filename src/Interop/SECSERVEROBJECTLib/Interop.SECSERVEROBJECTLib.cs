using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.SECSERVEROBJECTLib
{
    [ComImport]
    [TypeIdentifier]
    [Guid("1460FDB9-752B-11D4-B067-0090271CF383")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICSSCommute
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetBroadcastServerList();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetConfiguredServerList([MarshalAs(UnmanagedType.BStr), Out] out string forceServers);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetRedunServers([In][MarshalAs(UnmanagedType.BStr)] string server, [MarshalAs(UnmanagedType.BStr), Out] out string leaderServer, [MarshalAs(UnmanagedType.BStr), Out] out string redundservers);
    }

    // The SLM client's default interface, reached through IDispatch by member name.
    // Its IID is not in this repository: the Guid below is a placeholder, to be replaced
    // by the one in the SLM client's type library.
    [ComImport]
    [TypeIdentifier]
    [Guid("42D7FA35-0F0C-4956-BC84-6CD2C6C435DF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface SecServer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InitStandaloneSystem([In][MarshalAs(UnmanagedType.BStr)] string licName, [In][MarshalAs(UnmanagedType.BStr)] string licVer, [MarshalAs(UnmanagedType.BStr)] ref string errstr);
    }
}
