/*
 * TabControl that answers window message 4904 with 1 at run time and skips base handling for it.
 */
using System.Windows.Forms;

namespace SolmeRex.Forms
{
	class WizardTab : TabControl
	{
		protected override void WndProc(ref Message m)
		{
			if (!DesignMode && (m.Msg == 4904))
				m.Result = (System.IntPtr)1;  
			else
				base.WndProc(ref m);  
		}
	}
}
