// Stand-in for Netcode for GameObjects' serialization buffers (Unity.Netcode): FastBufferWriter and
// FastBufferReader over a real byte buffer, and BytePacker/ByteUnpacker's variable-length integers.
// Both buffers are structs that share one backing store, so a copy passed by value (as BytePacker
// takes it) writes to and reads from the same bytes and position.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Netcode
{
    internal sealed class NetBuffer
    {
        internal byte[] Data;
        internal int Length;
        internal int Position;

        internal NetBuffer(int capacity) => Data = new byte[Math.Max(capacity, 16)];
        internal NetBuffer(byte[] bytes) { Data = bytes; Length = bytes.Length; }

        internal void Write(ReadOnlySpan<byte> bytes)
        {
            // This buffer grows on every write, while in Netcode for GameObjects a writer stops at
            // its maximum size (its initial size unless a larger one is given) and WriteValueSafe
            // throws OverflowException.
            if (Position + bytes.Length > Data.Length) Array.Resize(ref Data, Math.Max(Data.Length * 2, Position + bytes.Length));
            bytes.CopyTo(Data.AsSpan(Position));
            Position += bytes.Length;
            if (Position > Length) Length = Position;
        }

        internal ReadOnlySpan<byte> Read(int count)
        {
            if (count < 0 || Position + count > Length)
                throw new OverflowException($"Reading past the end of the buffer ({count} bytes at {Position} of {Length})");
            var span = new ReadOnlySpan<byte>(Data, Position, count);
            Position += count;
            return span;
        }

        internal static int SizeOf<T>() where T : unmanaged
        {
            T probe = default;
            return MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref probe, 1)).Length;
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        // Marker types that pick an overload, as in the woven code's `default(ForPrimitives)`.
        public struct ForPrimitives { }
        public struct ForNetworkSerializable { }

        private readonly NetBuffer _buffer;

        /// <summary>
        /// Only a size is taken here; the library's constructor also takes an Allocator and an
        /// optional maximum size.
        /// </summary>
        public FastBufferWriter(int initialSize) => _buffer = new NetBuffer(initialSize);

        public byte[] ToArray() => _buffer.Data.AsSpan(0, _buffer.Length).ToArray();
        /// <summary>
        /// Dispose does nothing in this stub, so the bytes stay readable afterwards; in Netcode for
        /// GameObjects it frees the buffer's memory.
        /// </summary>
        public void Dispose() { }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            T copy = value;
            _buffer.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref copy, 1)));
        }

        public void WriteValueSafe(in Vector3 value)
        {
            WriteValueSafe(value.x);
            WriteValueSafe(value.y);
            WriteValueSafe(value.z);
        }

        public void WriteValueSafe(in NetworkObjectReference value, ForNetworkSerializable unused = default) =>
            WriteValueSafe(value.NetworkObjectId);

        internal void WriteByte(byte b) => WriteValueSafe(b);
    }

    public struct FastBufferReader : IDisposable
    {
        private readonly NetBuffer _buffer;

        /// <summary>
        /// The reader reads the given array itself, so later changes to that array show up in
        /// reads; the library's reader copies the bytes into memory from the allocator it is given.
        /// </summary>
        public FastBufferReader(byte[] buffer) => _buffer = new NetBuffer(buffer ?? Array.Empty<byte>());
        public void Dispose() { }

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            value = MemoryMarshal.Read<T>(_buffer.Read(NetBuffer.SizeOf<T>()));
        }

        public void ReadValueSafe(out Vector3 value)
        {
            ReadValueSafe(out float x);
            ReadValueSafe(out float y);
            ReadValueSafe(out float z);
            value = new Vector3(x, y, z);
        }

        public void ReadValueSafe(out NetworkObjectReference value, FastBufferWriter.ForNetworkSerializable unused = default)
        {
            ReadValueSafe(out ulong id);
            value = new NetworkObjectReference { NetworkObjectId = id };
        }

        internal byte ReadByte()
        {
            ReadValueSafe(out byte b);
            return b;
        }
    }

    // Variable-length integers: 7 bits a byte, high bit set while more bytes follow; signed values
    // are zigzag-encoded first so small negative numbers stay short.
    public static class BytePacker
    {
        public static void WriteValueBitPacked(FastBufferWriter writer, int value) => WriteValueBitPacked(writer, (uint)((value << 1) ^ (value >> 31)));
        public static void WriteValueBitPacked(FastBufferWriter writer, uint value) => WriteValueBitPacked(writer, (ulong)value);

        public static void WriteValueBitPacked(FastBufferWriter writer, ulong value)
        {
            do
            {
                var b = (byte)(value & 0x7F);
                value >>= 7;
                if (value != 0) b |= 0x80;
                writer.WriteByte(b);
            } while (value != 0);
        }
    }

    public static class ByteUnpacker
    {
        public static void ReadValueBitPacked(FastBufferReader reader, out int value)
        {
            ReadValueBitPacked(reader, out uint raw);
            value = (int)(raw >> 1) ^ -(int)(raw & 1);
        }

        public static void ReadValueBitPacked(FastBufferReader reader, out uint value)
        {
            ReadValueBitPacked(reader, out ulong raw);
            value = checked((uint)raw);
        }

        public static void ReadValueBitPacked(FastBufferReader reader, out ulong value)
        {
            value = 0;
            for (var shift = 0; ; shift += 7)
            {
                if (shift > 63) throw new OverflowException("Bit-packed value is longer than 64 bits");
                var b = reader.ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return;
            }
        }
    }
}
