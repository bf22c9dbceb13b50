/*
 * Binary header for pipe messages, with fixed byte offsets for id, time, type, encryption flag and
 * body size.
 */
using System.Runtime.InteropServices;

namespace CalriRen.NPipe;

public enum MessageType
{
    Normal = 0,
    /// <summary>
    /// 메세지 - 인사
    /// </summary>
    Hello = 1
}

[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct NCommHeader
{
    [FieldOffset(0)] public uint Id;
	
    [FieldOffset(4)] public ulong TimeMillisec;
	
    [FieldOffset(12)] public MessageType MessageType;
	
    [FieldOffset(16)] public bool Encrypted;
	
    /// <summary>
    /// Starts at offset 17, right after the one-byte flag.
    /// </summary>
    [FieldOffset(17)] public uint BodySize;
}
