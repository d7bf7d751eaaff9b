using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// Conversions, file searches, regression and grid output shared by the HVProfilerPro tools.
/// </summary>
public static class WDUtils
{
    /// <summary>
    /// Decimal degrees from "deg [min [sec]]" with any separators and an optional hemisphere letter
    /// (iType -1 latitude: S negative; 1 longitude: W negative); -999 when there is no number.
    /// </summary>
    public static double decode_dms(string sText, int iType)
    {
        // "45°30'36\"S" yields 45, 30 and 36, giving 45 + 30/60 + 36/3600 = 45.51, returned as
        // -45.51. "45,5" reads as the two numbers 45 and 5.
        MatchCollection numbers = Regex.Matches(sText, @"[-+]?\d+(\.\d*)?");
        if (numbers.Count == 0) return -999d;
        double dValue = 0d;
        double dScale = 1d;
        for (int i = 0; i < numbers.Count && i < 3; i++)
        {
            // Only the first three numbers count. Each is taken unsigned and parsed with '.' as
            // the decimal point, whatever the culture.
            dValue += Math.Abs(double.Parse(numbers[i].Value, CultureInfo.InvariantCulture)) / dScale;
            dScale *= 60d;
        }
        string sLetters = Regex.Replace(sText, @"[-+]?\d+(\.\d*)?", " ").ToUpperInvariant();
        // Only a minus on the first number or the hemisphere letter makes the result negative. Any
        // S (or W) left in the text counts.
        bool bNegative = numbers[0].Value.StartsWith("-") || sLetters.Contains(iType < 0 ? "S" : "W");
        return bNegative ? -dValue : dValue;
    }

    /// <summary>
    /// Degrees, minutes and seconds with iDecimals decimals of a second and the hemisphere letter; "*" for -999 or less.
    /// </summary>
    public static string encode_dms(double dValue, int iType, int iDecimals)
    {
        // Any value of -999 or below prints as "*", not only -999 itself.
        if (dValue <= -999d) return "*";
        // Rounding the total seconds before the split keeps the seconds below 60. 45.51 gives
        // 163836 s, printed as 45°30'36"N. Math.Round throws if iDecimals is outside 0..15.
        double dSeconds = Math.Round(Math.Abs(dValue) * 3600d, iDecimals);
        int iDegrees = (int)(dSeconds / 3600d);
        dSeconds -= iDegrees * 3600d;
        int iMinutes = (int)(dSeconds / 60d);
        dSeconds -= iMinutes * 60d;
        string sFormat = iDecimals > 0 ? "00." + new string('0', iDecimals) : "00";
        string sLetter = iType < 0 ? (dValue < 0 ? "S" : "N") : (dValue < 0 ? "W" : "E");
        return iDegrees.ToString("0") + "\u00b0" + iMinutes.ToString("00") + "'" + dSeconds.ToString(sFormat, CultureInfo.InvariantCulture) + "\"" + sLetter;
    }

    /// <summary>
    /// Adds the files matching the pattern in the folder and its subfolders, sorted.
    /// </summary>
    public static void DirSearch(ref List<string> rFiles, string sFolder, string sPattern)
    {
        // Directory.GetFiles throws when the folder does not exist.
        string[] sFound = Directory.GetFiles(sFolder, sPattern, SearchOption.AllDirectories);
        Array.Sort(sFound, StringComparer.Ordinal);
        // Each call's files are sorted, but they are appended after any existing entries, so the
        // list is not sorted across calls.
        rFiles.AddRange(sFound);
    }

    /// <summary>
    /// Geosoft date (decimal year) and time (decimal hours) of a date and time.
    /// </summary>
    public static void GetYearDateFromDateTime(DateTime dt, ref double dDate, ref double dTime)
    {
        int iDaysInYear = DateTime.IsLeapYear(dt.Year) ? 366 : 365;
        // 2 July 2021 12:00 is day 183, so (182 + 0.5) / 365 = 0.5 and the date is 2021.5.
        dDate = dt.Year + (dt.DayOfYear - 1 + dt.TimeOfDay.TotalDays) / iDaysInYear;
        dTime = dt.TimeOfDay.TotalHours;
    }

    /// <summary>
    /// Least squares line y = intercept + slope * x over the samples start..end-1, and its r squared.
    /// </summary>
    public static void LinearRegression(double[] x, double[] y, int iStart, int iEnd, out double rSquared, out double intercept, out double slope)
    {
        // x = 0,1,2 and y = 1,3,5 give slope 2, intercept 1 and r squared 1.
        double n = iEnd - iStart, sumX = 0d, sumY = 0d, sumXX = 0d, sumYY = 0d, sumXY = 0d;
        for (int i = iStart; i < iEnd; i++)
        {
            sumX += x[i];
            sumY += y[i];
            sumXX += x[i] * x[i];
            sumYY += y[i] * y[i];
            sumXY += x[i] * y[i];
        }
        double ssX = n * sumXX - sumX * sumX;
        double ssY = n * sumYY - sumY * sumY;
        double ssXY = n * sumXY - sumX * sumY;
        // When all x are equal, the slope is 0 rather than a division by zero.
        slope = ssX != 0d ? ssXY / ssX : 0d;
        intercept = n > 0d ? (sumY - slope * sumX) / n : 0d;
        // r squared is 0 when either x or y is constant.
        rSquared = ssX != 0d && ssY != 0d ? ssXY * ssXY / (ssX * ssY) : 0d;
    }

    /// <summary>
    /// Allocates a grid of ny rows by nx columns filled with the dummy.
    /// </summary>
    public static void create_grid_array(int nx, int ny, ref float[,] data)
    {
        // The array is indexed [row, column], i.e. [iy, ix].
        data = new float[ny, nx];
        for (int iy = 0; iy < ny; iy++)
            for (int ix = 0; ix < nx; ix++)
                data[iy, ix] = -1e32f;
    }

    /// <summary>
    /// Writes a Geosoft grid (version 2, uncompressed 4-byte floats): a 512-byte header, then ny rows of nx values from y0 up.
    /// A cell scale other than 0 multiplies dx and dy; 0 keeps the cells dx by dy.
    /// </summary>
    public static void save_grid_array(string sFileName, int nx, int ny, double dx, double dy, double x0, double y0, double cellScale, float[,] data)
    {
        if (cellScale != 0d) { dx *= cellScale; dy *= cellScale; }
        List<float> valid = new List<float>();
        // Only values above -1e31 enter the statistics, which leaves out the -1e32 dummy.
        foreach (float v in data)
            if (v > -1e31f) valid.Add(v);
        valid.Sort();
        double dMean = 0d, dVariance = 0d;
        foreach (float v in valid) dMean += v;
        if (valid.Count > 0) dMean /= valid.Count;
        foreach (float v in valid) dVariance += (v - dMean) * (v - dMean);
        if (valid.Count > 0) dVariance /= valid.Count;
        using (BinaryWriter w = new BinaryWriter(File.Create(sFileName)))
        {
            w.Write(4); w.Write(2); w.Write(nx); w.Write(ny); w.Write(1);
            w.Write(dx); w.Write(dy); w.Write(x0); w.Write(y0); w.Write(0d);
            w.Write(0d); w.Write(1d);
            w.Write(new byte[48 + 16]);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(valid.Count);
            w.Write(valid.Count > 0 ? valid[0] : -1e32f);
            w.Write(valid.Count > 0 ? valid[valid.Count - 1] : -1e32f);
            // For an even count this takes the upper of the two middle values. The variance below
            // divides by the count, not the count minus 1.
            w.Write(valid.Count > 0 ? valid[valid.Count / 2] : -1e32f);
            w.Write(valid.Count > 0 ? (float)dMean : -1e32f);
            w.Write(dVariance);
            w.Write(0);
            // The fields before this padding total 188 bytes: 5 ints, 7 doubles, 64 zero bytes, 5
            // ints, 4 floats, a double and an int. Any change to them must keep the header at 512
            // bytes.
            w.Write(new byte[512 - 188]);
            // data must be at least ny by nx, or indexing throws partway through the file.
            for (int iy = 0; iy < ny; iy++)
                for (int ix = 0; ix < nx; ix++)
                    w.Write(data[iy, ix]);
        }
    }

    public static class FolderBrowserLauncher
    {
        /// <summary>
        /// Shows the folder dialog and returns its result.
        /// </summary>
        public static DialogResult ShowFolderBrowser(FolderBrowserDialog folderDialog, IWin32Window owner)
        {
            return folderDialog.ShowDialog(owner);
        }
    }
}
