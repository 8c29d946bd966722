/*
 * Declares a struct whose layout matches the native account data passed across the interop
 * boundary.
 */
using System.Runtime.InteropServices;

namespace RaldeTro.Common
{
    public class ConstDefine
    {
        /// <summary>
        /// 用户账户功能结构体
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)] //按照1字节对齐
        public struct MessageAccountFunc
        {
            /// <summary>
            /// With Pack = 1, Status and Local take one byte each with no padding; the strings
            /// travel as UTF-16 pointers and IStatus as a 4-byte int.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Status;
            [MarshalAs(UnmanagedType.I1)]
            public bool Local;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NickName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserHeadPic;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserId;
            [MarshalAs(UnmanagedType.I4)]
            public int IStatus;
        }
    }
}
