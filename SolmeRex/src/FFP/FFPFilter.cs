/*
 * Builds one WFP filter definition in a managed FWPM_FILTER0 held by NativeFilter, plus an
 * unmanaged array that receives copies of condition structures. The constructor allocates that
 * array with room for WFPConstants.FFP_MAX_CONDITIONS entries and sets defaults. The Add*Condition
 * helpers construct FFPCondition subclasses, and AddCondition marshals each one into the next free
 * slot. The manager later fills internalFilterIdList and calls UpdateGUID when it registers the
 * same filter on several layers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
	internal class FFPFilter
	{
		private const uint WFP_ACTION_BLOCK = 0x00001001;
		private const uint WFP_ACTION_PERMIT = 0x00001002;
		private const uint FWPM_FILTER_FLAG_NONE = 0x00000000;
		private const uint FWPM_FILTER_FLAG_PERSISTENT = 0x00000008;

		public FFPFilter.NativeFilter Filter;

		#region Filter details

		public string Name {
			get { return Filter.m_filter.displayData.name; }
			set { Filter.m_filter.displayData.name = value; }
		}
		public FilterAction Action {
			get { return Filter.m_filter.action.type == WFP_ACTION_PERMIT ? FilterAction.Allow : FilterAction.Deny; }
			set { Filter.m_filter.action.type = value == FilterAction.Allow ? WFP_ACTION_PERMIT : WFP_ACTION_BLOCK; }
		}
		/// <summary>
		/// A weight of zero is stored with type FWP_EMPTY rather than as an explicit UINT8 zero;
		/// the getter reads uint8 either way.
		/// </summary>
		public byte Weight {
			get { return Filter.m_filter.weight.Union.uint8; }
			set {
				FWP_VALUE0 weightValue = new FWP_VALUE0();
				weightValue.type = value == 0 ? FWP_DATA_TYPE.FWP_EMPTY : FWP_DATA_TYPE.FWP_UINT8;
				weightValue.Union.uint8 = value;
				Filter.m_filter.weight = weightValue;
			}
		}

		/// <summary>
		/// The getter tests flags for equality, so any flag value other than exactly the persistent
		/// flag reads back as Soft.
		/// </summary>
		public FilterAuthority Authority {
			get { return Filter.m_filter.flags == FWPM_FILTER_FLAG_PERSISTENT ? FilterAuthority.Hard : FilterAuthority.Soft; }
			set { Filter.m_filter.flags = value == FilterAuthority.Hard ? FWPM_FILTER_FLAG_PERSISTENT : FWPM_FILTER_FLAG_NONE; }
		}
		/// <summary>
		/// Stored only in isIPv4, which the manager reads to choose between the V4 and V6 layers.
		/// </summary>
		public FilterIPVersion IPVersion {
			get { return isIPv4 ? FilterIPVersion.IPv4 : FilterIPVersion.IPv6; }
			set { isIPv4 = value == FilterIPVersion.IPv4; }
		}
		public enum FilterAction
		{
			Allow = 0,
			Deny,
		}
		public enum FilterAuthority
		{
			Soft = 0,
			Hard
		}
		public enum FilterIPVersion
		{
			IPv4 = 0,
			IPv6
		}
		public enum FilterMatchType
		{
			Equal = 0,
			NotEqual
		}
		#endregion
		#region Attributes
		/// <summary>
		/// Owns the two unmanaged blocks the FWPM_FILTER0 points to: providerKey, which the manager
		/// allocates, and the filterCondition array, which the FFPFilter constructor allocates.
		/// Each pointer is zeroed after it is freed.
		/// </summary>
		public class NativeFilter : IDisposable
		{
			public FWPM_FILTER0 m_filter;

			private bool Disposed = false;
			public void Dispose() {
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			public void Dispose(bool Disposing) {
				if (Disposed)
					return;
				if (Disposing) {
					// those that are IDisposable
				}
				// Clean Non-Managed Code
				if (m_filter.providerKey != IntPtr.Zero) {
					Marshal.FreeHGlobal(m_filter.providerKey);
					m_filter.providerKey = IntPtr.Zero;
				}
				if (m_filter.filterCondition != IntPtr.Zero) {
					Marshal.FreeHGlobal(m_filter.filterCondition);
					m_filter.filterCondition = IntPtr.Zero;
				}
				Disposed = true;
			}

			~NativeFilter() {
				Dispose(false);
			}
		}
		public bool isIPv4;
		/// <summary>
		/// Engine ids returned by FwpmFilterAdd0, one per layer this filter was added to; the
		/// manager deletes the filter by these ids.
		/// </summary>
		public List<ulong> internalFilterIdList;
		// The conditions whose memory filterCondition points into live as long as the filter.
		private List<FFPCondition> conditions = new List<FFPCondition>();
		#endregion
		/// <summary>
		/// A null or empty name becomes FFP-FILTER- followed by a new GUID. Every filter starts as
		/// Hard, which sets the persistent flag, and as IPv4. numFilterConditions starts at zero
		/// and also indexes the next free slot in the condition array.
		/// </summary>
		public FFPFilter(string filterName, FilterAction action, byte weight) {
			Filter = new FFPFilter.NativeFilter();
			Filter.m_filter.filterCondition = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FWPM_FILTER_CONDITION0)) * WFPConstants.FFP_MAX_CONDITIONS);
			Filter.m_filter.numFilterConditions = 0;
			if (string.IsNullOrEmpty(filterName)) {
				Guid newName = Guid.NewGuid();
				filterName = string.Format("FFP-FILTER-{0}", newName);
			}
			Name = filterName;
			Action = action;
			Weight = weight;
			Authority = FilterAuthority.Hard;
			IPVersion = FilterIPVersion.IPv4;
			internalFilterIdList = new List<ulong>();
		}

		public void AddCondition(FFPCondition condition) {
			// Writing a condition beyond FFP_MAX_CONDITIONS would go past the allocated array, so
			// the count is checked before any write.
			if (Filter.m_filter.numFilterConditions == WFPConstants.FFP_MAX_CONDITIONS) {
				throw new Exception("Condition maximum per filter has been reached.");
			}
			// The slot address is the base plus the entry size times the current count. For an
			// entry size of s, the third condition (count 2) lands at base + 2s.
			IntPtr FilterCondition = new IntPtr(Filter.m_filter.filterCondition.ToInt64() + Marshal.SizeOf(typeof(FWPM_FILTER_CONDITION0)) * Filter.m_filter.numFilterConditions);
			// The struct is copied by value, but any pointer in its value still refers to the
			// condition's own block; that is why the condition object is also kept in the
			// conditions list.
			Marshal.StructureToPtr(condition.Condition.cFilterCondition, FilterCondition, true);
			conditions.Add(condition);
			Filter.m_filter.numFilterConditions += 1;
		}
		public void AddApplicationCondition(string applicationPath) {
			this.AddCondition(new FFPApplicationCondition(applicationPath));
		}
		public void AddInterfaceCondition(NetworkInterface networkInterface) {
			this.AddInterfaceCondition(networkInterface, FilterMatchType.Equal);
		}
		/// <summary>
		/// The match type is applied after construction, so it replaces the Equal set by the base
		/// constructor.
		/// </summary>
		public void AddInterfaceCondition(NetworkInterface networkInterface, FilterMatchType matchType) {
			FFPInterfaceCondition ffpcondition = new FFPInterfaceCondition(networkInterface);
			ffpcondition.Condition.setMatchType(matchType);
			this.AddCondition(ffpcondition);
		}
		public void AddPortCondition(ushort port) {
			this.AddCondition(new FFPPortCondition(port));
		}
		public void AddPortRangeCondition(ushort minPort, ushort maxPort) {
			this.AddCondition(new FFPPortCondition(minPort, maxPort));
		}
		/// <summary>
		/// Reads the system interface table and adds one LUID condition with the given match type
		/// for each PPP interface. The table is freed in the finally block even when a condition
		/// throws.
		/// </summary>
		public void AddRasDeviceConditions(FilterMatchType matchType) {
			IntPtr tablePointer = new IntPtr();
			uint result = NetNativeMethods.GetIfTable2(ref tablePointer);
			if (result == 0) {
				try {
					MIB_IF_TABLE2 table = (MIB_IF_TABLE2)Marshal.PtrToStructure(tablePointer, typeof(MIB_IF_TABLE2));
					// The first row's offset is taken as the table struct's size minus one row
					// size, which is the header size when the struct ends with one embedded row.
					// Each later row follows rowSize bytes further on.
					int increment = Marshal.SizeOf(typeof(MIB_IF_TABLE2));
					int rowSize = Marshal.SizeOf(typeof(MIB_IF_ROW2));
					increment = increment - rowSize;
					List<MIB_IF_ROW2> Rows = new List<MIB_IF_ROW2>();
					IntPtr Row = new IntPtr(tablePointer.ToInt64() + increment);
					long i =0 ;
					while (i < table.NumEntries) {
						Rows.Add((MIB_IF_ROW2)Marshal.PtrToStructure(Row, typeof(MIB_IF_ROW2)));
						Row = new IntPtr(Row.ToInt64() + rowSize);
						i += 1;
					}
					foreach (MIB_IF_ROW2 ra in Rows) {
						// Each PPP row adds a condition. If there are more PPP interfaces than
						// free slots, AddCondition throws partway through, and the conditions
						// already added stay on the filter.
						if (ra.Type == NetConstants.IF_TYPE_PPP) {
							FFPLuidInterfaceCondition ffpcondition = new FFPLuidInterfaceCondition(ra.InterfaceLuid.Value);
							ffpcondition.Condition.setMatchType(matchType);
							this.AddCondition(ffpcondition);
						}
					}
				}
				finally {
					NetNativeMethods.FreeMibTable(tablePointer);
				}
			}
			else {
				throw new Exception("Cannot retrieve MIB_IF_TABLE2 data");
			}
		}
		public void AddIPv4DestinationCondition(IPAddress ipAddress, IPAddress subnetMask) {
			this.AddCondition(new FFPIPv4DestinationCondition(ipAddress, subnetMask));
		}
		/// <summary>
		/// Adding an IPv6 destination switches the whole filter to IPv6, so the manager registers
		/// it on the V6 layers.
		/// </summary>
		public void AddIPv6DestinationCondition(IPAddress ipAddress, Byte prefixLength) {
			this.AddCondition(new FFPIPv6DestinationCondition(ipAddress, prefixLength));
			if (!(IPVersion == FilterIPVersion.IPv6))
				IPVersion = FilterIPVersion.IPv6;
		}
		/// <summary>
		/// FFPServiceCondition's constructor always throws NotSupportedException, so this method
		/// always throws.
		/// </summary>
		public void AddServiceCondition(string ServiceName) {
			this.AddCondition(new FFPServiceCondition(ServiceName));
		}
		public FWPM_FILTER0 GetNativeFilter() {
			return Filter.m_filter;
		}

		public void UpdateGUID() { //Used to generate a unique guid on the filter for adding the same filter to different layers
			Filter.m_filter.filterKey = WFPGuids.ToGUID(Guid.NewGuid());
		}
	}
}
