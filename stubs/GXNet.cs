// Stand-in for Oasis montaj's GX.NET API (GeoEngine.Core.GXNet and Geosoft.Desktop.GXNet).
// Oasis montaj is the host program and is not rebuilt: this holds only the members HVProfilerPro calls,
// with a database that lives in its file so that one tool's output is the next one's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GeoEngine.Core.GXNet
{
    public static class Constant
    {
        public const int GS_LONG = 3;
        public const int GS_DOUBLE = 5;
        public const int DB_SYMB_LINE = 1;
        public const int DB_SYMB_CHAN = 2;
        public const int NULLSYMB = -1;
        public const int iDUMMY = -2147483647;
        public const double rDUMMY = -1e32;
    }

    public enum ESYMBTABLELOCK { DB_LOCK_READONLY = 0, DB_LOCK_READWRITE = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CGXAttribute : Attribute
    {
        public CGXAttribute(string sDescription) { }
    }

    public static class CSYS
    {
        /// <summary>
        /// Always 1 here, so callers always take their interactive path; montaj's returns 0 when
        /// the GX runs from a script.
        /// </summary>
        public static int iInteractive() { return 1; }
        public static void Abort(string sMessage) { throw new ApplicationException(sMessage); }
        /// <summary>
        /// Does nothing here and returns 0; montaj's clears the GX's pending error messages.
        /// </summary>
        public static int iClearErrAP() { return 0; }
    }

    /// <summary>A vector of numbers (type 3 integer, 5 double) or of strings (negative type: that many characters).</summary>
    public class CVV : IDisposable
    {
        internal readonly int type;
        internal List<double> num = new List<double>();
        internal List<string> str = new List<string>();

        private CVV(int iType, int iSize) { type = iType; SetLen(iSize); }
        public static CVV CreateExt(int iType, int iSize) { return new CVV(iType, iSize); }

        internal bool IsString { get { return type < 0; } }
        public int iLength() { return IsString ? str.Count : num.Count; }

        public void SetLen(int iLen)
        {
            if (IsString) Resize(str, iLen, ""); else Resize(num, iLen, Constant.rDUMMY);
        }

        internal static void Resize<T>(List<T> list, int iLen, T dummy)
        {
            if (list.Count > iLen) list.RemoveRange(iLen, list.Count - iLen);
            while (list.Count < iLen) list.Add(dummy);
        }

        public void SetReal(int i, double value)
        {
            if (i >= iLength()) SetLen(i + 1);
            if (IsString) str[i] = ToText(value); else num[i] = Store(type, value);
        }
        public void SetInt(int i, int value) { SetReal(i, value == Constant.iDUMMY ? Constant.rDUMMY : value); }
        public void SetString(int i, string value)
        {
            if (i >= iLength()) SetLen(i + 1);
            if (IsString) str[i] = value ?? ""; else num[i] = Store(type, ToReal(value));
        }

        public double rGetReal(int i)
        {
            if (i < 0 || i >= iLength()) return Constant.rDUMMY;
            return IsString ? ToReal(str[i]) : num[i];
        }
        public int iGetInt(int i) { return ToInt(rGetReal(i)); }

        public void FillReal(double value) { for (int i = 0; i < iLength(); i++) SetReal(i, value); }

        /// <summary>First dummy in iStart..iEnd, or -1.</summary>
        public int iFindDum(int iStart, int iEnd, int iYesNo, int iMatch)
        {
            // iYesNo and iMatch are ignored: this stub always seeks the first dummy, while GX's
            // search can be told to look for a non-dummy or for the last match.
            for (int i = Math.Max(iStart, 0); i <= iEnd && i < iLength(); i++)
                if (IsString ? str[i] == "" : num[i] == Constant.rDUMMY) return i;
            return -1;
        }

        public void RangeDouble(ref double rMin, ref double rMax)
        {
            rMin = rMax = Constant.rDUMMY;
            for (int i = 0; i < iLength(); i++)
            {
                double v = rGetReal(i);
                if (v == Constant.rDUMMY) continue;
                if (rMin == Constant.rDUMMY || v < rMin) rMin = v;
                if (rMax == Constant.rDUMMY || v > rMax) rMax = v;
            }
        }

        /// <summary>The value as a channel or VV of the type keeps it: integers are rounded.</summary>
        internal static double Store(int iType, double value) { return iType == Constant.GS_LONG && value != Constant.rDUMMY ? Math.Round(value) : value; }

        internal static int ToInt(double value) { return value == Constant.rDUMMY ? Constant.iDUMMY : (int)Math.Round(value); }
        internal static double ToReal(string value)
        {
            double d;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : Constant.rDUMMY;
        }
        internal static string ToText(double value) { return value == Constant.rDUMMY ? "" : value.ToString("R", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Frees nothing, as the vector is managed memory here; GX.NET's releases the native
        /// vector.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>An array of rows by columns of numbers.</summary>
    public class CVA : IDisposable
    {
        private static int nextHandle = 1;
        internal readonly int cols;
        internal List<double[]> rows = new List<double[]>();

        private CVA(int iRows, int iCols) { cols = Math.Max(iCols, 1); GeoGXHandle = nextHandle++; SetLn(iRows); }
        /// <summary>
        /// iType is ignored: this array always holds doubles, and integer values are not rounded as
        /// CVV.Store does, unlike GX.NET, where the type sets the storage.
        /// </summary>
        public static CVA CreateExt(int iType, int iRows, int iCols) { return new CVA(iRows, iCols); }

        public int GeoGXHandle { get; private set; }
        public int iLen() { return rows.Count; }

        public void SetLn(int iRows)
        {
            if (rows.Count > iRows) rows.RemoveRange(iRows, rows.Count - iRows);
            while (rows.Count < iRows) rows.Add(NewRow(cols));
        }

        internal static double[] NewRow(int iCols)
        {
            double[] row = new double[iCols];
            for (int i = 0; i < iCols; i++) row[i] = Constant.rDUMMY;
            return row;
        }

        public void SetReal(int iRow, int iCol, double value)
        {
            if (iRow >= rows.Count) SetLn(iRow + 1);
            rows[iRow][iCol] = value;
        }

        public double rGetReal(int iRow, int iCol)
        {
            if (iRow < 0 || iRow >= rows.Count || iCol < 0 || iCol >= cols) return Constant.rDUMMY;
            return rows[iRow][iCol];
        }

        /// <summary>Copies row iRow from column iCol on into the VV.</summary>
        public void GetVV(int iRow, int iCol, CVV hVV)
        {
            // GX.NET's GetVV takes a row or column number and then a flag choosing row or column.
            // Here the second argument is a start column instead, so 0 gives the whole row as GX
            // does for a row, but 1 gives the row from its second column, where GX would read
            // column iRow.
            hVV.SetLen(0);
            hVV.SetLen(cols - iCol);
            for (int i = iCol; i < cols; i++) hVV.SetReal(i - iCol, rGetReal(iRow, i));
        }

        /// <summary>
        /// Frees nothing; GX.NET's releases the native array.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>A list of items, each a name (column 0) and a value (column 1).</summary>
    public class CLST : IDisposable
    {
        internal readonly List<string[]> items = new List<string[]>();

        public static CLST Create(int iWidth) { return new CLST(); }
        internal void AddItem(string sName, string sValue) { items.Add(new[] { sName, sValue }); }

        public int iSize() { return items.Count; }
        public int iFindItem(int iCol, string sItem) { return items.FindIndex(it => it[iCol] == sItem); }
        public int iGetInt(int iCol, int iItem)
        {
            int i;
            return iItem >= 0 && iItem < items.Count && int.TryParse(items[iItem][iCol], out i) ? i : Constant.iDUMMY;
        }
        public void GtItem(int iCol, int iItem, ref string sItem) { sItem = items[iItem][iCol]; }
        public void GtSymbItem(int iItem, ref string sName, ref int iSymb)
        {
            sName = items[iItem][0];
            iSymb = iGetInt(1, iItem);
        }
        public void Dispose() { }
    }

    /// <summary>Metadata: classes and attributes by name, holding int and real values.</summary>
    public class CMETA : IDisposable
    {
        private static readonly List<string> tokenNames = new List<string>();
        internal Dictionary<string, double> values = new Dictionary<string, double>();

        public static CMETA Create() { return new CMETA(); }

        private static int Token(string sName)
        {
            int i = tokenNames.IndexOf(sName);
            if (i < 0) { tokenNames.Add(sName); i = tokenNames.Count - 1; }
            return i + 1;
        }
        private static string Key(int hObject, int hAttrib) { return tokenNames[hObject - 1] + "|" + tokenNames[hAttrib - 1]; }

        public int CreateClass(string sName, int hParent) { return Token(sName); }
        public int CreateAttrib(string sName, int hClass, int hType) { return Token(sName); }
        public int iHasValue(int hObject, int hAttrib) { return values.ContainsKey(Key(hObject, hAttrib)) ? 1 : 0; }
        public void SetAttribInt(int hObject, int hAttrib, int iValue) { values[Key(hObject, hAttrib)] = iValue; }
        public void SetAttribReal(int hObject, int hAttrib, double rValue) { values[Key(hObject, hAttrib)] = rValue; }
        public void GetAttribInt(int hObject, int hAttrib, ref int iValue)
        {
            double d;
            iValue = values.TryGetValue(Key(hObject, hAttrib), out d) ? CVV.ToInt(d) : Constant.iDUMMY;
        }
        public void GetAttribReal(int hObject, int hAttrib, ref double rValue)
        {
            double d;
            rValue = values.TryGetValue(Key(hObject, hAttrib), out d) ? d : Constant.rDUMMY;
        }
        public void Dispose() { }
    }

    /// <summary>A database of lines and channels, kept in its file: read by Open, written by Commit and Dispose.</summary>
    public class CDB : IDisposable
    {
        private class Chan { public string Name; public int Symb, Type, Width, Format; }
        private class Line { public string Name; public int Symb; public Dictionary<int, List<double[]>> Num = new Dictionary<int, List<double[]>>(); public Dictionary<int, List<string>> Str = new Dictionary<int, List<string>>(); }

        private const string Magic = "HVPRO-GDB-1";
        private readonly string fileName;
        private int nextSymb = 1;
        private readonly List<Chan> chans = new List<Chan>();
        private readonly List<Line> lines = new List<Line>();
        private Dictionary<string, double> meta = new Dictionary<string, double>();

        private CDB(string sName) { fileName = sName; }

        /// <summary>Writes a new empty database file.</summary>
        public static void Create(string sName, string sUser, string sPassword) { new CDB(sName).Commit(); }

        public static CDB Open(string sName, string sUser, string sPassword)
        {
            if (!File.Exists(sName)) throw new ApplicationException("Unable to open database " + sName);
            CDB db = new CDB(sName);
            using (BinaryReader r = new BinaryReader(File.OpenRead(sName)))
            {
                if (r.ReadString() != Magic) throw new ApplicationException(sName + " is not a database");
                db.nextSymb = r.ReadInt32();
                for (int n = r.ReadInt32(); n > 0; n--) db.meta[r.ReadString()] = r.ReadDouble();
                for (int n = r.ReadInt32(); n > 0; n--)
                    db.chans.Add(new Chan { Name = r.ReadString(), Symb = r.ReadInt32(), Type = r.ReadInt32(), Width = r.ReadInt32(), Format = r.ReadInt32() });
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    Line line = new Line { Name = r.ReadString(), Symb = r.ReadInt32() };
                    for (int c = r.ReadInt32(); c > 0; c--)
                    {
                        int symb = r.ReadInt32(), rows = r.ReadInt32(), width = r.ReadInt32();
                        List<double[]> data = new List<double[]>();
                        for (int i = 0; i < rows; i++)
                        {
                            double[] row = new double[width];
                            for (int j = 0; j < width; j++) row[j] = r.ReadDouble();
                            data.Add(row);
                        }
                        line.Num[symb] = data;
                    }
                    for (int c = r.ReadInt32(); c > 0; c--)
                    {
                        int symb = r.ReadInt32();
                        List<string> data = new List<string>();
                        for (int i = r.ReadInt32(); i > 0; i--) data.Add(r.ReadString());
                        line.Str[symb] = data;
                    }
                    db.lines.Add(line);
                }
            }
            return db;
        }

        public void Commit()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write(Magic);
                w.Write(nextSymb);
                w.Write(meta.Count);
                foreach (KeyValuePair<string, double> kv in meta) { w.Write(kv.Key); w.Write(kv.Value); }
                w.Write(chans.Count);
                foreach (Chan c in chans) { w.Write(c.Name); w.Write(c.Symb); w.Write(c.Type); w.Write(c.Width); w.Write(c.Format); }
                w.Write(lines.Count);
                foreach (Line line in lines)
                {
                    w.Write(line.Name); w.Write(line.Symb);
                    w.Write(line.Num.Count);
                    foreach (KeyValuePair<int, List<double[]>> kv in line.Num)
                    {
                        int width = kv.Value.Count > 0 ? kv.Value[0].Length : 1;
                        w.Write(kv.Key); w.Write(kv.Value.Count); w.Write(width);
                        foreach (double[] row in kv.Value) foreach (double d in row) w.Write(d);
                    }
                    w.Write(line.Str.Count);
                    foreach (KeyValuePair<int, List<string>> kv in line.Str)
                    {
                        w.Write(kv.Key); w.Write(kv.Value.Count);
                        foreach (string s in kv.Value) w.Write(s);
                    }
                }
            }
        }

        public void Dispose() { Commit(); }

        /// <summary>Oasis montaj deletes the empty line L0 of a new database; this database never has one.</summary>
        public void DelLine0() { }

        /// <summary>
        /// Takes no lock and ignores the mode and the wait, so reading or writing an unlocked or
        /// read-only channel raises no error here, while montaj's database grants and checks symbol
        /// locks.
        /// </summary>
        public void LockSymb(int iSymb, ESYMBTABLELOCK eLock, int iWait) { }
        public void UnLockSymb(int iSymb) { }

        public int CreateSymb(string sName, int iSymbType, int iOwner, int iCategory) { return CreateSymbEx(sName, iSymbType, iOwner, iCategory, 1); }

        /// <summary>Creates a line (DB_SYMB_LINE) or a channel (DB_SYMB_CHAN, of type iCategory and iWidth columns); an existing name gives its symbol.</summary>
        public int CreateSymbEx(string sName, int iSymbType, int iOwner, int iCategory, int iWidth)
        {
            if (iSymbType == Constant.DB_SYMB_LINE)
            {
                Line line = lines.Find(l => l.Name == sName);
                if (line == null) lines.Add(line = new Line { Name = sName, Symb = nextSymb++ });
                return line.Symb;
            }
            int symb = FindChan(sName);
            if (symb != Constant.NULLSYMB) return symb;
            chans.Add(new Chan { Name = sName, Symb = nextSymb, Type = iCategory, Width = Math.Max(iWidth, 1), Format = -1 });
            return nextSymb++;
        }

        public int FindChan(string sName)
        {
            Chan c = chans.Find(ch => ch.Name == sName);
            return c == null ? Constant.NULLSYMB : c.Symb;
        }

        public int iGetColVA(int iChan) { return GetChan(iChan).Width; }
        public int iGetChanType(int iChan) { return GetChan(iChan).Type; }
        public void SetChanFormat(int iChan, int iFormat) { GetChan(iChan).Format = iFormat; }

        private Chan GetChan(int iChan)
        {
            Chan c = chans.Find(ch => ch.Symb == iChan);
            if (c == null) throw new ApplicationException("Invalid channel symbol " + iChan);
            return c;
        }

        private Line GetLine(int iLine)
        {
            Line l = lines.Find(ln => ln.Symb == iLine);
            if (l == null) throw new ApplicationException("Invalid line symbol " + iLine);
            return l;
        }

        public int iGetChannelLength(int iLine, int iChan)
        {
            Line l = GetLine(iLine);
            if (GetChan(iChan).Type < 0) return l.Str.ContainsKey(iChan) ? l.Str[iChan].Count : 0;
            return l.Num.ContainsKey(iChan) ? l.Num[iChan].Count : 0;
        }

        public void GetChanVV(int iLine, int iChan, CVV hVV)
        {
            Line l = GetLine(iLine);
            hVV.SetLen(0);
            if (GetChan(iChan).Type < 0)
            {
                List<string> data;
                if (l.Str.TryGetValue(iChan, out data)) for (int i = 0; i < data.Count; i++) hVV.SetString(i, data[i]);
            }
            else
            {
                List<double[]> data;
                if (l.Num.TryGetValue(iChan, out data)) for (int i = 0; i < data.Count; i++) hVV.SetReal(i, data[i][0]);
            }
        }

        public void PutChanVV(int iLine, int iChan, CVV hVV)
        {
            Line l = GetLine(iLine);
            Chan c = GetChan(iChan);
            if (c.Type < 0)
            {
                List<string> data = new List<string>();
                for (int i = 0; i < hVV.iLength(); i++) data.Add(hVV.IsString ? hVV.str[i] : CVV.ToText(hVV.num[i]));
                l.Str[iChan] = data;
            }
            else
            {
                List<double[]> data = new List<double[]>();
                for (int i = 0; i < hVV.iLength(); i++)
                {
                    data.Add(new[] { CVV.Store(c.Type, hVV.rGetReal(i)) });
                }
                l.Num[iChan] = data;
            }
        }

        public void GetChanVA(int iLine, int iChan, CVA hVA)
        {
            List<double[]> data;
            hVA.rows = new List<double[]>();
            if (!GetLine(iLine).Num.TryGetValue(iChan, out data)) return;
            foreach (double[] row in data)
            {
                double[] copy = CVA.NewRow(hVA.cols);
                Array.Copy(row, copy, Math.Min(row.Length, copy.Length));
                hVA.rows.Add(copy);
            }
        }

        public void PutChanVA(int iLine, int iChan, CVA hVA)
        {
            int width = GetChan(iChan).Width;
            List<double[]> data = new List<double[]>();
            foreach (double[] row in hVA.rows)
            {
                double[] copy = CVA.NewRow(width);
                Array.Copy(row, copy, Math.Min(row.Length, width));
                data.Add(copy);
            }
            GetLine(iLine).Num[iChan] = data;
        }

        /// <summary>All lines count as selected, in creation order: name and symbol.</summary>
        public void SelectedLineLST(CLST hLST) { SymbLST(hLST, Constant.DB_SYMB_LINE); }

        public void SymbLST(CLST hLST, int iSymbType)
        {
            hLST.items.Clear();
            if (iSymbType == Constant.DB_SYMB_LINE) foreach (Line l in lines) hLST.AddItem(l.Name, l.Symb.ToString());
            else foreach (Chan c in chans) hLST.AddItem(c.Name, c.Symb.ToString());
        }

        public void GetMETA(CMETA hMETA) { hMETA.values = new Dictionary<string, double>(meta); }
        public void SetMETA(CMETA hMETA) { meta = new Dictionary<string, double>(hMETA.values); }
    }
}

namespace Geosoft.Desktop.GXNet
{
    using GeoEngine.Core.GXNet;

    /// <summary>The databases open in Oasis montaj's workspace during the process.</summary>
    public class CEDB : IDisposable
    {
        private static readonly Dictionary<string, CEDB> workspace = new Dictionary<string, CEDB>();
        private static CEDB current;
        private readonly string name;
        private readonly CDB db;
        private bool locked;

        private CEDB(string sName, CDB hDB) { name = sName; db = hDB; }

        private static string FullName(string sName) { return sName.Trim() == "" ? "" : Path.GetFullPath(sName.Trim()); }

        public static int iLoaded(string sName) { return workspace.ContainsKey(FullName(sName)) ? 1 : 0; }

        public static CEDB Load(string sName)
        {
            string full = FullName(sName);
            CEDB edb;
            if (!workspace.TryGetValue(full, out edb)) workspace[full] = edb = new CEDB(full, CDB.Open(full, "SUPER", ""));
            current = edb;
            return edb;
        }

        public static CEDB Current() { return current ?? new CEDB("", null); }
        public static CEDB CurrentIfExists() { return current; }

        public bool bIsNull() { return db == null; }
        public void IGetName(ref string sName) { sName = name; }
        public int iIsLocked() { return locked ? 1 : 0; }
        public CDB Lock() { locked = true; return db; }
        public void UnLock() { locked = false; db.Commit(); }
        /// <summary>Redraws the channels in montaj's spreadsheet: nothing to do here.</summary>
        public void LoadAllChans() { }
        public void Dispose() { }
    }
}
