// Stand-in for Unity.Collections: FixedString64Bytes (UTF-8, at most 61 bytes) and the Allocator enum.
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    /// <summary>
    /// Only Temp and Persistent are here, with Unity's values; Unity's Allocator has further
    /// members such as TempJob.
    /// </summary>
    public enum Allocator
    {
        Temp = 2,
        Persistent = 4
    }

    [InlineArray(62)]
    internal struct FixedBytes62
    {
        private byte _element0;
    }

    /// <summary>An unmanaged string of at most 61 UTF-8 bytes, like Unity's; a longer text throws.</summary>
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        public const int UTF8MaxLengthInBytes = 61;

        private ushort _utf8LengthInBytes;
        private FixedBytes62 _bytes;

        public FixedString64Bytes(string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            byte[] utf8 = Encoding.UTF8.GetBytes(source);
            this = FromUtf8(utf8);
        }

        public string Value => ToString();

        internal static FixedString64Bytes FromUtf8(ReadOnlySpan<byte> utf8)
        {
            if (utf8.Length > UTF8MaxLengthInBytes)
            {
                throw new ArgumentException($"FixedString64Bytes: Truncation while copying a text of {utf8.Length} UTF-8 bytes (at most {UTF8MaxLengthInBytes})");
            }
            FixedString64Bytes result = default;
            utf8.CopyTo(result._bytes);
            result._utf8LengthInBytes = (ushort)utf8.Length;
            return result;
        }

        internal byte[] ToUtf8()
        {
            ReadOnlySpan<byte> all = _bytes;
            return all.Slice(0, _utf8LengthInBytes).ToArray();
        }

        public static implicit operator FixedString64Bytes(string source)
        {
            return new FixedString64Bytes(source);
        }

        public override string ToString()
        {
            ReadOnlySpan<byte> all = _bytes;
            return Encoding.UTF8.GetString(all.Slice(0, _utf8LengthInBytes));
        }

        public bool Equals(FixedString64Bytes other)
        {
            ReadOnlySpan<byte> mine = _bytes;
            ReadOnlySpan<byte> theirs = other._bytes;
            return _utf8LengthInBytes == other._utf8LengthInBytes
                && mine.Slice(0, _utf8LengthInBytes).SequenceEqual(theirs.Slice(0, other._utf8LengthInBytes));
        }

        public override bool Equals(object obj)
        {
            return obj is FixedString64Bytes other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
