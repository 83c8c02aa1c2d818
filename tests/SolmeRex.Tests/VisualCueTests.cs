/*
 * Shows a list box on a real form, draws and clears a VisualCue on it, and reads back the GDI log
 * file named by FWP_STANDIN_LOG. From that log it checks that clearing repeats the drawing's
 * calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolmeRex.Forms;
using Xunit;

namespace SolmeRex.Tests
{
    public class VisualCueTests
    {
        /// <summary>
        /// The cue on a shown list box, read back from the lines the GDI stand-in writes.
        /// </summary>
        [Fact]
        public void ClearInvertsTheDrawnCueAwayOnce()
        {
            var log = Path.GetTempFileName();
            // The variable names the log file to write; it is reset in finally so later tests
            // write none.
            Environment.SetEnvironmentVariable("FWP_STANDIN_LOG", log);
            try
            {
                using (var form = new Form())
                {
                    var listBox = new ListBox();
                    listBox.Items.AddRange(new object[] { "Item 0", "Item 1" });
                    form.Controls.Add(listBox);
                    form.Show();
                    var cue = new VisualCue(listBox);

                    cue.Clear();
                    Assert.Equal(VisualCue.NoVisualCue, cue.Index);
                    cue.Draw(1);
                    Assert.Equal(1, cue.Index);
                    cue.Clear();
                    Assert.Equal(VisualCue.NoVisualCue, cue.Index);

                    var lines = File.ReadAllLines(log);
                    // Four lines in all, with the last two exactly repeating the first two:
                    // clearing issues the drawing's own calls again, in the same mode.
                    Assert.Equal(4, lines.Length);
                    Assert.Equal(lines.Take(2), lines.Skip(2));
                    Assert.All(lines, x => Assert.EndsWith(" mode=6", x));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("FWP_STANDIN_LOG", null);
            }
        }
    }
}
