/*
 * Drives the HVSR grid dialog end to end. Each test imports Grilla files, runs HVSR processing,
 * then fills the grid dialog's database, station spacing, optional velocity and log boxes and
 * presses Process. It compares the message boxes raised with the expected text. Written .grd files
 * are read as raw bytes: header fields first, then 4-byte float cells from byte 512, row by row
 * with one column per station. Cell values are traced back to the HVSpect channel that Survey's
 * processing wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Geosoft.Desktop.GXNet;
using Geosoft.GX.Controls;
using Xunit;

namespace HVProfilerPro.Tests
{
    public class GridTests
    {
        /// <summary>Line L100 with stations 26 and 25 and line L200 with one station, imported in that order, then HVSR-processed.</summary>
        private static string Survey(string folder)
        {
            string database = Path.Combine(folder, "survey.gdb");
            Ui.Import(Ui.Grilla(Path.Combine(folder, "a.dat"), "L100, 26", HvsrTests.Signal(3)), database);
            Ui.Import(Ui.Grilla(Path.Combine(folder, "b.dat"), "L100, 25", HvsrTests.Signal(4)), database);
            Ui.Import(Ui.Grilla(Path.Combine(folder, "c.dat"), "L200, 1", HvsrTests.Signal(5)), database);
            // Processing must follow the imports, since the grid dialog refuses a database without
            // spectral channels, as the last test shows.
            Ui.Hvsr(database);
            return database;
        }

        /// <summary>
        /// A null velocity leaves the velocity box unchecked and empty, which gives frequency grids
        /// rather than depth grids.
        /// </summary>
        private static List<string> Grid(string database, string spacing, string velocity = null, bool log = false)
        {
            HVProfilerProHGenerateHVSRGrid.HVProfilerProHGenerateHVSRGrid form = new HVProfilerProHGenerateHVSRGrid.HVProfilerProHGenerateHVSRGrid();
            return Ui.Drive(form, () =>
            {
                Ui.Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(database);
                Ui.Get<TextBox>(form, "textBox_StationSpacing").Text = spacing;
                Ui.Get<CheckBox>(form, "checkBox_UseVelocity").Checked = velocity != null;
                Ui.Get<TextBox>(form, "textBox_Velocity").Text = velocity ?? "";
                Ui.Get<CheckBox>(form, "checkBoxGenerateLog").Checked = log;
                Ui.Click(form, "buttonProcessData");
            });
        }

        [Fact]
        public void WritesAFrequencyGridOfEachSpectrumForEachLineWithTwoOrMoreStations()
        {
            string folder = Ui.NewFolder();
            string database = Survey(folder);

            // L200 has only one station, so only L100 grids are written. Each holds 2 station
            // columns by 2000 rows of 4-byte floats after 512 header bytes: 512 + 16000 = 16512
            // bytes.
            Assert.Equal(new[] { "HVSA: Processing complete" }, Grid(database, "10", log: true));
            Assert.True(File.Exists(Path.Combine(folder, "survey_grid_HVSR_log.txt")));
            Assert.Empty(Directory.GetFiles(folder, "survey_L200_*"));
            foreach (string spectrum in new[] { "vXSpect", "vYSpect", "vZSpect" })
                Assert.Equal(512 + 2 * 2000 * 4, new FileInfo(Path.Combine(folder, "survey_L100_" + spectrum + "_freq.grd")).Length);

            byte[] grd = File.ReadAllBytes(Path.Combine(folder, "survey_L100_HVSpect_freq.grd"));
            Assert.Equal(512 + 2 * 2000 * 4, grd.Length);
            // The first five header integers and the seven doubles from byte 20 are fixed for this
            // survey; the first double, 10, is the station spacing entered.
            Assert.Equal(new[] { 4, 2, 2, 2000, 1 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt32(grd, 4 * i)));
            Assert.Equal(new[] { 10, 0.075, 250, -50, 0, 0, 1 }, Enumerable.Range(0, 7).Select(i => Math.Round(BitConverter.ToDouble(grd, 20 + 8 * i), 9)));
            float[] cells = Enumerable.Range(0, 4000).Select(i => BitConverter.ToSingle(grd, 512 + 4 * i)).ToArray();
            // Dummy cells are -1e32, so anything above -1e31 is a real value. The header's count
            // at byte 156 and its min and max at bytes 160 and 164 cover only those cells.
            float[] valid = cells.Where(v => v > -1e31f).ToArray();
            Assert.Equal(valid.Length, BitConverter.ToInt32(grd, 156));
            Assert.Equal(new[] { valid.Min(), valid.Max() }, new[] { BitConverter.ToSingle(grd, 160), BitConverter.ToSingle(grd, 164) });

            // Column 0 is station 25, column 1 station 26: each its TimeSlice 0 H/V at f = 10^(-1 + 3 row / 2000), dummy above Nyquist.
            double[][] hv = Ui.Read(database, "L100", "HVSpect");
            double[] slices = Ui.Column(database, "L100", "TimeSlice"), stations = Ui.Column(database, "L100", "Station");
            for (int column = 0; column < 2; column++)
            {
                double[] mean = hv[Enumerable.Range(0, slices.Length).Single(r => slices[r] == 0 && stations[r] == 25 + column)];
                foreach (int row in new[] { 0, 700, 1300, 1999 })
                {
                    // Each row maps to a bin 32/2048 Hz wide. Row 0 is 0.1 Hz, bin 6; row 700 is
                    // 1.12 Hz, bin 72; row 1300 is 8.91 Hz, bin 570. Row 1999 is about 99.7 Hz,
                    // bin 6378, past the 1024 bins, so its cell is dummy.
                    int index = Convert.ToInt32(Math.Pow(10, -1 + row * 3d / 2000) / (32d / 2048));
                    if (index < 1024) Assert.True(mean[index] > 0);
                    Assert.Equal(index < 1024 ? (float)mean[index] : -1e32f, cells[row * 2 + column]);
                }
            }
        }

        [Fact]
        public void WithAVelocityWritesDepthGrids()
        {
            string folder = Ui.NewFolder();
            string database = Survey(folder);

            // With a velocity, depth grids replace frequency grids: all four spectra get one, and
            // no _freq.grd is written.
            Assert.Equal(new[] { "HVSA: Processing complete" }, Grid(database, "10", velocity: "200"));
            foreach (string spectrum in new[] { "vXSpect", "vYSpect", "vZSpect", "HVSpect" })
            {
                byte[] grd = File.ReadAllBytes(Path.Combine(folder, "survey_L100_" + spectrum + "_depth.grd"));
                // The fourth header double reads -200, the negative of the velocity, where the
                // frequency grid held -50.
                Assert.Equal(-200, BitConverter.ToDouble(grd, 44), 9);
            }
            Assert.Empty(Directory.GetFiles(folder, "*_freq.grd"));
        }

        [Fact]
        public void RefusesAnInvalidStationSpacingAndADatabaseWithoutSpectra()
        {
            string folder = Ui.NewFolder();
            string database = Path.Combine(folder, "raw.gdb");
            Ui.Import(Ui.Grilla(Path.Combine(folder, "a.dat"), "L100, 25", HvsrTests.Signal(6)), database);

            // The spacing check runs before the channel check. On this unprocessed database, both
            // 0 and an empty box give the spacing message, and only a valid spacing reaches the
            // missing-spectra refusal.
            Assert.Equal(new[] { "Invalid Database: The specified station spacing is invalid" }, Grid(database, "0"));
            Assert.Equal(new[] { "Invalid Database: The specified station spacing is invalid" }, Grid(database, ""));
            Assert.Equal(new[] { "Invalid Database: The specified database does not have the required spectral data channels" }, Grid(database, "10"));
            // Refused runs write no grid and leave the database unlocked.
            Assert.Empty(Directory.GetFiles(folder, "*.grd"));
            Assert.Equal(0, CEDB.Load(database).iIsLocked());
        }
    }
}
