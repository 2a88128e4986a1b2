/*
 * Declares a COM interface of three bool or string properties, each reached with an int cookie as
 * its first argument; strings cross as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NAAUTHTOOLLib
{
    [ComImport, TypeIdentifier, Guid("B7DE32D0-3423-11D5-A3AC-0001023DCEB3")]
    public interface ICredentialsInfo
    {
        /// <summary>
        /// IndexerName gives this indexer its COM property name, so both accessors bind to that
        /// property under DispId 3.
        /// </summary>
        [IndexerName("CompanyNetworkEnabled"), DispId(3)]
        bool this[[In] int cookieVal]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
            [param: In]
            set;
        }
        /// <summary>
        /// The getter and setter share DispId 4, so COM treats them as one property.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(4)]
        bool get_AutoLoginStatus([In] int cookieVal);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(4)]
        void set_AutoLoginStatus([In] int cookieVal, [In] bool pVal);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_DefaultCredentials([In] int cookieVal);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(5)]
        void set_DefaultCredentials([In] int cookieVal, [In, MarshalAs(UnmanagedType.BStr)] string pVal);
    }
}
