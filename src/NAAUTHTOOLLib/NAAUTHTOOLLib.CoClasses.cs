using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NAAUTHTOOLLib
{
    /// <summary>
    /// Coclass interfaces of the host's credentials store. Creating one asks COM for the coclass,
    /// so it fails where the host's COM server is not registered.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("6F3ECC03-2507-4646-B1AA-0BD854C67CE9"), CoClass(typeof(AuthInfoClass))]
    public interface AuthInfo
    {
        [DispId(1)]
        string RootID
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport, Guid("179CD710-BE72-4A39-9012-CA40E0EFC48A"), ClassInterface(ClassInterfaceType.None)]
    public class AuthInfoClass
    {
    }

    [ComImport, TypeIdentifier, Guid("4D376261-CFF8-44AA-9386-4935B4A5BDC4"), CoClass(typeof(AccessCredentialsClass))]
    public interface AccessCredentials : IAccessCredentialsNonScriptable
    {
    }

    [ComImport, Guid("666D14B3-EDD7-4A45-AB29-AC3B97963929"), ClassInterface(ClassInterfaceType.None)]
    public class AccessCredentialsClass
    {
    }

    [ComImport, TypeIdentifier, Guid("B06FAE29-5F59-4C78-B7E3-5A5FA7C11F54")]
    public interface CredentialsInfo : ICredentialsInfo
    {
    }
}
