// The example host's clash grouping pane actions (issue J9): the pane driven through its WinForms
// controls as a user would (tick a test or an option, pick a rule's choices, add a rule, Apply),
// the pane's state printed after each, and a PNG of the main window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Clash;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class Grouping
    {
        const string PaneId = "NWI.Clash.Grouping.JALRANIX";

        static Control Pane => Host.Gui.MainWindow.Panes.FirstOrDefault(p => p.Key.Id == PaneId).Value?.Controls[0]
            ?? throw new InvalidOperationException("the clash grouping pane is not shown");

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        static List<FlowLayoutPanel> Rules => All(Pane).OfType<FlowLayoutPanel>().Where(p => p.Controls.OfType<Button>().Any(b => b.Text == "Remove")).ToList();

        /// <summary>The pane: tests (ticked), rules (their enabled choices), ticked options, the preview, Apply.</summary>
        public static string State()
        {
            var tests = All(Pane).OfType<CheckedListBox>().Single();
            var rules = Rules.Select((r, i) => $"rule {i + 1}: " + string.Join(" / ", r.Controls.OfType<ComboBox>().Where(c => c.Enabled).Select(c => c.SelectedItem ?? "?")));
            var ticked = All(Pane).OfType<CheckBox>().Where(b => b.Checked).Select(b => b.Text);
            var preview = All(Pane).OfType<Label>().Single(l => l.Text.StartsWith("Preview:")).Text;
            var apply = All(Pane).OfType<Button>().Single(b => b.Text == "Group");
            return string.Join("\n", new[] { "tests: " + string.Join(", ", tests.Items.Cast<string>().Select((t, i) => (tests.GetItemChecked(i) ? "[x] " : "[ ] ") + t)) }
                .Concat(rules).Concat(new[] { "ticked: " + string.Join(", ", ticked), preview.Replace("\n", "; "), "Group button " + (apply.Enabled ? "enabled" : "disabled") }));
        }

        /// <summary>"[file.png]": the pane's state; saves the main window as a PNG when a path is given.</summary>
        public static string Show(string path)
        {
            if (path == null) return State();
            var window = Host.Gui.MainWindow;
            using (var image = new Bitmap(window.ClientSize.Width, window.ClientSize.Height))
            {
                Paint(window, image, Point.Empty);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                image.Save(path, ImageFormat.Png);
            }
            return State() + "\nsaved " + path;
        }

        /// <summary>Paints the control and its visible children as WinForms would on screen, lists' and drop-downs' items too (Mono draws those in OnPaintInternal; Xvfb's screen is smaller than the window; Mono's DrawToBitmap leaves out children).</summary>
        static void Paint(Control control, Bitmap image, Point at)
        {
            using (var g = Graphics.FromImage(image))
            {
                g.SetClip(new Rectangle(at, control.Size));
                g.TranslateTransform(at.X, at.Y);
                var args = new PaintEventArgs(g, control.ClientRectangle);
                foreach (var method in new[] { "OnPaintBackground", "OnPaintInternal", "OnPaint" })
                    typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(control, new object[] { args });
            }
            foreach (Control child in control.Controls.Cast<Control>().Where(c => c.Visible).Reverse())
                Paint(child, image, new Point(at.X + child.Left, at.Y + child.Top));
        }

        /// <summary>"<text>": ticks or unticks a test in the list or an option box by its text.</summary>
        public static string Check(string text)
        {
            var tests = All(Pane).OfType<CheckedListBox>().Single();
            var index = tests.Items.IndexOf(text);
            if (index >= 0) tests.SetItemChecked(index, !tests.GetItemChecked(index));
            else { var box = All(Pane).OfType<CheckBox>().Single(b => b.Text == text); box.Checked = !box.Checked; }
            return State();
        }

        /// <summary>"<n> <choice>, <choice>...": picks each choice in the first enabled list of rule n that offers it ("Remove": its Remove button).</summary>
        public static string Rule(string argument)
        {
            var p = argument.Split(new[] { ' ' }, 2);
            var row = Rules[int.Parse(p[0]) - 1];
            foreach (var choice in p[1].Split(',').Select(c => c.Trim()))
                if (choice == "Remove") row.Controls.OfType<Button>().Single().PerformClick();
                else row.Controls.OfType<ComboBox>().First(c => c.Enabled && c.Items.Contains(choice)).SelectedItem = choice;
            return State();
        }

        /// <summary>Clicks a button by its text ("Add rule", "Group"); after Group, prints the clash tests.</summary>
        public static string Click(string text)
        {
            All(Pane).OfType<Button>().Single(b => b.Text == text).PerformClick();
            return State() + (text == "Group" ? "\n" + Host.MainDocument.GetClash().TestsData.Print() : "");
        }
    }
}
