/*
 * Converts the packet header to and from its fixed 10-byte wire form. GetBytes writes the four
 * fields at offsets 0, 2, 4 and 6, and Create reads them back from the same offsets, so the two
 * methods must change together. The copy constructor duplicates all four fields into a new object.
 */
using System;
using System.Buffers.Binary;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    /// <summary>
    /// The 10-byte header in front of every packet, little-endian: Version, PacketId and
    /// CommandType (2 bytes each), then DataLength (4 bytes), the payload size after the header.
    /// </summary>
    public class HeaderPacket
    {
        public ushort Version { get; set; }
        public ushort PacketId { get; set; }
        public CommandType CommandType { get; set; }
        public uint DataLength { get; set; }

        public HeaderPacket()
        {
        }

        public HeaderPacket(HeaderPacket other)
        {
            Version = other.Version;
            PacketId = other.PacketId;
            CommandType = other.CommandType;
            DataLength = other.DataLength;
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[10];
            BinaryPrimitives.WriteUInt16LittleEndian(bytes, Version);
            BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(2), PacketId);
            BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(4), (ushort)CommandType);
            // For example, a DataLength of 300 is written as the bytes 2C 01 00 00 at offsets 6 to
            // 9.
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(6), DataLength);
            return bytes;
        }

        /// <summary>
        /// Reads only the first 10 bytes and ignores anything after them; a buffer shorter than 10
        /// bytes makes a read throw before all fields are set.
        /// </summary>
        public void Create(byte[] buffer)
        {
            Version = BinaryPrimitives.ReadUInt16LittleEndian(buffer);
            PacketId = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(2));
            CommandType = (CommandType)BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(4));
            DataLength = BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(6));
        }
    }
}
