/*
 * Concrete condition types; each constructor sets the WFP field key and a typed condition value on
 * the inherited condition struct. A single port fits inline in the value union. A 64-bit LUID, a
 * port range or an address mask is written into the one block from AllocIntPtr and referenced by
 * pointer, so that block must outlive any filter that copies the struct. The match type stays
 * Equal from the base constructor unless a caller changes it afterwards.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
	internal class FFPInterfaceCondition : FFPCondition
	{
		/// <summary>
		/// Converts the adapter's IPv4 interface index to a LUID and tries the IPv6 index only if
		/// that returns nonzero; the &amp;&amp; short-circuits the second call.
		/// </summary>
		public FFPInterfaceCondition(NetworkInterface networkInterface) {
			Condition.setConditionType (WFPGuids.FWPM_CONDITION_IP_LOCAL_INTERFACE);
			FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0 {
				type = FWP_DATA_TYPE.FWP_UINT64
			};
			NET_LUID netLuid = new NET_LUID();
			if (NetNativeMethods.ConvertInterfaceIndexToLuid((uint)networkInterface.GetIPProperties().GetIPv4Properties().Index, ref netLuid) != 0 &&
				NetNativeMethods.ConvertInterfaceIndexToLuid((uint)networkInterface.GetIPProperties().GetIPv6Properties().Index, ref netLuid) != 0) { }
			// The LUID goes into an 8-byte block as one Int64, because FWP_UINT64 condition values
			// are passed by pointer.
			long[] tmp = {(long) netLuid.Value};
			conditionValue.Union.uint64 = AllocIntPtr(typeof(UInt64));
			Marshal.Copy(tmp, 0, conditionValue.Union.uint64, tmp.Length);
			Condition.setConditionValue(conditionValue);
		}
	}
	internal class FFPLuidInterfaceCondition : FFPCondition
	{
		public FFPLuidInterfaceCondition(ulong luid) {
			// A zero LUID is rejected before any memory is allocated.
			if (luid == 0) {
				throw new Exception("Invalid adapter LUID.");
			}
			Condition.setConditionType (WFPGuids.FWPM_CONDITION_IP_LOCAL_INTERFACE);
			FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0 {
				type = FWP_DATA_TYPE.FWP_UINT64
			};
			long[] tmp = {(long) luid};
			conditionValue.Union.uint64 = AllocIntPtr(typeof(UInt64));
			Marshal.Copy(tmp, 0, conditionValue.Union.uint64, tmp.Length);
			Condition.setConditionValue(conditionValue);
		}
	}
	internal class FFPPortCondition : FFPCondition
	{
		/// <summary>
		/// The port is stored inline in the union, so no unmanaged block is allocated.
		/// </summary>
		public FFPPortCondition(ushort port) {
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_IP_REMOTE_PORT);
			FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0() {
				@type = FWP_DATA_TYPE.FWP_UINT16
			};
			conditionValue.Union.uint16 = port;
			Condition.setConditionValue(conditionValue);
		}
		/// <summary>
		/// Both ends are stored as UINT16 values inside an FWP_RANGE0, and the range is marshalled
		/// into the tracked block. portMin is not compared with portMax.
		/// </summary>
		public FFPPortCondition(ushort portMin, ushort portMax) {
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_IP_REMOTE_PORT);
			FWP_RANGE0 conditionRange = new FWP_RANGE0();
			conditionRange.valueLow = new FWP_VALUE0() {
				type = FWP_DATA_TYPE.FWP_UINT16
			};
			conditionRange.valueLow.Union.uint16 = portMin;
			conditionRange.valueHigh = new FWP_VALUE0() {
				type = FWP_DATA_TYPE.FWP_UINT16
			};
			conditionRange.valueHigh.Union.uint16 = portMax;
			FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0() {
				type = FWP_DATA_TYPE.FWP_RANGE_TYPE
			};
			conditionValue.Union.rangeValue = AllocIntPtr(typeof(FWP_RANGE0));
			Marshal.StructureToPtr(conditionRange, conditionValue.Union.rangeValue , true);
			Condition.setConditionValue(conditionValue);
		}
	}
	internal class FFPIPv4DestinationCondition : FFPCondition
	{
		public FFPIPv4DestinationCondition(IPAddress ipAddress, IPAddress subnetMask) {
			FWP_V4_ADDR_AND_MASK v4subnet = new FWP_V4_ADDR_AND_MASK();
			if (ipAddress!=null)
				v4subnet.addr = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0));
			if (subnetMask!=null)
				v4subnet.mask = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0));
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_IP_REMOTE_ADDRESS);
			// The type and pointer are set directly on cFilterCondition instead of going through
			// setConditionValue.
			Condition.cFilterCondition.conditionValue.type = FWP_DATA_TYPE.FWP_V4_ADDR_MASK;
			Condition.cFilterCondition.conditionValue.Union.v4AddrMask = AllocIntPtr(typeof(FWP_V4_ADDR_AND_MASK));
			Marshal.StructureToPtr(v4subnet, Condition.cFilterCondition.conditionValue.Union.v4AddrMask, true);
		}
	}
	internal class FFPIPv6DestinationCondition : FFPCondition
	{
		/// <summary>
		/// The prefix length is stored as given, for example 64 for a /64. A null address leaves
		/// addr at its default.
		/// </summary>
		public FFPIPv6DestinationCondition(IPAddress ipAddress, Byte prefixLength) {
			FWP_V6_ADDR_AND_MASK v6subnet = new FWP_V6_ADDR_AND_MASK();
			v6subnet.prefixLength = prefixLength;
			if (ipAddress != null)
				v6subnet.addr = ipAddress.GetAddressBytes();
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_IP_REMOTE_ADDRESS);
			Condition.cFilterCondition.conditionValue.type = FWP_DATA_TYPE.FWP_V6_ADDR_MASK;
			Condition.cFilterCondition.conditionValue.Union.v6AddrMask = AllocIntPtr(typeof(FWP_V6_ADDR_AND_MASK));
			Marshal.StructureToPtr(v6subnet, Condition.cFilterCondition.conditionValue.Union.v6AddrMask, true);
		}
	}
	internal class FFPServiceCondition : FFPCondition
	{
		/// <summary>
		/// Always throws NotSupportedException, so no instance of this type is ever created.
		/// </summary>
		public FFPServiceCondition(string ServiceName) {
			throw new NotSupportedException("FFPServiceCondition is broken - WMI fails to retrieve SD - fix it if you need it!");
		}
	}
}
