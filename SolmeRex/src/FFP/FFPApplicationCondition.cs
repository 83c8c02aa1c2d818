using SolmeRex.FFP;
using System;
using System.IO;

namespace SolmeRex.FFP
{
	internal class FFPApplicationCondition : FFPCondition
	{
		public FFPApplicationCondition(string applicationPath)
		{
			Condition.setConditionType(WFPGuids.FWPM_CONDITION_ALE_APP_ID);
			if (string.IsNullOrEmpty(applicationPath))
			{
				//  We're going to match against an empty blob
				FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0() {
					@type = FWP_DATA_TYPE.FWP_EMPTY
				};
				Condition.setConditionValue(conditionValue);
				// This has to be a negation... A crap ton of processes don't
				// even have blobs set.
				Condition.setMatchType(FFPFilter.FilterMatchType.NotEqual);
			}
			else {
				if (!File.Exists(applicationPath))
					throw new Exception("Application does not exist.");
				FWP_CONDITION_VALUE0 conditionValue = new FWP_CONDITION_VALUE0() {
					@type = FWP_DATA_TYPE.FWP_BYTE_BLOB_TYPE
				};
				IntPtr byteBlob = IntPtr.Zero;
				uint result = WFPNativeMethods.FwpmGetAppIdFromFileName0(applicationPath, ref byteBlob);
				conditionValue.Union.byteBlob = byteBlob;
				Condition.setConditionValue(conditionValue);
			}
		}
	}
}
