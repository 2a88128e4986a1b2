/*
 * Declares an IUnknown-based COM interface whose one method returns a CredentialsInfo object plus
 * an int cookie through an out parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NAAUTHTOOLLib
{
    [ComImport, TypeIdentifier, Guid("B094619A-F27E-4D30-A8E7-FC6CB2585E5D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAccessCredentialsNonScriptable
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        CredentialsInfo GetCredentialsAccess(out int cookieVal);
    }
}
