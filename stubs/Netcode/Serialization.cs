// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): INetworkSerializable, BufferSerializer and
// FastBufferWriter/Reader, which really write and read bytes (little-endian; LocalNetworkService sends them over UDP).
using System;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    /// <summary>Marker parameter types that keep generic overloads apart, as in Netcode.</summary>
    public struct ForEnums
    {
    }

    public struct ForNetworkSerializable
    {
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    public struct BufferSerializerReader : IReaderWriter
    {
        private readonly FastBufferReader _reader;

        public BufferSerializerReader(FastBufferReader reader)
        {
            _reader = reader;
        }

        public bool IsReader => true;
        public FastBufferReader GetFastBufferReader() => _reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("This serializer reads: it has no writer");
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
        private readonly FastBufferWriter _writer;

        public BufferSerializerWriter(FastBufferWriter writer)
        {
            _writer = writer;
        }

        public bool IsReader => false;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("This serializer writes: it has no reader");
        public FastBufferWriter GetFastBufferWriter() => _writer;
    }

    /// <summary>Reads or writes each value in place. Only the value types that the game serializes are here
    /// (no unconstrained SerializeValue&lt;T&gt;, so the game's own Dictionary extensions are chosen).</summary>
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter _implementation;

        public BufferSerializer(TReaderWriter implementation)
        {
            _implementation = implementation;
        }

        public bool IsReader => _implementation.IsReader;
        public FastBufferReader GetFastBufferReader() => _implementation.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => _implementation.GetFastBufferWriter();

        /// <summary>True when that many bytes can still be read (reader) or written (writer).</summary>
        public bool PreCheck(int amount)
        {
            return IsReader ? GetFastBufferReader().TryBeginRead(amount) : GetFastBufferWriter().TryBeginWrite(amount);
        }

        public void SerializeValue(ref string s, bool oneByteChars = false)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out s, oneByteChars);
            else GetFastBufferWriter().WriteValueSafe(s, oneByteChars);
        }

        public void SerializeValue(ref int value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref long value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref ushort value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref bool value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref float value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref DateTime value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref Vector2 value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue(ref FixedString64Bytes value)
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue<TEnum>(ref TEnum value, ForEnums unused = default) where TEnum : unmanaged, Enum
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(in value);
        }

        public void SerializeValue<T>(ref T[] array, ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out array);
            else GetFastBufferWriter().WriteValueSafe(array);
        }

        /// <summary>Reading makes a new T and fills it; writing calls the value's NetworkSerialize.</summary>
        public void SerializeNetworkSerializable<T>(ref T value) where T : INetworkSerializable, new()
        {
            if (IsReader) GetFastBufferReader().ReadNetworkSerializable(out value);
            else GetFastBufferWriter().WriteNetworkSerializable(in value);
        }
    }

    /// <summary>A growable byte buffer up to maxSize. Copies share state (a class, where Unity's struct holds a pointer).</summary>
    public sealed class FastBufferWriter : IDisposable
    {
        private byte[] _buffer;
        private int _position;
        private int _length;
        private readonly int _maxCapacity;

        /// <summary>
        /// The allocator is ignored because the buffer is a managed array, where Unity's writer
        /// allocates native memory with it.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            _buffer = new byte[Math.Max(size, 0)];
            _maxCapacity = maxSize < size ? size : maxSize;
        }

        public int Length => Math.Max(_length, _position);

        /// <summary>Makes room for that many bytes at the position; false if it would pass maxSize.</summary>
        public bool TryBeginWrite(int bytes)
        {
            if (bytes < 0 || (long)_position + bytes > _maxCapacity)
            {
                return false;
            }
            int needed = _position + bytes;
            if (needed > _buffer.Length)
            {
                int newSize = Math.Min(_maxCapacity, Math.Max(needed, Math.Max(_buffer.Length * 2, 16)));
                Array.Resize(ref _buffer, newSize);
            }
            return true;
        }

        public byte[] ToArray()
        {
            byte[] result = new byte[Length];
            Array.Copy(_buffer, result, result.Length);
            return result;
        }

        /// <summary>
        /// There is nothing to release here, unlike Unity's writer, which frees its native buffer
        /// on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        private Span<byte> Reserve(int bytes)
        {
            if (!TryBeginWrite(bytes))
            {
                throw new OverflowException("Writing past the end of the buffer");
            }
            Span<byte> span = _buffer.AsSpan(_position, bytes);
            _position += bytes;
            _length = Math.Max(_length, _position);
            return span;
        }

        private void WriteUnmanaged<T>(T value) where T : unmanaged
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1));
            bytes.CopyTo(Reserve(bytes.Length));
        }

        public void WriteByteSafe(byte value)
        {
            Reserve(1)[0] = value;
        }

        public void WriteValueSafe(in bool value) => WriteUnmanaged((byte)(value ? 1 : 0));
        public void WriteValueSafe(in ushort value) => WriteUnmanaged(value);
        public void WriteValueSafe(in int value) => WriteUnmanaged(value);
        public void WriteValueSafe(in long value) => WriteUnmanaged(value);
        public void WriteValueSafe(in ulong value) => WriteUnmanaged(value);
        public void WriteValueSafe(in float value) => WriteUnmanaged(value);
        public void WriteValueSafe(in DateTime value) => WriteUnmanaged(value.ToBinary());

        public void WriteValueSafe(in Vector2 value)
        {
            WriteUnmanaged(value.x);
            WriteUnmanaged(value.y);
        }

        /// <summary>An int count of UTF-16 chars (or of bytes with oneByteChars), then the chars; null is written as -1.</summary>
        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            if (s == null)
            {
                WriteUnmanaged(-1);
                return;
            }
            WriteUnmanaged(s.Length);
            if (oneByteChars)
            {
                Span<byte> target = Reserve(s.Length);
                for (int i = 0; i < s.Length; i++)
                {
                    target[i] = (byte)s[i];
                }
            }
            else
            {
                MemoryMarshal.AsBytes(s.AsSpan()).CopyTo(Reserve(s.Length * sizeof(char)));
            }
        }

        public void WriteValueSafe(in FixedString64Bytes value)
        {
            byte[] utf8 = value.ToUtf8();
            WriteUnmanaged(utf8.Length);
            utf8.CopyTo(Reserve(utf8.Length));
        }

        public void WriteValueSafe(in NetworkBehaviourReference value)
        {
            value.Write(this);
        }

        public void WriteValueSafe<TEnum>(in TEnum value, ForEnums unused = default) where TEnum : unmanaged, Enum
        {
            WriteUnmanaged(value);
        }

        /// <summary>An int count (-1 for null), then each element's NetworkSerialize.</summary>
        public void WriteValueSafe<T>(T[] array, ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            if (array == null)
            {
                WriteUnmanaged(-1);
                return;
            }
            WriteUnmanaged(array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                WriteNetworkSerializable(in array[i]);
            }
        }

        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            T copy = value;
            copy.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
        }
    }

    /// <summary>Reads from a copy of the given bytes. Reading past the end throws OverflowException.</summary>
    public sealed class FastBufferReader : IDisposable
    {
        private readonly byte[] _buffer;
        private int _position;

        /// <summary>
        /// copyAllocator is ignored and the bytes are always copied into a managed array, where
        /// Unity's reader allocates its copy with that allocator.
        /// </summary>
        public FastBufferReader(ArraySegment<byte> buffer, Allocator copyAllocator, int length = -1, int offset = 0)
        {
            int count = length < 0 ? buffer.Count - offset : length;
            _buffer = new byte[count];
            Array.Copy(buffer.Array, buffer.Offset + offset, _buffer, 0, count);
        }

        public int Position => _position;
        public int Length => _buffer.Length;

        public bool TryBeginRead(int bytes)
        {
            return bytes >= 0 && (long)_position + bytes <= _buffer.Length;
        }

        /// <summary>
        /// There is nothing to release here, unlike Unity's reader, which frees its native copy on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        private ReadOnlySpan<byte> Take(int bytes)
        {
            if (!TryBeginRead(bytes))
            {
                throw new OverflowException("Reading past the end of the buffer");
            }
            ReadOnlySpan<byte> span = _buffer.AsSpan(_position, bytes);
            _position += bytes;
            return span;
        }

        private T ReadUnmanaged<T>() where T : unmanaged
        {
            return MemoryMarshal.Read<T>(Take(System.Runtime.CompilerServices.Unsafe.SizeOf<T>()));
        }

        public void ReadByteSafe(out byte value)
        {
            value = Take(1)[0];
        }

        public void ReadValueSafe(out bool value) => value = Take(1)[0] != 0;
        public void ReadValueSafe(out ushort value) => value = ReadUnmanaged<ushort>();
        public void ReadValueSafe(out int value) => value = ReadUnmanaged<int>();
        public void ReadValueSafe(out long value) => value = ReadUnmanaged<long>();
        public void ReadValueSafe(out ulong value) => value = ReadUnmanaged<ulong>();
        public void ReadValueSafe(out float value) => value = ReadUnmanaged<float>();
        public void ReadValueSafe(out DateTime value) => value = DateTime.FromBinary(ReadUnmanaged<long>());

        public void ReadValueSafe(out Vector2 value)
        {
            float x = ReadUnmanaged<float>();
            float y = ReadUnmanaged<float>();
            value = new Vector2(x, y);
        }

        public void ReadValueSafe(out string s, bool oneByteChars = false)
        {
            int length = ReadUnmanaged<int>();
            if (length == -1)
            {
                s = null;
                return;
            }
            if (length < 0)
            {
                throw new OverflowException("Invalid string length " + length);
            }
            if (oneByteChars)
            {
                ReadOnlySpan<byte> source = Take(length);
                char[] chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    chars[i] = (char)source[i];
                }
                s = new string(chars);
            }
            else
            {
                if ((long)length * sizeof(char) > int.MaxValue)
                {
                    throw new OverflowException("Reading past the end of the buffer");
                }
                s = new string(MemoryMarshal.Cast<byte, char>(Take(length * sizeof(char))));
            }
        }

        public void ReadValueSafe(out FixedString64Bytes value)
        {
            int length = ReadUnmanaged<int>();
            if (length < 0)
            {
                throw new OverflowException("Invalid FixedString64Bytes length " + length);
            }
            value = FixedString64Bytes.FromUtf8(Take(length));
        }

        public void ReadValueSafe(out NetworkBehaviourReference value)
        {
            value = NetworkBehaviourReference.Read(this);
        }

        public void ReadValueSafe<TEnum>(out TEnum value, ForEnums unused = default) where TEnum : unmanaged, Enum
        {
            value = ReadUnmanaged<TEnum>();
        }

        public void ReadValueSafe<T>(out T[] array, ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            int length = ReadUnmanaged<int>();
            if (length == -1)
            {
                array = null;
                return;
            }
            if (length < 0 || length > _buffer.Length - _position)
            {
                throw new OverflowException("Invalid array length " + length);
            }
            array = new T[length];
            for (int i = 0; i < length; i++)
            {
                ReadNetworkSerializable(out array[i]);
            }
        }

        public void ReadNetworkSerializable<T>(out T value) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }

        /// <summary>Fills the existing value (its NetworkSerialize reads into it).</summary>
        public void ReadNetworkSerializableInPlace<T>(ref T value) where T : INetworkSerializable
        {
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }
    }
}
