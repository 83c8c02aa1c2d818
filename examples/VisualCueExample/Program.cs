using System;
using System.Windows.Forms;
using SolmeRex.Forms;

// Example: the drop cue that VisualCue draws on a list box, past its end, and on a sorted one.
internal static class Program
{
    private static void Main()
    {
        var listBox = new ListBox { Dock = DockStyle.Fill };
        listBox.Items.AddRange(new object[] { "Item 0", "Item 1", "Item 2" });
        var form = new Form { Text = "VisualCue example" };
        form.Controls.Add(listBox);
        form.Shown += (sender, e) =>
        {
            var cue = new VisualCue(listBox);
            foreach (var index in new[] { 1, 3, 0 })
            {
                listBox.Sorted = index == 0;
                cue.Draw(index);
                Console.WriteLine((listBox.Sorted ? "Sorted, " : "") + "Draw(" + index + "): Index " + cue.Index);
                cue.Clear();
                Console.WriteLine("Clear: Index " + cue.Index);
            }
            form.Close();
        };
        Application.Run(form);
    }
}
