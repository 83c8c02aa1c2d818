/*
 * Raises each handler of a delegate in turn with the same arguments. A handler whose target
 * implements ISynchronizeInvoke is posted to that target's thread without waiting; any other
 * handler runs synchronously on the caller's thread.
 */
using System;
using System.ComponentModel;

namespace SolmeRex.Actions
{
    public partial class Action
    {        
        public void RaiseEventOnUIThread(Delegate theEvent, object[] args) {
            if (theEvent == null)
                return;

            foreach (var d in theEvent.GetInvocationList()) 
            {               
                var ctx = d.Target as ISynchronizeInvoke;
                if (ctx == null)
                {
                    d.DynamicInvoke(args);
                }
                else {
                    try
                    {
                        // Exceptions from BeginInvoke are discarded so the remaining handlers
                        // still run.
                        ctx.BeginInvoke(d, args);
                    }
                    catch { 
                    }
                }
            }
        }
    }
}
