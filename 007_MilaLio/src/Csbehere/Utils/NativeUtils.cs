using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.IO.Compression;

namespace Csbehere.Utils
{
    public static class NativeUtils
    {
        /// <summary>
        /// Prevede array byte na strukturu typu TStruct
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static T ByteArrayToStructure<T>(byte[] bytes)
        {
            // The array is pinned so the GC cannot move it while its address is being read; if the
            // bytes are shorter than T, the read goes past the end of the buffer.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            // Free is skipped when PtrToStructure throws, which leaves the handle pinned.
            handle.Free();
            return stuff;
        }

        /// <summary>
        /// Serializuje strukturu do byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static byte[] StructureToByteArray<T>(T t)
        {
            // The size is the marshalled size of the value, which can differ from its managed size
            // when the layout or marshalling attributes change it.
            int size = Marshal.SizeOf(t);
            byte[] array = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            // fDeleteOld is false because the unmanaged block is newly allocated and holds no
            // earlier structure whose fields would need freeing.
            Marshal.StructureToPtr(t, ptr, false);
            Marshal.Copy(ptr, array, 0, size);
            // A throw from StructureToPtr or Copy skips this call, and the unmanaged block is
            // never freed.
            Marshal.FreeHGlobal(ptr);
            return array;
        }

        /// <summary>
        /// prevede pole byte na jine pole (casting) pozor pouze verejne struktury !!!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static T[] InterpretAs<T>(this byte[] buffer) where T : struct
        {
            return ReinterpretAsOfType<T>(buffer, buffer.Length);
        }

        /// <summary>
        /// prevede pole byte na jine pole (casting) pozor pouze verejne struktury !!!
        /// lepsi nez Marshal.Copy
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static T[] ReinterpretAsOfType<T>(this byte[] buffer, int size) where T : struct
        {
            // throws
            int eltsize = Marshal.SizeOf<T>();
            // For example, 10 bytes read as a 4-byte T throws, while 12 bytes gives an array of 3
            // elements.
            if (size%eltsize!=0)
            {
                throw new InvalidOperationException("Total size is not multiple of type size");
            }
            
            var array = new T[size / eltsize];

            GCHandle gh = GCHandle.Alloc(array, GCHandleType.Pinned);

            try
            {
                IntPtr pp = gh.AddrOfPinnedObject();
                // The bytes are copied in raw order with no endianness or field conversion, so T
                // must be blittable with a matching layout.
                Marshal.Copy(buffer, 0, pp, size);
            }
            finally
            {
                if (gh.IsAllocated)
                    gh.Free();
            }

            return array;

        }

        /// <summary>
        /// cast
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        public static byte[] ToByteArray<T>(this T value) where T : struct
        {
            return StructureToByteArray(value);
        }

        /// <summary>
        /// cast
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        public static void Write<T>(this NetworkStream stream, T value) where T : struct
        {
            byte[] bytearray = StructureToByteArray(value);
            stream.Write(bytearray, 0, bytearray.Length);
        }

        /// <summary>
        /// wrapper
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Read<T>(this NetworkStream stream, out T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];

            // A single Read can return fewer bytes than were asked for even when the stream is
            // healthy, so reads repeat until the struct is complete; 0 means the peer has closed.
            int buflength = 0;
            int n;
            while (buflength < bytes.Length && (n = stream.Read(bytes, buflength, bytes.Length - buflength)) > 0)
                buflength += n;

            if (buflength != bytes.Length)
            {
                throw new InvalidOperationException("Unexpected buffer size");
            }

            value = NativeUtils.ByteArrayToStructure<T>(bytes);

            return buflength;
        }



        /// <summary>
        /// wrapper metoda pro zapis  byte[] na network stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="buffer"></param>
        public static void Write(this NetworkStream stream, byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

    }


}
