using System.Windows.Forms;

namespace SolmeRex.Forms
{
    /// <summary>
    /// A label that acts as a link button: its Click is the button's.
    /// </summary>
    public class LabelButton : Label
    {
    }
}
