/*
 * Represents a ticket as four unsigned 32-bit fields that can come from JSON or be converted to
 * and from a byte buffer. The layout puts UserId at offset 0, SequenceNumber at 4, Time at 8 and
 * Checksum at 12, each in the machine's byte order as BitConverter uses it.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class HeadsetTicket
    {
        [JsonProperty("user_id")]
        public uint UserId;

        [JsonProperty("sequence_number")]
        public uint SequenceNumber;

        [JsonProperty("time")]
        public uint Time;

        [JsonProperty("checksum")]
        public uint Checksum;

        public HeadsetTicket()
        {
        }

        public HeadsetTicket(byte[] bytes)
        {
            UserId = BitConverter.ToUInt32(bytes, 0);
            SequenceNumber = BitConverter.ToUInt32(bytes, 4);
            Time = BitConverter.ToUInt32(bytes, 8);
            // Only a buffer of exactly 16 bytes sets Checksum; a 12-byte buffer leaves it 0, and a
            // buffer shorter than 12 bytes makes BitConverter throw.
            if(bytes.Length == 16)
            {
                Checksum = BitConverter.ToUInt32(bytes, 12);
            }
        }

        public byte[] GetBytes()
        {
            // The result is always 16 bytes, so it round-trips through the byte constructor with
            // the checksum included.
            byte[] bytes = new byte[16];
            Array.Copy(BitConverter.GetBytes(UserId), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, bytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(Time), 0, bytes, 8, 4);
            Array.Copy(BitConverter.GetBytes(Checksum), 0, bytes, 12, 4);
            return bytes;
        }

        public override string ToString()
        {
            return string.Format("[HeadsetTicket] UserId: {0}, SeqNumber: {1}, Time: {2}, Checksum: {3}", UserId, SequenceNumber, Time, Checksum);
        }

        public void UpdateChecksum()
        {
            byte[] bytes = new byte[12];
            Array.Copy(BitConverter.GetBytes(UserId), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, bytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(Time), 0, bytes, 8, 4);
        }
    }
}
