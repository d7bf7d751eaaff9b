using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Geosoft.GX.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HVProfilerPro.Tests
{
    /// <summary>Drives a tool's dialog as a user would, and reads back what it wrote.</summary>
    internal static class Ui
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>A new folder, made the current one (the tools write logs and grids there).</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hvpro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The current directory is process-wide, so tests that each call this must not run at
            // once; the assembly disables test parallelization for that reason.
            Directory.SetCurrentDirectory(folder);
            return folder;
        }

        public static T Get<T>(object form, string name) { return (T)form.GetType().GetField(name, Private).GetValue(form); }

        /// <summary>Raises the file box's Browsed event as a pick with the browse button does.</summary>
        public static void Pick(FileEditControl box, string file)
        {
            // Setting the value alone does not raise Browsed, so the handler is invoked by hand.
            // The event's backing field stays null until a handler is attached, and the call then
            // throws.
            box.SetCurrentValue(file);
            ((EventHandler)typeof(FileEditControl).GetField("Browsed", Private).GetValue(box))(box, EventArgs.Empty);
        }

        public static void Click(object form, string button) { Get<Button>(form, button).PerformClick(); }

        /// <summary>
        /// Runs the tool as Oasis montaj does (Run shows the dialog); once it is shown the script runs, then OK closes it.
        /// Returns each message box as "caption: text"; Yes/No boxes are answered with <paramref name="answer"/>.
        /// </summary>
        public static List<string> Drive(BaseForm form, Action script, DialogResult answer = DialogResult.No)
        {
            List<string> messages = new List<string>();
            // Both timers tick on the UI thread, so they still fire while Run's modal dialog is
            // pumping messages.
            Timer boxes = new Timer { Interval = 50 };
            boxes.Tick += (s, e) =>
            {
                // Message boxes are matched by type name. ToList copies the list first, because
                // closing a box changes Application.OpenForms while it is being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", Private).GetValue(box));
                    // Setting DialogResult on a modal form closes it, which returns control to the
                    // code that showed the box.
                    box.DialogResult = answer;
                }
            };
            Timer start = new Timer { Interval = 50 };
            start.Tick += (s, e) =>
            {
                // The timer is stopped first so the script runs only once.
                start.Stop();
                try { script(); }
                finally { Click(form, "m_btnOK"); }
            };
            // This is wired before Run because Run blocks until the dialog closes.
            form.Shown += (s, e) => start.Start();
            boxes.Start();
            try { form.GetType().GetMethod("Run").Invoke(form, null); }
            finally { boxes.Stop(); boxes.Dispose(); start.Dispose(); form.Dispose(); }
            return messages;
        }

        /// <summary>
        /// Writes a Grilla ASCII file like DESIGN.md's sample; sample(i) gives row i's values.
        /// </summary>
        public static string Grilla(string file, string siteId, Func<int, double[]> sample, string channels = "NS EW Z", string traceLength = "0h02'00''",
            string latitude = "45\u00b030'15.20\" N", string longitude = "11\u00b020'05.00\" E", int rows = 3840)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("// Grilla ASCII export");
            text.AppendLine("Site ID: " + siteId);
            text.AppendLine("Instrument: TRZ-0045/01-10");
            text.AppendLine("Data format: 16 byte");
            // The channel count is taken from the header names. For example, "NS EW Z" gives 3.
            text.AppendLine("No. of channels: " + channels.Split(' ').Length);
            text.AppendLine("Sampling rate: 32 Hz");
            text.AppendLine("Start recording: 12/05/10 10:23:45");
            text.AppendLine("End recording: 12/05/10 10:25:45");
            text.AppendLine("Trace length: " + traceLength);
            text.AppendLine("Latitude: " + latitude);
            text.AppendLine("Longitude: " + longitude);
            text.AppendLine("Altitude: 120.5 m");
            text.AppendLine(channels);
            for (int i = 0; i < rows; i++)
                text.AppendLine(string.Join(" ", sample(i).Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            File.WriteAllText(file, text.ToString(), Encoding.UTF8);
            return file;
        }

        /// <summary>
        /// Imports one Grilla file through the import dialog: line and station from its Site ID, the given slice length.
        /// </summary>
        public static List<string> Import(string grilla, string database, string sliceLength = "60", bool log = false)
        {
            HVProfilerProProcessing.HVProfilerProImport form = new HVProfilerProProcessing.HVProfilerProImport();
            return Drive(form, () =>
            {
                Pick(Get<FileEditControl>(form, "FileLoadGrilla"), grilla);
                Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                Get<CheckBox>(form, "checkBox_UseSiteID").Checked = true;
                Get<ComboBox>(form, "comboBox_SliceLength").SelectedItem = sliceLength;
                Get<CheckBox>(form, "checkBoxGenerateLog").Checked = log;
                Click(form, "buttonImportData");
            });
        }

        /// <summary>
        /// Runs HVSR processing on the database with the dialog's defaults.
        /// </summary>
        public static List<string> Hvsr(string database, bool log = false)
        {
            HVProfilerProHVSRProcessing.HVProfilerProHVSRImport form = new HVProfilerProHVSRProcessing.HVProfilerProHVSRImport();
            return Drive(form, () =>
            {
                Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                Get<CheckBox>(form, "checkBoxGenerateLog").Checked = log;
                Click(form, "buttonProcessData");
            });
        }

        /// <summary>A line's channel, read back through the database: one array a record.</summary>
        public static double[][] Read(string database, string line, string channel)
        {
            CDB db = CDB.Open(database, "SUPER", "");
            CLST lines = CLST.Create(64);
            db.SelectedLineLST(lines);
            int lineSymb = lines.iGetInt(1, lines.iFindItem(0, line));
            int chan = db.FindChan(channel);
            Assert.NotEqual(-1, chan);
            int width = db.iGetColVA(chan);
            // Array channels come back with one row per record. A single-value channel is wrapped
            // into one-element arrays, so callers handle both shapes alike.
            if (width > 1)
            {
                CVA va = CVA.CreateExt(Constant.GS_DOUBLE, 0, width);
                db.GetChanVA(lineSymb, chan, va);
                return Enumerable.Range(0, va.iLen()).Select(r => Enumerable.Range(0, width).Select(c => va.rGetReal(r, c)).ToArray()).ToArray();
            }
            CVV vv = CVV.CreateExt(Constant.GS_DOUBLE, 0);
            db.GetChanVV(lineSymb, chan, vv);
            return Enumerable.Range(0, vv.iLength()).Select(r => new[] { vv.rGetReal(r) }).ToArray();
        }

        /// <summary>
        /// Only the first element of each record is kept.
        /// </summary>
        public static double[] Column(string database, string line, string channel) { return Read(database, line, channel).Select(r => r[0]).ToArray(); }
    }
}
