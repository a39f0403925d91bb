/*
 * Holds a null-terminated ANSI copy of a managed string in memory from the C runtime malloc, so
 * native calls can take it as sbyte*; the copy lives until Dispose frees it.
 */
using System;
using System.Runtime.InteropServices; 

namespace MapSuiteMrSIDX64
{
    class MyString : IDisposable
    {
        unsafe sbyte* pAStr;
        public unsafe  MyString(string str)
        {
            pAStr=null;
            // Any exception is swallowed, and pAStr stays null if it occurs before malloc.
            try
            {
                IntPtr ptr = Marshal.StringToHGlobalAnsi(str);
                sbyte* szTemp = (sbyte*)ptr.ToPointer();
                ulong length = MrSIDNative.strlen(szTemp);

                // length + 1 leaves room for the terminating null byte that strcpy_s copies.
                pAStr = (sbyte*)MrSIDNative.malloc(length + 1);

                MrSIDNative.strcpy_s(pAStr, length + 1, szTemp);
                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This object keeps ownership of the buffer, and the pointer is invalid after Dispose.
        /// </summary>
        public unsafe sbyte* GetAnsiCharArray()
        {
            return pAStr;
        }

        unsafe private void DisposeUnManagedResources()
        {
            MrSIDNative.free(pAStr);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnManagedResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
