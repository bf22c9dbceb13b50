/*
 * Converts structs to and from raw byte arrays by passing them through a temporary block of
 * unmanaged memory. The block's size comes from Marshal.SizeOf, and each method allocates, copies
 * and frees that block before it returns.
 */
using System.Runtime.InteropServices;

namespace CalriRen;

public class ByteSerializer
{
    public static T Deserialize<T>(byte[] bytes) where T : struct
    {
        // Only the first SizeOf<T> bytes of the input are read, so the array must be at least that
        // long or Marshal.Copy throws.
        int size = Marshal.SizeOf<T>();
        IntPtr buffer = Marshal.AllocHGlobal(size);
        Marshal.Copy(bytes, 0, buffer, size);
        T? structure = Marshal.PtrToStructure(buffer, typeof(T)) as T?;
        Marshal.FreeHGlobal(buffer);
        if (!structure.HasValue)
        {
            throw new Exception();
        }

        return structure.Value;
    }

    public static byte[] Serialize<T>(T obj) where T : struct
    {
        int size = Marshal.SizeOf(obj);
        byte[] bytes = new byte[size];
        IntPtr structureBytesPtr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(obj, structureBytesPtr, fDeleteOld: false);
        Marshal.Copy(structureBytesPtr, bytes, 0, size);
        Marshal.FreeHGlobal(structureBytesPtr);
        return bytes;
    }

    public static void Serialize<T>(T obj, byte[] bytes, int start = 0) where T : struct
    {
        int size = Marshal.SizeOf(obj);
        IntPtr buffer = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(obj, buffer, fDeleteOld: false);
        // The marshalled size, not the array's length, sets how many bytes land in the caller's
        // array from start onward.
        Marshal.Copy(buffer, bytes, start, size);
        Marshal.FreeHGlobal(buffer);
    }
}
