/*
 * Runs the HVSR processing dialog on databases built through the import dialog, then reads the
 * written channels back. A successful run is checked for the parameters stored on each record and
 * for an H/V peak near the signal's 2 Hz. It is also checked that the slice-zero record is the
 * mean of the other two and that a linear trend is removed. Refusals are checked for their
 * message, for leaving data untouched and for releasing the database lock.
 */
using System;
using System.IO;
using System.Linq;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GX.Controls;
using Xunit;

namespace HVProfilerPro.Tests
{
    public class HvsrTests
    {
        /// <summary>NS and EW: a 2 Hz sine well above noise of the same strength on all three columns; plus trend * t on each.</summary>
        internal static Func<int, double[]> Signal(int seed, double trend = 0)
        {
            // The returned function captures one Random, so each call draws fresh noise. A seed
            // gives the same rows only when rows are asked for once each, in order.
            Random noise = new Random(seed);
            return i =>
            {
                // Samples are at 32 Hz. Only the first two columns, the horizontals in the default
                // header, carry the sine, so H/V peaks at 2 Hz.
                double t = i / 32d, sine = 5 * Math.Sin(2 * Math.PI * 2 * t);
                return new[] { sine + noise.NextDouble() * 2 - 1 + trend * t, sine + noise.NextDouble() * 2 - 1 + trend * t, noise.NextDouble() * 2 - 1 + trend * t };
            };
        }

        [Fact]
        public void ComputesSpectraAndHVForEveryLineWithTheStationMeanOnTimeSliceZero()
        {
            string folder = Ui.NewFolder();
            string database = Path.Combine(folder, "survey.gdb");
            Ui.Import(Ui.Grilla(Path.Combine(folder, "a.dat"), "L100, 25", Signal(1)), database);
            Ui.Import(Ui.Grilla(Path.Combine(folder, "b.dat"), "L200, 1", Signal(1, trend: 0.5)), database);

            Assert.Equal(new[] { "HVSA: Processing complete" }, Ui.Hvsr(database, log: true));
            Assert.True(File.Exists(Path.Combine(folder, "survey_HVSR_log.txt")));

            // A 60 s slice at 32 Hz is 1920 samples, padded to the next power of two, 2048. Bins
            // are therefore 0.015625 Hz apart, and H/V keeps 1024 of them.
            double deltaF = 32d / 2048;
            foreach (string line in new[] { "L100", "L200" })
            {
                Assert.Equal(new[] { deltaF, deltaF, deltaF }, Ui.Column(database, line, "DeltaF"));
                Assert.Equal(new double[] { 60, 60, 60 }, Ui.Column(database, line, "WindowWidth"));
                Assert.Equal(new double[] { 1, 1, 1 }, Ui.Column(database, line, "DoDetrend"));
                Assert.Equal(new double[] { 1, 1, 1 }, Ui.Column(database, line, "DataFilter"));
                Assert.Equal(new double[] { 1, 1, 1 }, Ui.Column(database, line, "SpectrumFilter"));
                Assert.Equal(new double[] { 11, 11, 11 }, Ui.Column(database, line, "SpectrumFilterWidth"));
                double[][] hv = Ui.Read(database, line, "HVSpect");
                Assert.Equal(1024, hv[0].Length);
                // Bins 0 to 7 are left out of the search. 2 Hz is bin 128, and the peak may fall
                // two bins either side.
                int peak = Enumerable.Range(8, 1016).OrderByDescending(j => hv[0][j]).First();
                Assert.InRange(peak * deltaF, 2 - 2 * deltaF, 2 + 2 * deltaF);
                foreach (string spectrum in new[] { "vXSpect", "vZSpect", "HVSpect" })
                {
                    double[][] s = Ui.Read(database, line, spectrum);
                    // Record 0, slice zero, must equal the mean of records 1 and 2 at bin 100, to
                    // 9 places.
                    Assert.Equal((s[1][100] + s[2][100]) / 2, s[0][100], 9);
                }
            }

            // The detrend removes the linear trend added to line L200's samples: its spectra are line L100's.
            double[][] plain = Ui.Read(database, "L100", "vXSpect"), trended = Ui.Read(database, "L200", "vXSpect");
            // Both lines use seed 1, so they share the same noise and differ only by the trend.
            // Every 50th bin from 8 must then match to 6 places.
            for (int j = 8; j < 1024; j += 50)
                Assert.Equal(1, trended[1][j] / plain[1][j], 6);
        }

        [Fact]
        public void RefusesADatabaseWithoutTheDataChannelsOrLinesOrThatDoesNotExist()
        {
            string folder = Ui.NewFolder();
            string database = Path.Combine(folder, "accel.gdb");
            // The header names aX in place of EW, and this database is expected to fail the
            // data-channel check.
            Ui.Import(Ui.Grilla(Path.Combine(folder, "a.dat"), "L100, 25", Signal(2), channels: "NS aX Z"), database);

            // Run after a database that has them, in the same dialog.
            string good = Path.Combine(folder, "good.gdb");
            Ui.Import(Ui.Grilla(Path.Combine(folder, "b.dat"), "L100, 25", Signal(2)), good);
            HVProfilerProHVSRProcessing.HVProfilerProHVSRImport form = new HVProfilerProHVSRProcessing.HVProfilerProHVSRImport();
            var messages = Ui.Drive(form, () =>
            {
                // Both runs go through one dialog with the valid database first, so a success
                // cannot carry the next run past its checks.
                foreach (string run in new[] { good, database })
                {
                    Ui.Get<FileEditControl>(form, "fileHVProfilerProDatabase").SetCurrentValue(run);
                    Ui.Click(form, "buttonProcessData");
                }
            });
            Assert.Equal(new[] { "HVSA: Processing complete", "Invalid Database: The specified database does not have the required data channels" }, messages);
            // DeltaF stays 0 on every record, so the refused run wrote nothing.
            Assert.All(Ui.Column(database, "L100", "DeltaF"), d => Assert.Equal(0, d));
            Assert.Equal(0, CEDB.Load(database).iIsLocked());

            string noLines = Path.Combine(folder, "nolines.gdb");
            CDB.Create(noLines, "SUPER", "");
            CDB db = CDB.Open(noLines, "SUPER", "");
            // This database has vX, vY and vZ as 1920-wide array channels but no lines, and must
            // get the no-lines message.
            foreach (string channel in new[] { "vX", "vY", "vZ" }) db.CreateSymbEx(channel, Constant.DB_SYMB_CHAN, 0, Constant.GS_DOUBLE, 1920);
            db.Commit();
            CEDB.Load(noLines);
            Assert.Equal(new[] { "Invalid Database: The specified database does not contain any lines" }, Ui.Hvsr(noLines));
            Assert.Equal(0, CEDB.Load(noLines).iIsLocked());
            Assert.Equal(new[] { "Invalid Database: The specified database does not exist" }, Ui.Hvsr(Path.Combine(folder, "missing.gdb")));
        }
    }
}
