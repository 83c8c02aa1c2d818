/*
 * Holds one WFP filter condition as a managed FWPM_FILTER_CONDITION0 that subclasses fill through
 * the nested setter helper. The base constructor defaults it to a local-interface field with an
 * equal match. Subclasses whose condition value is a pointer get that pointer from AllocIntPtr,
 * which tracks a single unmanaged block per instance. Dispose or the finalizer releases that block
 * through FreeIntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
	internal class FFPCondition : IDisposable
	{
		private bool Disposed = false;

		private IntPtr HGlobal = IntPtr.Zero;
		private Type HGlobalType = null;

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The tracked HGlobal is unmanaged, so it is freed on both the explicit and the finalizer
		/// path; the Disposed flag turns repeated calls into no-ops.
		/// </summary>
		public void Dispose(bool Disposing) {
			if (Disposed)
				return;
			if (Disposing) {
				// those that are IDisposable
			}
			// Clean Non-Managed Code
			if (HGlobal != IntPtr.Zero) {
				FreeIntPtr(HGlobal);
			}
			Disposed = true;
		}

		~FFPCondition() {
			Dispose(false);
		}

		public class FFPUnmanagedCondition
		{
			public FWPM_FILTER_CONDITION0 cFilterCondition;
			public void setConditionType(Guid key) {
				cFilterCondition.fieldKey = WFPGuids.ToGUID(key);
			}
			/// <summary>
			/// A match type other than Equal or NotEqual leaves the previous matchType unchanged.
			/// </summary>
			public void setMatchType(FFPFilter.FilterMatchType matchType) {
				switch (matchType) {
				case FFPFilter.FilterMatchType.Equal:
					cFilterCondition.matchType = FWP_MATCH_TYPE.FWP_MATCH_EQUAL;
					break;
				case FFPFilter.FilterMatchType.NotEqual:
					cFilterCondition.matchType = FWP_MATCH_TYPE.FWP_MATCH_NOT_EQUAL;
					break;
				}
			}
			public void setConditionValue(FWP_CONDITION_VALUE0 conditionValue) {
				cFilterCondition.conditionValue = conditionValue;
			}
		}

		public FFPUnmanagedCondition Condition = new FFPUnmanagedCondition();
		public FFPCondition() {
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_IP_LOCAL_INTERFACE);
			Condition.setMatchType(FFPFilter.FilterMatchType.Equal);
		}

		protected IntPtr AllocIntPtr(Type type) {
			// Only one block is tracked, so a second allocation before the first is freed throws
			// instead of losing the earlier pointer.
			if (HGlobal != IntPtr.Zero) { // We need to reaslocate memory, don't allow per instance per clas
				throw new Exception("FFPCondition can only track one allocation per instance, free the previous IntPtr first.");
			}
			HGlobalType = type;
			HGlobal = Marshal.AllocHGlobal(Marshal.SizeOf(HGlobalType));
			return HGlobal;
		}

		protected void FreeIntPtr(IntPtr Ptr) {
			// A pointer other than the tracked one is refused. DestroyStructure uses the recorded
			// type to release any fields inside the block before the block itself is freed.
			if (HGlobal != IntPtr.Zero && Ptr != HGlobal) {
				// Attempt to free unknown memory, we would be unable to free this when instance is disposed
				throw new Exception("Attempt to free unknown IntPtr");
			}
			// free memory, we're all clean
			Marshal.DestroyStructure(HGlobal, HGlobalType);
			Marshal.FreeHGlobal(HGlobal);
			HGlobal = IntPtr.Zero;
			HGlobalType = null;
		}

	}
}
