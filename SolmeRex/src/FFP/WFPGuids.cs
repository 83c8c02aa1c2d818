/*
 * GUIDs of Windows Filtering Platform layers and conditions. The layers are ALE receive-accept,
 * connect and flow-established, each in an IPv4 and an IPv6 form. The conditions are remote
 * address, local interface, remote port, application ID and user ID. ToGUID converts a managed
 * Guid into the GUID structure with its Data1 to Data4 fields.
 */
using System;

namespace SolmeRex.FFP
{
    class WFPGuids
    {
        public static readonly Guid FWPM_LAYER_ALE_AUTH_RECV_ACCEPT_V4 = new Guid("e1cd9fe7-f4b5-4273-96c0-592e487b8650");
        public static readonly Guid FWPM_LAYER_ALE_AUTH_RECV_ACCEPT_V6 = new Guid("a3b42c97-9f04-4672-b87e-cee9c483257f");
        public static readonly Guid FWPM_LAYER_ALE_AUTH_CONNECT_V4 = new Guid("c38d57d1-05a7-4c33-904f-7fbceee60e82");
        public static readonly Guid FWPM_LAYER_ALE_AUTH_CONNECT_V6 = new Guid("4a72393b-319f-44bc-84c3-ba54dcb3b6b4");
        public static readonly Guid FWPM_LAYER_ALE_FLOW_ESTABLISHED_V4 = new Guid("af80470a-5596-4c13-9992-539e6fe57967");
        public static readonly Guid FWPM_LAYER_ALE_FLOW_ESTABLISHED_V6 = new Guid("7021d2b3-dfa4-406e-afeb-6afaf7e70efd");

        public static readonly Guid FWPM_CONDITION_IP_REMOTE_ADDRESS = new Guid("b235ae9a-1d64-49b8-a44c-5ff3d9095045");
        public static readonly Guid FWPM_CONDITION_IP_LOCAL_INTERFACE = new Guid("4cd62a49-59c3-4969-b7f3-bda5d32890a4");
        public static readonly Guid FWPM_CONDITION_IP_REMOTE_PORT = new Guid("c35a604d-d22b-4e1a-91b4-68f674ee674b");
        public static readonly Guid FWPM_CONDITION_ALE_APP_ID = new Guid("d78e1e87-8644-4ea5-9437-d809ecefc971");
        public static readonly Guid FWPM_CONDITION_ALE_USER_ID = new Guid("af043a0a-b34d-4f86-979c-c90371af6e66");
        /// <summary>
        /// ToByteArray stores Data1, Data2 and Data3 little-endian, and BitConverter reads them in
        /// machine byte order, so on little-endian machines the numeric fields come back unchanged.
        /// For example, a Guid that starts e1cd9fe7-f4b5-4273 gives Data1 0xE1CD9FE7, Data2 0xF4B5
        /// and Data3 0x4273.
        /// </summary>
        public static GUID ToGUID(Guid guid)
        {
            GUID guid2 = new GUID();

            byte[] guidBytes = guid.ToByteArray();

            guid2.Data1 = BitConverter.ToUInt32(guidBytes, 0);
            guid2.Data2 = BitConverter.ToUInt16(guidBytes, 4);
            guid2.Data3 = BitConverter.ToUInt16(guidBytes, 6);
            // Data4 is a new 8-byte array that holds bytes 8 to 15 of the Guid in their original
            // order.
            guid2.Data4 = new byte[8];
            Array.Copy(guidBytes, 8, guid2.Data4, 0, 8);

            return guid2;
        }



    }
}
