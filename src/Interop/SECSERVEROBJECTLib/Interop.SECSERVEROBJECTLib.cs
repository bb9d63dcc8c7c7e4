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
}
