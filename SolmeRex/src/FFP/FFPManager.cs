/*
 * Opens a WFP engine session with the dynamic flag and manages one provider, one sublayer and the
 * filters added under them. InstallEngine adds the provider and sublayer whose keys, generated in
 * NativeManager, every filter then references. Each FFPFilter is registered three times, on the
 * connect, flow-established and receive-accept ALE layers of its IP version, and the returned ids
 * are kept on the filter. A ManualResetEventSlim brackets each transaction, and managedFilters
 * lists the filters that have an id registered. RemoveEngine deletes the managed filters, then the
 * sublayer and the provider; Dispose closes the engine handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace SolmeRex.FFP
{
	internal class FFPManager : IDisposable
	{
		private const uint FWPM_SESSION_FLAG_DYNAMIC = 0x00000001;
		private const uint RPC_C_AUTHN_WINNT = 10;
		/// <summary>
		/// InstallEngine accepts this code as success when adding the provider or sublayer.
		/// </summary>
		private const uint FWP_E_ALREADY_EXISTS = 0x80320009;

		private string _sessionName;
		private string _providerName;
		private string _sublayerName;

		#region Native Manager
		public class NativeManager
		{
			public IntPtr m_hEngineHandle;
			public FWPM_SESSION0 m_engineSession;
			public FWPM_PROVIDER0 m_provider;
			public FWPM_SUBLAYER0 m_sublayer;
			/// <summary>
			/// The keys are generated per manager instance, so each instance has its own provider
			/// and sublayer keys.
			/// </summary>
			public GUID m_gProviderKey = WFPGuids.ToGUID(Guid.NewGuid());
			public GUID m_gSublayerKey = WFPGuids.ToGUID(Guid.NewGuid());
		}
		private NativeManager _nativeManager = new NativeManager();
		#endregion

		#region Filter Management

		public List<FFPFilter> CurrentFilters {
			get { return managedFilters; }
		}

		private List<FFPFilter> managedFilters = new List<FFPFilter>();
		#endregion
		#region Mutex like stuff for disposing
		private bool Disposed = false;
		#endregion
		#region Thread locks
		/// <summary>
		/// Starts signalled. Wait followed by Reset marks a transaction as in progress, and Set
		/// ends it.
		/// </summary>
		ManualResetEventSlim _transactionMres = new ManualResetEventSlim(true);
		#endregion
		public FFPManager(string sessionName, string providerName, string sublayerName) {
			// Prepare WFPSession
			_nativeManager.m_engineSession.flags = FWPM_SESSION_FLAG_DYNAMIC;
			_sessionName = sessionName;
			_nativeManager.m_engineSession.displayData.name = _sessionName;
			_providerName = providerName;
			_sublayerName = sublayerName;
			// A null server name opens the local engine. On a nonzero result the constructor
			// throws.
			uint openResult = WFPNativeMethods.FwpmEngineOpen0(null, RPC_C_AUTHN_WINNT, IntPtr.Zero, ref _nativeManager.m_engineSession, ref _nativeManager.m_hEngineHandle);
			if (openResult != 0)
				throw new Exception("Firewall engine failed to open.");
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only closes the engine handle; Dispose itself issues no delete calls for filters, the
		/// sublayer or the provider.
		/// </summary>
		public void Dispose(bool Disposing) {
			if (Disposed)
				return;
			if (Disposing) {
				// those that are IDisposable
			}
			// Clean Non-Managed Code
			if (_nativeManager.m_hEngineHandle != IntPtr.Zero) {
				WFPNativeMethods.FwpmEngineClose0(_nativeManager.m_hEngineHandle);
				_nativeManager.m_hEngineHandle = IntPtr.Zero;
			}
			Disposed = true;
		}

		~FFPManager() {
			Dispose(false);
		}

		/// <summary>
		/// Adds the provider and the sublayer in one transaction. Any result other than success or
		/// already-exists aborts the transaction and throws. The commit result decides the return
		/// value.
		/// </summary>
		public bool InstallEngine(UInt16 sublayerWeight) {
			// Engine
			_nativeManager.m_provider = new FWPM_PROVIDER0();
			_nativeManager.m_sublayer = new FWPM_SUBLAYER0();
			_nativeManager.m_sublayer.weight = sublayerWeight;
			_nativeManager.m_sublayer.displayData.name = _sublayerName;
			_nativeManager.m_provider.displayData.name = _providerName;
			uint result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
			_nativeManager.m_provider.providerKey = _nativeManager.m_gProviderKey;
			_nativeManager.m_sublayer.subLayerKey = _nativeManager.m_gSublayerKey;
			result = WFPNativeMethods.FwpmProviderAdd0(_nativeManager.m_hEngineHandle, ref _nativeManager.m_provider, IntPtr.Zero);
			if (result != 0 && result != FWP_E_ALREADY_EXISTS) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				throw new Exception(string.Format("Unable to add provider. {0}", result));
			}
			result = WFPNativeMethods.FwpmSubLayerAdd0(_nativeManager.m_hEngineHandle, ref _nativeManager.m_sublayer, IntPtr.Zero);
			if (result != 0 && result != FWP_E_ALREADY_EXISTS) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				throw new Exception(string.Format("Unable to add sublayer. {0}", result));
			}
			result = WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
			return result == 0;
		}

		public bool InstallEngine() {
			return InstallEngine(WFPConstants.SUBLAYER_DEFAULT_WEIGHT);
		}

		/// <summary>
		/// ClearFilters runs its own transaction before this one begins. The sublayer is then
		/// deleted before the provider, and a failed delete aborts and throws.
		/// </summary>
		public bool RemoveEngine() {
			ClearFilters();
			uint result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
			result = WFPNativeMethods.FwpmSubLayerDeleteByKey0(_nativeManager.m_hEngineHandle, ref _nativeManager.m_gSublayerKey);
			if (result != 0) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				throw new Exception(string.Format("Unable to remove sublayer. {0}", result));
			}
			result = WFPNativeMethods.FwpmProviderDeleteByKey0(_nativeManager.m_hEngineHandle, ref _nativeManager.m_gProviderKey);
			if (result != 0) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				throw new Exception(string.Format("Unable to remove provider. {0}", result));
			}
			result = WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
			return result == 0;
		}

		/// <summary>
		/// Wraps a single filter in a list so it gets the same three-layer handling in a single
		/// transaction.
		/// </summary>
		public void AddFilter(FFPFilter filter) {
			List<FFPFilter> filterList = new List<FFPFilter>();
			filterList.Add(filter);
			AddFilterList(filterList);
		}

		/// <summary>
		/// Every filter in the list is added inside one engine transaction, so one failure aborts
		/// all of them.
		/// </summary>
		public void AddFilterList(List<FFPFilter> filterList) {
			// Enter critical mres
			_transactionMres.Wait();
			_transactionMres.Reset();
			uint result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
			if (result != 0) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				_transactionMres.Set();
				throw new Exception(string.Format("Unable to add filter. Error code: {0}", result));
			}
			// What this batch adds to the managed list and the id lists is taken back when the
			// engine rolls it back.
			int managedCount = managedFilters.Count;
			// For example, a filter that had 3 ids and gains 2 before a failure is trimmed back to
			// 3 in the catch.
			List<int> idCounts = filterList.ConvertAll(x => x.internalFilterIdList.Count);
			try {
				foreach (FFPFilter filter in filterList) {
					GUID pInboundGUID = WFPGuids.ToGUID(filter.isIPv4 ? WFPGuids.FWPM_LAYER_ALE_AUTH_CONNECT_V4 : WFPGuids.FWPM_LAYER_ALE_AUTH_CONNECT_V6);
					GUID pForwardGUID = WFPGuids.ToGUID(filter.isIPv4 ? WFPGuids.FWPM_LAYER_ALE_FLOW_ESTABLISHED_V4 : WFPGuids.FWPM_LAYER_ALE_FLOW_ESTABLISHED_V6);
					GUID pOutboundGUID = WFPGuids.ToGUID(filter.isIPv4 ? WFPGuids.FWPM_LAYER_ALE_AUTH_RECV_ACCEPT_V4 : WFPGuids.FWPM_LAYER_ALE_AUTH_RECV_ACCEPT_V6);

					// Each layer needs a distinct filter key, so UpdateGUID runs between the adds;
					// the first add uses the key already on the filter.
					filter.Filter.m_filter.layerKey = pInboundGUID;
					// Passing false makes the call join the transaction opened above instead of
					// opening its own.
					AddFilterInternal(filter, false);
					filter.UpdateGUID();
					filter.Filter.m_filter.layerKey = pForwardGUID;
					AddFilterInternal(filter, false);
					filter.UpdateGUID();
					filter.Filter.m_filter.layerKey = pOutboundGUID;
					AddFilterInternal(filter, false);
				}
				result = WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
				if (result != 0) {
					WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
					_transactionMres.Set();
					throw new Exception(string.Format("Unable to add filter. Error code: {0}", result));
				}
			}
			catch {
				// For example, if managedFilters held 5 filters before the batch and 7 now, the
				// last 2 are removed.
				managedFilters.RemoveRange(managedCount, managedFilters.Count - managedCount);
				for (int i = 0; i < filterList.Count; i++)
					filterList[i].internalFilterIdList.RemoveRange(idCounts[i], filterList[i].internalFilterIdList.Count - idCounts[i]);
				throw;
			}
			_transactionMres.Set();
		}

		/// <summary>
		/// Writes this manager's provider key into a GUID block owned by the filter, which is
		/// allocated on the first add and reused after that. It then sets the sublayer key, adds
		/// the filter, records the returned id and lists the filter as managed on its first id.
		/// </summary>
		private ulong AddFilterInternal(FFPFilter filter, bool manageTransaction) {
			UInt32 result = 0;
			if (filter.Filter.m_filter.providerKey == IntPtr.Zero) {
				filter.Filter.m_filter.providerKey = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GUID)));
			}
			Marshal.StructureToPtr(_nativeManager.m_gProviderKey, filter.Filter.m_filter.providerKey, true);
			filter.Filter.m_filter.subLayerKey = _nativeManager.m_gSublayerKey;
			if (manageTransaction) {
				// Enter critical mres
				_transactionMres.Wait();
				_transactionMres.Reset();
				result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
				if (result != 0) {
					WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
					_transactionMres.Set();
					throw new Exception(string.Format("Unable to begin WPF transaction. Error code: {0}", result));
				}
			}
			ulong id = 0;
			FWPM_FILTER0 copyFilter = filter.GetNativeFilter();
			// id receives the engine's id for the new filter. On failure the transaction is
			// aborted and the event released, even when the caller owns the transaction.
			result = WFPNativeMethods.FwpmFilterAdd0(_nativeManager.m_hEngineHandle, ref copyFilter, IntPtr.Zero, ref id);
			if (result != 0) {
				WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
				_transactionMres.Set();
				throw new Exception(string.Format("Unable to add filter. Error code: {0}", result));
			}
			if (manageTransaction) {
				result = WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
				_transactionMres.Set();
				if (result != 0) {
					WFPNativeMethods.FwpmTransactionAbort0(_nativeManager.m_hEngineHandle);
					throw new Exception(string.Format("Unable to commit filter. Error code: {0}", result));
				}
			}
			filter.internalFilterIdList.Add(id);
			// A count of 1 means this was the filter's first id; Contains also prevents a
			// duplicate entry.
			if (filter.internalFilterIdList.Count <= 1 && !managedFilters.Contains(filter))
				managedFilters.Add(filter);
			return id;
		}

		public bool RemoveFilter(FFPFilter filter) {
			return RemoveFilterInternal(filter, true);
		}

		/// <summary>
		/// On success the filter is dropped from managedFilters; its id list is left as it is.
		/// </summary>
		private bool RemoveFilterInternal(FFPFilter filter, bool manageTransaction) {
			UInt32 result = 0;
			if (manageTransaction) {
				_transactionMres.Wait();
				_transactionMres.Reset();
				// The begin result seeds result, so a failed begin also makes the method return
				// false.
				result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
			}
			// Any failed delete or commit leaves result nonzero, so the filter stays managed.
			for (int i = 0; i < filter.internalFilterIdList.Count; i++)
				result |= WFPNativeMethods.FwpmFilterDeleteById0(_nativeManager.m_hEngineHandle, filter.internalFilterIdList[i]);
			if (manageTransaction) {
				result |= WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
				_transactionMres.Set();
			}
			if (result == 0) {
				managedFilters.Remove(filter);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Removes the filters in one transaction, walking backwards so RemoveAt keeps the lower
		/// indexes valid. Null entries are skipped and stay in the list. A successfully removed
		/// filter is taken out of the caller's list, except when that list is managedFilters, which
		/// RemoveFilterInternal already shrinks. The method returns true only if the commit
		/// succeeds and the list ends empty; for example, one failed delete out of three leaves
		/// Count at 1 and returns false.
		/// </summary>
		public bool RemoveFilterList(List<FFPFilter> filterList) {
			if (filterList.Count == 0) return true;
			_transactionMres.Wait();
			_transactionMres.Reset();
			uint result = WFPNativeMethods.FwpmTransactionBegin0(_nativeManager.m_hEngineHandle, 0);
			for (int i = filterList.Count - 1; i >= 0; i--)
				if (filterList[i] != null)
					if (RemoveFilterInternal(filterList[i], false) && filterList != managedFilters)
						filterList.RemoveAt(i);
			result = WFPNativeMethods.FwpmTransactionCommit0(_nativeManager.m_hEngineHandle);
			_transactionMres.Set();
			return result == 0 && filterList.Count == 0;
		}

		/// <summary>
		/// Passes managedFilters itself, so successful removals shrink that list directly, and true
		/// means it ended up empty.
		/// </summary>
		public bool ClearFilters() {
			return RemoveFilterList(managedFilters);
		}
	}
}
