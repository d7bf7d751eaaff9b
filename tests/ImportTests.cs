/*
 * Drives the Grilla import dialog and checks what it shows and what it stores. Test files come
 * from Ui.Grilla, with row values computed from the row index, so any stored sample can be matched
 * to its row. A single import is checked for its header labels, result message, per-slice records,
 * converted date, time and coordinates, sample placement and database META. Further tests cover
 * re-importing, slice widths that disagree with the database, header parsing rules, an empty line
 * number and batch mode.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GX.Controls;
using HVProfilerProProcessing;
using Xunit;

namespace HVProfilerPro.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Each column is a different multiple of the row index (NS 0.001 i, EW -0.002 i, Z 0.003
        /// i), so a stored value gives away both its row and its column.
        /// </summary>
        private static double[] Sample(int i) { return new[] { i * 0.001, -i * 0.002, i * 0.003 }; }

        [Fact]
        public void ImportsAGrillaFileIntoANewDatabase()
        {
            string folder = Ui.NewFolder();
            // 3840 rows at 32 Hz make 120 s, matching the header's two-minute trace length.
            string grilla = Ui.Grilla(Path.Combine(folder, "site25.dat"), "L100, 25", Sample);
            string database = Path.Combine(folder, "survey.gdb");
            HVProfilerProImport form = new HVProfilerProImport();
            string[] header = null;
            string line = null, station = null;
            var messages = Ui.Drive(form, () =>
            {
                Ui.Pick(Ui.Get<FileEditControl>(form, "FileLoadGrilla"), grilla);
                header = new[] { "infoLabelSiteID", "infoLabelNumberOfChannels", "infoLabelStartRecording", "infoLabelDuration", "infoLabelLatitude", "infoLabelLongitude", "infoLabelAltitude", "infoLabelSampleRate", "infoLabelNumberOfSamples" }
                    .Select(n => Ui.Get<InfoLabel>(form, n).TextRight.Trim()).ToArray();
                // The Site ID box is checked before the line and station boxes are read, and they
                // then hold the Site ID's two parts.
                Ui.Get<CheckBox>(form, "checkBox_UseSiteID").Checked = true;
                line = Ui.Get<TextBox>(form, "textBox_LineNumber").Text;
                station = Ui.Get<TextBox>(form, "textBox_StationNumber").Text;
                Ui.Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                Ui.Get<CheckBox>(form, "checkBoxGenerateLog").Checked = true;
                Ui.Click(form, "buttonImportData");
            });

            Assert.Equal(new[] { "L100, 25", "3", "12/05/10 10:23:45", "120", "45\u00b030'15.200\"N", "11\u00b020'05.000\"E", "120.5", "32", "3840" }, header);
            Assert.Equal(new[] { "L100", "25" }, new[] { line, station });
            // 120 s cut into 60 s slices gives 2 slices. The result text joins its parts with
            // Environment.NewLine.
            Assert.Equal("GrillaImport: Number of data imported: 3840" + Environment.NewLine + " Stored using 2 time slices" + Environment.NewLine + "Number of duplicates: 0", Assert.Single(messages));
            Assert.True(File.Exists(Path.Combine(folder, "survey_GrillaImport_log.txt")));

            // There are three records: slice 0 spans the whole 120 s recording, and slices 1 and 2
            // cover 60 s each.
            Assert.Equal(new double[] { 0, 1, 2 }, Ui.Column(database, "L100", "TimeSlice"));
            Assert.Equal(new double[] { 120, 60, 60 }, Ui.Column(database, "L100", "Duration"));
            Assert.Equal(new double[] { 25, 25, 25 }, Ui.Column(database, "L100", "Station"));
            Assert.Equal(new double[] { 32, 32, 32 }, Ui.Column(database, "L100", "SampleRate"));
            // Date is a decimal year: 131 whole days plus 10:23:45 as a fraction of a day, all
            // over 365.
            double start = 2010 + (131 + (10 + 23 / 60d + 45 / 3600d) / 24) / 365;
            Assert.Equal(start, Ui.Column(database, "L100", "Date")[0], 9);
            // Times are decimal hours: 10 + 23/60 + 45/3600 = 10.395833, then 1/60 h (60 s) later
            // for each further record.
            Assert.Equal(new[] { 10.395833, 10.4125, 10.429167 }, Ui.Column(database, "L100", "Time").Select(t => Math.Round(t, 6)));
            // Degrees, minutes and seconds become decimal degrees: 45 + 30/60 + 15.2/3600 =
            // 45.504222, and 11 + 20/60 + 5/3600 = 11.334722.
            Assert.Equal(45.504222, Ui.Column(database, "L100", "Latitude")[0], 6);
            Assert.Equal(11.334722, Ui.Column(database, "L100", "Longitude")[0], 6);
            Assert.Equal(120.5, Ui.Column(database, "L100", "Z")[0]);
            double[][] vX = Ui.Read(database, "L100", "vX"), vY = Ui.Read(database, "L100", "vY"), vZ = Ui.Read(database, "L100", "vZ");
            // Each slice record holds 60 × 32 = 1920 samples. Slice 0's array begins with the
            // -1e32 dummy.
            Assert.Equal(1920, vX[1].Length);
            Assert.Equal(-1e32, vX[0][0]);
            // Slice 2 starts at row 1920, so its sample 5 is row 1925. The indices show that the
            // EW column is stored in vX and the NS column in vY.
            Assert.Equal(Sample(1920 + 5)[1], vX[2][5]);
            Assert.Equal(Sample(7)[0], vY[1][7]);
            // Row 3839, the last, ends slice 2 at index 1919.
            Assert.Equal(Sample(3839)[2], vZ[2][1919]);

            // The slice width and sample rate are also kept as META attributes of the database,
            // and are read back here as an integer and a real.
            CDB db = CDB.Open(database, "SUPER", "");
            CMETA meta = CMETA.Create();
            db.GetMETA(meta);
            int iClass = meta.CreateClass("CLASS:/Geosoft/Data", -101), width = 0;
            double rate = 0;
            meta.GetAttribInt(iClass, meta.CreateAttrib("ATTRIB:/Geosoft/Data/SliceWidth", -101, -206), ref width);
            meta.GetAttribReal(iClass, meta.CreateAttrib("ATTRIB:/Geosoft/Data/SampleRate", -101, -211), ref rate);
            Assert.Equal(new[] { 60d, 32d }, new[] { width, rate });
        }

        [Fact]
        public void ImportingAgainOverwritesDuplicatesAndAnotherSliceWidthIsRefused()
        {
            string folder = Ui.NewFolder();
            string grilla = Ui.Grilla(Path.Combine(folder, "site25.dat"), "L100, 25", Sample);
            string database = Path.Combine(folder, "survey.gdb");
            Ui.Import(grilla, database);

            // Importing the same file again finds its three records already there and counts them
            // as duplicates, leaving three records, not six.
            Assert.EndsWith("Number of duplicates: 3", Assert.Single(Ui.Import(grilla, database)));
            Assert.Equal(3, Ui.Column(database, "L100", "Station").Length);

            string site26 = Ui.Grilla(Path.Combine(folder, "site26.dat"), "L100, 26", Sample);
            // A 30 s slice against the 60 s width kept in the META is refused, and the record
            // count stays at three.
            var refused = Ui.Import(site26, database, "30");
            Assert.Equal("Inconsistent Data: The time slice width for the Grilla data file is not the same as that defined in the selected database", Assert.Single(refused));
            Assert.Equal(3, Ui.Column(database, "L100", "Station").Length);

            // Without the slice width in its META, the durations of the stored slices (all 60 s) are checked instead.
            CEDB edb = CEDB.Load(database);
            // An empty META is written under a lock that is released before the next import.
            edb.Lock().SetMETA(CMETA.Create());
            edb.UnLock();
            refused = Ui.Import(site26, database, "30");
            Assert.Equal("Inconsistent Data: The time slice width selected for the data file import is not the same as that defined in the selected database", Assert.Single(refused));
            Assert.Equal(3, Ui.Column(database, "L100", "Station").Length);
        }

        [Fact]
        public void HeaderRulesAndAnEmptyLineNumber()
        {
            string folder = Ui.NewFolder();
            string database = Path.Combine(folder, "rules.gdb");
            // This file has an empty Site ID and a trace length of 2 min 30 s with 4800 rows (150
            // s at 32 Hz). Its coordinates are written with spaces and with hyphens, and both show
            // in the same degree-minute-second form.
            string southWest = Ui.Grilla(Path.Combine(folder, "sw.dat"), "", Sample, traceLength: "0h02'30''", latitude: "12 15 00 S", longitude: "77-01-30 W", rows: 4800);
            // The dialog refuses a two-channel file: its sample-count label stays empty after the
            // pick.
            string twoChannels = Ui.Grilla(Path.Combine(folder, "two.dat"), "L1, 1", i => new[] { 1d, 2d }, channels: "NS EW");
            HVProfilerProImport form = new HVProfilerProImport();
            string[] header = null;
            string refusedSamples = null;
            var messages = Ui.Drive(form, () =>
            {
                Ui.Pick(Ui.Get<FileEditControl>(form, "FileLoadGrilla"), southWest);
                header = new[] { "infoLabelDuration", "infoLabelLatitude", "infoLabelLongitude", "infoLabelNumberOfSamples" }.Select(n => Ui.Get<InfoLabel>(form, n).TextRight.Trim()).ToArray();
                Ui.Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                // With an empty Site ID and no line number entered, the import is refused with one
                // message, and the database ends with no lines.
                Ui.Click(form, "buttonImportData");
                Ui.Pick(Ui.Get<FileEditControl>(form, "FileLoadGrilla"), twoChannels);
                refusedSamples = Ui.Get<InfoLabel>(form, "infoLabelNumberOfSamples").TextRight;
            });

            Assert.Equal(new[] { "150", "12\u00b015'00.000\"S", "77\u00b001'30.000\"W", "4800" }, header);
            Assert.Equal("", refusedSamples);
            Assert.Equal("File error: The line number is not valid", Assert.Single(messages));
            CLST lines = CLST.Create(64);
            CDB.Open(database, "SUPER", "").SelectedLineLST(lines);
            Assert.Equal(0, lines.iSize());
        }

        [Fact]
        public void BatchModeListsTheValidFilesAndImportsEachIntoItsLine()
        {
            string folder = Ui.NewFolder();
            string data = Directory.CreateDirectory(Path.Combine(folder, "data")).FullName;
            Ui.Grilla(Path.Combine(data, "a.dat"), "L100, 26", Sample);
            Ui.Grilla(Path.Combine(data, "b.dat"), "L200, 1", Sample);
            // c.dat has only two channels and is left out of the list, so the count is 2.
            Ui.Grilla(Path.Combine(data, "c.dat"), "L300, 1", i => new[] { 1d, 2d }, channels: "NS EW");
            string database = Path.Combine(folder, "batch.gdb");
            HVProfilerProImport form = new HVProfilerProImport();
            string count = null, second = null;
            var messages = Ui.Drive(form, () =>
            {
                Ui.Get<CheckBox>(form, "checkBox_BatchMode").Checked = true;
                Ui.Get<TextBox>(form, "textBox_FolderLoadGrilla").Text = data;
                count = Ui.Get<Label>(form, "label_num_files").Text;
                // Value 2 selects the file whose Site ID is L200, 1.
                Ui.Get<HScrollBar>(form, "hScrollBar_GrillaFile").Value = 2;
                second = Ui.Get<InfoLabel>(form, "infoLabelSiteID").TextRight.Trim();
                Ui.Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                // Both listed files are imported, 2 × 3840 = 7680 rows. Each goes under the line
                // and station of its own Site ID, without the Site ID box being checked.
                Ui.Click(form, "buttonImportData");
            });

            Assert.Equal("Number of files: 2", count);
            Assert.Equal("L200, 1", second);
            Assert.StartsWith("GrillaImport: Number of data imported: 7680", Assert.Single(messages));
            Assert.Equal(new double[] { 26, 26, 26 }, Ui.Column(database, "L100", "Station"));
            Assert.Equal(new double[] { 1, 1, 1 }, Ui.Column(database, "L200", "Station"));
        }
    }
}
