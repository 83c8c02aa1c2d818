/*
 * Frames a command as one control byte followed by an optional UTF-8 payload. A packet is either
 * parsed from raw bytes or built from a PacketType and a string, and Serialize turns it back into
 * bytes.
 */
using System;
namespace SolmeRex
{
    public class RPCPacket
    {
        public enum PacketType
        {
            // Server Commands
            Pulse = 0x00,
            CloseConnection = 0x01,
            GetBuffer = 0x02,
            OpenVPNExecute = 0x30,
            OpenVPNIsRunning = 0x31,
            OpenVPNIsNotRunning = 0x32,
            BlockIP = 0x50,
            UnblockIP = 0x51,
            REPAIR_RESERVED = 0x70,
            RepairRASServices = 0x71,

            // Return Commands
            Failure = 0xff
        }

        byte _controlCode;
        byte[] _payload = new byte[0];

        /// <summary>
        /// rawData must hold at least one byte, since index 0 is read unguarded; a single byte
        /// leaves the payload empty.
        /// </summary>
        public RPCPacket(byte[] rawData)
        {
            _controlCode = rawData[0];

            if (rawData.Length > 1)
            {
                // Theres a payload
                _payload = new byte[rawData.Length - 1]; // Create the array with the appropriate size: total-1 header+payload
                Buffer.BlockCopy(rawData, 1, _payload, 0, (rawData.Length - 1));
            }
        }

        public RPCPacket(PacketType type, string payload = "")
        {
            
            _controlCode = (byte)type;
            _payload = System.Text.Encoding.UTF8.GetBytes(payload);
            
        }

        public byte[] Serialize()
        {
            // Example: a 3-byte payload gives a 4-byte array, with the control code at index 0 and
            // the payload at indexes 1 to 3.
            byte[] data = new byte[_payload.Length + 1];   // Control Byte + Payload
            data[0] = _controlCode;

            if (_payload.Length > 0)
            {
                // Copy the payload into the array
                Buffer.BlockCopy(_payload, 0, data, 1, _payload.Length);
            }

            return data;
        }

        public string GetPayload()
        {
            if (_payload != null)
                return System.Text.Encoding.UTF8.GetString(_payload);
            return "";
        }

        /// <summary>
        /// Returns the raw byte rather than a PacketType, so codes outside the enum pass through
        /// unchanged.
        /// </summary>
        public byte GetPacketType()
        {
            return _controlCode;
        }
    }
}
