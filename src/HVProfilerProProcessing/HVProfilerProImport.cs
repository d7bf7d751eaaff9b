/*
 * Imports Grilla recording files into an Oasis database through a form: the user picks one file,
 * or a folder and extension for batch mode, and a target database, and header details are shown as
 * files are chosen. The import button opens or creates the database and checks the stored slice
 * width and sample rate against the chosen values. For each file it writes one whole-recording
 * record plus one record per time slice, with the slice's sample arrays, to a line named from the
 * line number. Per-line data sits in form-level VV and VA fields shared by create_VV, create_Chan,
 * set_VV_length, the record loop and store_VV_data, and import_cleanup releases them. A
 * dontRunHandler flag stops control events from re-entering each other while the code itself
 * changes control values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;

namespace HVProfilerProProcessing
{
    public partial class HVProfilerProImport : Geosoft.GX.Controls.BaseForm
    {
        /// <summary>
        /// Database handle used by every write. It comes either from locking a database already
        /// loaded in the editor or from opening the file directly, and import_cleanup releases it
        /// according to bLock.
        /// </summary>
        private CDB hDB;
        /// <summary>
        /// One VA per data channel of the Grilla file, where each VA row holds one time slice of
        /// samples. create_VV sizes the array from the header's channel count with null entries,
        /// and create_Chan fills each entry through ReadChannelVA.
        /// </summary>
        private CVA[] hVADataCols;
        /// <summary>
        /// Channel handles that match hVADataCols index for index; store_VV_data uses them to write
        /// each VA back to the line.
        /// </summary>
        private int[] iChanDataCols;
        /// <summary>
        /// A single handler reused for every file. Setting its GrillaFile property switches which
        /// file its header and data describe, so whichever code set it last decides what
        /// SaveGrillaDataInDatabase stores.
        /// </summary>
        private GrillaFileHandler MyGrillaFileHandler;
        /// <summary>
        /// Header of the file most recently loaded by LoadGrillaFileHeader or by the import button;
        /// DisplayGrillaLineStation and the FileIsValid check in SaveGrillaDataInDatabase read it.
        /// </summary>
        private GrillaFileHandler.GrillaHeader myGrillaHeader;
        /// <summary>
        /// Editor-side database handle. It is set only when the target database is loaded in the
        /// editor, or by import_cleanup when it reloads the database after a direct open.
        /// </summary>
        private CEDB hEDB = null;
        /// <summary>
        /// True when hDB came from locking a database already loaded in the editor. import_cleanup
        /// then unlocks and disposes hEDB instead of disposing hDB, and the early failure returns
        /// in SaveGrillaDataInDatabase unlock it as well.
        /// </summary>
        private bool bLock = false;
        /// <summary>
        /// Database metadata used by the import button to store, or compare, the slice width and
        /// sample rate for the whole database.
        /// </summary>
        private CMETA hMETA = null;
        /// <summary>
        /// List of selected lines, refilled whenever the code needs to look a line name up; column
        /// 0 is searched for the name and column 1 gives its symbol.
        /// </summary>
        private CLST lineLST = null;
        /// <summary>
        /// Row of the target line in lineLST, or -1 when the name is not found.
        /// </summary>
        private int indLine = -1;
        /// <summary>
        /// Symbol of the target line, which starts as the dummy integer. create_Chan and
        /// store_VV_data both take it, so it must be set before either runs.
        /// </summary>
        private int lineSymb = Constant.iDUMMY;
        /// <summary>
        /// Whole-line column buffers with one element per record. set_VV_length keeps them all at
        /// the same length, so index i in each one describes the same record.
        /// </summary>
        private CVV hVVStation = null;
        private CVV hVVX = null;
        private CVV hVVY = null;
        private CVV hVVZ = null;
        private CVV hVVLatitude = null;
        private CVV hVVLongitude = null;
        private CVV hVVDate = null;
        private CVV hVVTime = null;
        private CVV hVVDuration = null;
        private CVV hVVTimeSlice = null;
        private CVV hVVSampleRate = null;
        private CVV hVVDeltaF = null;
        private CVV hVVUseSlice = null;
        private CVV hVVSiteID = null;
        private CVV hVVInstrument = null;
        private CVV hVVFile = null;
        private CVV hVVHorizonFreq = null;
        private CVV hVVHorizonDepth = null;
        private CVV hVVHorizonVs = null;
        private CVV hVVWindowWidth = null;
        private CVV hVVDoDetrend = null;
        private CVV hVVDataFilter = null;
        private CVV hVVSpectrumFilter = null;
        private CVV hVVSpectrumFilterWidth = null;
        /// <summary>
        /// Handles that create_Chan returns for the matching VVs, or -1 before it has run;
        /// store_VV_data writes each VV to its handle.
        /// </summary>
        private int iChanStation = -1;
        private int iChanX = -1;
        private int iChanY = -1;
        private int iChanZ = -1;
        private int iChanLatitude = -1;
        private int iChanLongitude = -1;
        private int iChanDate = -1;
        private int iChanTime = -1;
        private int iChanDuration = -1;
        private int iChanTimeSlice = -1;
        private int iChanSampleRate = -1;
        private int iChanDeltaF = -1;
        private int iChanUseSlice = -1;
        private int iChanSiteID = -1;
        private int iChanInstrument = -1;
        private int iChanFile = -1;
        private int iChanHorizonFreq = -1;
        private int iChanHorizonDepth = -1;
        private int iChanHorizonVs = -1;
        private int iChanWindowWidth = -1;
        private int iChanDoDetrend = -1;
        private int iChanDataFilter = -1;
        private int iChanSpectrumFilter = -1;
        private int iChanSpectrumFilterWidth = -1;
        /// <summary>
        /// Folder searched in batch mode; it falls back to the working directory when the folder
        /// box is empty.
        /// </summary>
        private string sGrillaFilePath = "";
        /// <summary>
        /// Search pattern for batch mode, taken from the extension box, with "*.dat" used when the
        /// box is empty.
        /// </summary>
        private string sGrillaFileExt = "";
        /// <summary>
        /// Batch file list after invalid files are removed; the scroll bar and indGrillaFiles index
        /// into it.
        /// </summary>
        private List<string> rGrillaFiles = new List<string>();
        /// <summary>
        /// Zero means no batch list is in force, and the import button then falls back to the
        /// single shown file even when batch mode is ticked.
        /// </summary>
        private int numGrillaFiles = 0;
        /// <summary>
        /// 1-based position in rGrillaFiles that matches the scroll bar value, so one is subtracted
        /// before indexing the list.
        /// </summary>
        private int indGrillaFiles = 1;
        /// <summary>
        /// Re-entrancy guard. It is set while code changes the file box, scroll bar or extension
        /// box, so the change handlers those changes raise return at once instead of reloading
        /// headers or rebuilding the list.
        /// </summary>
        private bool dontRunHandler = false;
        /// <summary>
        /// Copied from the log check box at import time. It is cleared when an error path in
        /// SaveGrillaDataInDatabase closes the log, and every log write tests it first.
        /// </summary>
        private bool doLog = false;
        /// <summary>
        /// Log writer opened by the import button with AutoFlush on, so lines reach the file even
        /// if a later step fails.
        /// </summary>
        private StreamWriter logtext = null;
        /// <summary>
        /// Slice width read from the combo text as an integer. It is written as Duration for slice
        /// records and compared with the database's SliceWidth attribute and existing slice
        /// durations.
        /// </summary>
        private int iTimeSliceWidth = 0;
        /// <summary>
        /// Samples per slice, which is the sample rate times the slice width; it is also the row
        /// width of every VA channel.
        /// </summary>
        private int iTimeSliceSamples = 0;
        /// <summary>
        /// Number of whole slices that fit in the file; any remaining samples past the last whole
        /// slice are not stored.
        /// </summary>
        private int nSliceLoop = 0;
        /// <summary>
        /// Line name after trimming, with "L" added in front unless it already starts with L or T.
        /// </summary>
        private string sLineNumber = "";
        /// <summary>
        /// Station value parsed from the station box; the dummy real marks a failed parse.
        /// </summary>
        private double StationNumber = 0d;
        /// <summary>
        /// Records in the current file that overwrote an existing record with the same station,
        /// date and time. It is reset for each file and summed by the import button.
        /// </summary>
        private int nDup = 0;

        /// <summary>
        /// Designer constructor; controls are created first so that TranslateControls has controls
        /// to act on.
        /// </summary>
        public HVProfilerProImport()
        {
            InitializeComponent();
            base.TranslateControls();
        }

        /// <summary>
        /// Constructor used when the form runs inside the host, which passes its pointer to the
        /// base form.
        /// </summary>
        public HVProfilerProImport(IntPtr pGeo) : base(pGeo)
        {
            InitializeComponent();
            base.TranslateControls();
        }

        /// <summary>
        /// Translates the controls while the form is allowed to grow, then pre-fills the database
        /// box with the database currently open in the editor, if there is one.
        /// </summary>
        protected override void InitializeForm()
        {
            base.StartGrowFormDuringTranslation();
            base.TranslateControls();
            base.InitializeForm();
            base.EndGrowFormDuringTranslation();
            // When no database is current, or its name is empty, the box keeps whatever value it
            // already had.
            CEDB currentEDB = CEDB.CurrentIfExists();
            if (currentEDB != null && !currentEDB.bIsNull())
            {
                string sName = "";
                currentEDB.IGetName(ref sName);
                if (sName != "")
                {
                    fileHVProfilerProDatabase.SetCurrentValue(sName);
                }
            }
        }

        /// <summary>
        /// Adds no checks of its own; the dialog is valid exactly when the base validation passes.
        /// </summary>
        public override bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            bool bValid = true;
            if (!base.bValidateDialog(ref strINIError, bUseErrorProvider)) bValid = false;
            return bValid;
        }

        /// <summary>
        /// Entry point for the host. The form is shown only in interactive mode; otherwise the
        /// controls are refreshed from the INI component, and Execute runs when the result is OK.
        /// </summary>
        [CGXAttribute("")]
        public void Run()
        {
            DialogResult result = DialogResult.OK;
            try
            {
                InitializeForm();
                // In non-interactive mode result stays OK, so Execute still runs after the
                // controls are refreshed.
                if (CSYS.iInteractive() != 0) result = base.ShowDialog(); else ini.RefreshControls();
            }
            catch (ApplicationException ex)
            {
                // An ApplicationException with an empty message is treated as a quiet cancel,
                // while any message aborts the host with that text.
                if (ex.Message.Length > 0) CSYS.Abort(ex.Message); else result = DialogResult.Cancel;
            }
            catch (Exception ex)
            {
                CSYS.Abort(base.CreateGXFailureMessage(ex.Message));
            }
            // Execute only validates the dialog; the import is done from the import button while
            // the form is open, not here.
            if (result == DialogResult.OK)
            {
                try
                {
                    Execute();
                }
                catch (Exception ex)
                {
                    if (ex.Message.Length > 0) CSYS.Abort(ex.Message);
                }
            }
        }

        /// <summary>
        /// Aborts the host with the validation text when the dialog is not valid, and does nothing
        /// else.
        /// </summary>
        private void Execute()
        {
            string sError = string.Empty;
            if (!bValidateDialog(ref sError, false)) CSYS.Abort(sError);
        }

        /// <summary>
        /// The button's DialogResult of OK closes the dialog, so this handler has nothing to add.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills the header panel from a parsed header, or blanks every label when passed null.
        /// Errors are shown in a message box and cleared, never rethrown.
        /// </summary>
        private void DisplayGrillaHeader(GrillaFileHandler.GrillaHeader myFileHeader)
        {
            try
            {
                if (myFileHeader != null)
                {
                    infoLabelSiteID.TextRight = myFileHeader.SiteID;
                    infoLabelInstrument.TextRight = myFileHeader.Instrument;
                    infoLabelNumberOfChannels.TextRight = myFileHeader.NumberOfChannels.ToString("0");
                    // Start and end times are shown day first with a two-digit year, for example
                    // 05/03/21 14:07:00.
                    infoLabelStartRecording.TextRight = myFileHeader.StartRecording.ToString("dd/MM/yy HH:mm:ss");
                    infoLabelEndRecording.TextRight = myFileHeader.EndRecording.ToString("dd/MM/yy HH:mm:ss");
                    infoLabelDuration.TextRight = myFileHeader.Duration.ToString("0");
                    infoLabelLatitude.TextRight = WDUtils.encode_dms(myFileHeader.Latitude, -1, 3);
                    infoLabelLongitude.TextRight = WDUtils.encode_dms(myFileHeader.Longitude, 1, 3);
                    // Altitudes at or below -1e30 are treated as missing and shown as "*".
                    if (myFileHeader.Altitude > -1e+30)
                    {
                        infoLabelAltitude.TextRight = myFileHeader.Altitude.ToString("0.0");
                    }
                    else
                    {
                        infoLabelAltitude.TextRight = "*";
                    }
                    infoLabelSampleRate.TextRight = myFileHeader.SampleRate.ToString("0");
                    infoLabelNumberOfSamples.TextRight = myFileHeader.NumSamples.ToString("0");
                }
                else
                {
                    infoLabelSiteID.TextRight = "";
                    infoLabelInstrument.TextRight = "";
                    infoLabelNumberOfChannels.TextRight = "";
                    infoLabelStartRecording.TextRight = "";
                    infoLabelEndRecording.TextRight = "";
                    infoLabelDuration.TextRight = "";
                    infoLabelLatitude.TextRight = "";
                    infoLabelLongitude.TextRight = "";
                    infoLabelAltitude.TextRight = "";
                    infoLabelSampleRate.TextRight = "";
                    infoLabelNumberOfSamples.TextRight = "";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// When "use site ID" is ticked, splits the current header's SiteID into the line and
        /// station boxes. Otherwise, or when the split gives other than two parts, the boxes keep
        /// their text.
        /// </summary>
        private void DisplayGrillaLineStation()
        {
            try
            {
                if (myGrillaHeader != null)
                {
                    if (checkBox_UseSiteID.Checked && myGrillaHeader.SiteID != "")
                    {
                        // The split is on the first comma only, with parts trimmed afterwards:
                        // "12, 350" gives line "12" and station "350", while "12,3,4" gives
                        // station "3,4", which later fails to parse as a number.
                        string[] parts = myGrillaHeader.SiteID.Split(new string[] { "," }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            textBox_LineNumber.Text = parts[0].Trim();
                            textBox_StationNumber.Text = parts[1].Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the batch list from the folder and extension boxes, drops unreadable files,
        /// sets up the scroll bar and loads the first file's header. Returns 0 on success and -1 on
        /// any failure, leaving numGrillaFiles at 0 so batch import is not used.
        /// </summary>
        private int GenerateGrillaFileList()
        {
            try
            {
                numGrillaFiles = 0;
                label_num_files.Text = "Number of files: 0";
                sGrillaFilePath = textBox_FolderLoadGrilla.Text;
                // An empty folder box means the current working directory.
                if (sGrillaFilePath == "")
                {
                    sGrillaFilePath = Directory.GetCurrentDirectory();
                }
                // A missing folder returns -1 with the count label already reset to zero.
                if (!Directory.Exists(sGrillaFilePath)) return -1;
                sGrillaFileExt = textBox_extension.Text;
                if (sGrillaFileExt == "")
                {
                    sGrillaFileExt = "*.dat";
                }
                // Patterns without a leading "*." must be at least three characters long: "dat"
                // and "*.x" pass, while "ab" is rejected.
                if (!sGrillaFileExt.StartsWith("*.") && sGrillaFileExt.Length < 3) return -1;
                rGrillaFiles = new List<string>();
                WDUtils.DirSearch(ref rGrillaFiles, sGrillaFilePath, sGrillaFileExt);
                // ValidateGrillaFileList removes files whose header is not valid. If it removes
                // them all, the indexing below throws and the catch returns -1.
                if (ValidateGrillaFileList() < 0)
                {
                    return -1;
                }
                numGrillaFiles = rGrillaFiles.Count;
                label_num_files.Text = "Number of files: " + numGrillaFiles.ToString("0");
                // Guards the scroll bar and file box changes below so their events do not reload
                // the header; the header is loaded once, directly.
                dontRunHandler = true;
                // The scroll bar runs from 1 to the file count. With LargeChange 1, the user can
                // reach the last value, and it is hidden when only one file remains.
                if (numGrillaFiles > 1)
                {
                    hScrollBar_GrillaFile.Maximum = numGrillaFiles;
                    hScrollBar_GrillaFile.Value = 1;
                    hScrollBar_GrillaFile.Visible = true;
                }
                else
                {
                    hScrollBar_GrillaFile.Maximum = 1;
                    hScrollBar_GrillaFile.Value = 1;
                    hScrollBar_GrillaFile.Visible = false;
                }
                // Always starts at the first file, whatever was shown before.
                indGrillaFiles = 1;
                FileLoadGrilla.SetCurrentValue(rGrillaFiles[indGrillaFiles - 1]);
                LoadGrillaFileHeader(rGrillaFiles[indGrillaFiles - 1]);
                dontRunHandler = false;
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Writes the handler's current file to the database and returns 0, or returns -1 after a
        /// message. It checks the header, data, line and station, builds or reuses the line, reads
        /// the existing channels, adds or overwrites records, then writes all channels back.
        /// </summary>
        private int SaveGrillaDataInDatabase()
        {
            try
            {
                if (doLog)
                {
                    logtext.WriteLine(Environment.NewLine + "File name to store: " + MyGrillaFileHandler.GrillaFile + Environment.NewLine);
                    logtext.WriteLine("Number of data channels to store: " + MyGrillaFileHandler.GrillaFileHeader.NumberOfChannels.ToString("0") + Environment.NewLine);
                }
                // Checks the field read into myGrillaHeader, which both callers set from the
                // handler before calling.
                if (!myGrillaHeader.FileIsValid)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("There was a problem decoding the Grilla file header", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return -1;
                }
                // A GrillaDataRead of 0 means the samples are not in memory yet. Reading
                // LoadGrillaData loads them, and a result of zero or less aborts the file.
                if (MyGrillaFileHandler.GrillaDataRead == 0)
                {
                    int iLoaded = MyGrillaFileHandler.LoadGrillaData;
                    if (iLoaded <= 0)
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("There was a problem decoding the Grilla data", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return -1;
                    }
                }
                sLineNumber = textBox_LineNumber.Text.Trim();
                if (sLineNumber.Trim() == "")
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("The line number is not valid", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return -1;
                }
                // Example: "12" becomes "L12", while "T5" and "L3" are kept as typed.
                if (!sLineNumber.StartsWith("L") && !sLineNumber.StartsWith("T")) sLineNumber = "L" + sLineNumber;
                StationNumber = Constant.rDUMMY;
                // Both a parse failure and a typed value equal to the dummy real end up as the
                // dummy and are rejected below.
                if (!double.TryParse(textBox_StationNumber.Text.Trim(), out StationNumber)) StationNumber = Constant.rDUMMY;
                if (StationNumber == Constant.rDUMMY)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("The station number is not valid", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return -1;
                }
                if (doLog)
                {
                    logtext.WriteLine("Line Number: " + sLineNumber);
                    logtext.WriteLine("Station Number: " + StationNumber.ToString("0.0") + Environment.NewLine);
                }
                // Example: 100 samples per second with a 30 second slice gives 3000 samples per
                // slice; 90500 samples then give 30 slices by integer division, and the last 500
                // samples are left out. A product of zero throws here and the catch returns -1.
                iTimeSliceSamples = MyGrillaFileHandler.GrillaFileHeader.SampleRate * iTimeSliceWidth;
                nSliceLoop = MyGrillaFileHandler.GrillaFileHeader.NumSamples / iTimeSliceSamples;
                nDup = 0;
                if (doLog)
                {
                    logtext.WriteLine("Width of time slice: " + iTimeSliceWidth.ToString("0"));
                    logtext.WriteLine("Number of data per time slice: " + iTimeSliceSamples.ToString("0"));
                    logtext.WriteLine("Number of slices to store: " + nSliceLoop.ToString() + Environment.NewLine);
                }
                // Looks the line name up among the selected lines so that an existing line is
                // reused rather than duplicated.
                lineLST = CLST.Create(84);
                hDB.SelectedLineLST(lineLST);
                indLine = lineLST.iFindItem(0, sLineNumber);
                lineSymb = Constant.iDUMMY;
                if (indLine == -1)
                {
                    if (doLog) logtext.WriteLine("Create line in database" + Environment.NewLine);
                    // A missing line is created and committed, then the list is refilled and
                    // searched again, because the symbol is read from the list and not from
                    // CreateSymb's result.
                    indLine = hDB.CreateSymb(sLineNumber, Constant.DB_SYMB_LINE, 0, 100);
                    hDB.Commit();
                    if (indLine == -1)
                    {
                        if (doLog) logtext.WriteLine("Creation of line " + sLineNumber + " failed" + Environment.NewLine);
                        if (doLog) { logtext.Close(); doLog = false; }
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Creation of line " + sLineNumber + " failed", "CreateSymb", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        if (bLock) hEDB.UnLock();
                        return -1;
                    }
                    lineLST = CLST.Create(84);
                    hDB.SelectedLineLST(lineLST);
                    indLine = lineLST.iFindItem(0, sLineNumber);
                    if (indLine == -1)
                    {
                        if (doLog) logtext.WriteLine("Selection of line " + sLineNumber + " failed" + Environment.NewLine);
                        if (doLog) { logtext.Close(); doLog = false; }
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Selection of line " + sLineNumber + " failed", "iFindItem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        if (bLock) hEDB.UnLock();
                        return -1;
                    }
                }
                // Column 1 of the line list holds the line's symbol; a dummy there means it could
                // not be read.
                lineSymb = lineLST.iGetInt(1, indLine);
                if (lineSymb == Constant.iDUMMY)
                {
                    if (doLog) logtext.WriteLine("Creation of line symbol for " + sLineNumber + " failed" + Environment.NewLine);
                    if (doLog) { logtext.Close(); doLog = false; }
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Creation of line symbol for " + sLineNumber + " failed", "lineLST.iGetInt " + indLine.ToString("0"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    if (bLock) hEDB.UnLock();
                    return -1;
                }
                // The VV buffers are created on the first file only, while hVVStation is still
                // null. Later files reuse them, and create_Chan reloads them for the new line.
                if (hVVStation == null)
                {
                    if (doLog) logtext.WriteLine("Create VV" + Environment.NewLine);
                    if (create_VV() == -1) return -1;
                }
                if (create_Chan(lineSymb) == -1) return -1;
                // After create_Chan, the Station buffer's length is taken as the number of records
                // already on the line; new records are placed after them.
                int iExistingLength = hVVStation.iLength();
                if (doLog) logtext.WriteLine("Set lengths for the database channels: " + (iExistingLength + nSliceLoop + 1).ToString("0") + Environment.NewLine);
                // Room for one whole-recording record plus nSliceLoop slice records past the
                // existing ones, for example 5 existing + 30 slices + 1 = 36 rows.
                set_VV_length(iExistingLength + nSliceLoop + 1);
                if (doLog) logtext.WriteLine("Convert the start/end time" + Environment.NewLine);
                double dDate = 0d;
                double dTime = 0d;
                // The date and time are derived from the recording start and advanced by one slice
                // width after every record.
                DateTime dtSlice = MyGrillaFileHandler.GrillaFileHeader.StartRecording;
                WDUtils.GetYearDateFromDateTime(dtSlice, ref dDate, ref dTime);
                if (doLog) logtext.WriteLine("Decode the header fields" + Environment.NewLine);
                string sSiteID = MyGrillaFileHandler.GrillaFileHeader.SiteID.Trim();
                // SiteID, instrument and file name are each cut to at most 32 characters and
                // trimmed again before being stored in the string channels.
                if (sSiteID.Length > 32)
                {
                    sSiteID = sSiteID.Substring(0, 32).Trim();
                }
                string sInstrument = MyGrillaFileHandler.GrillaFileHeader.Instrument.Trim();
                if (sInstrument.Length > 32)
                {
                    sInstrument = sInstrument.Substring(0, 32).Trim();
                }
                string sFileName = Path.GetFileName(MyGrillaFileHandler.GrillaFile).Trim();
                if (sFileName.Length > 32)
                {
                    sFileName = sFileName.Substring(0, 32).Trim();
                }
                if (doLog) logtext.WriteLine("Loop through the grilla data and store it in the database" + Environment.NewLine);
                int iRecord = 0;
                int iNextRecord = iExistingLength;
                // iSlice -1 is the whole-recording record, with TimeSlice 0, the header duration
                // and no sample rows; iSlice 0 to nSliceLoop-1 become slices 1 to nSliceLoop, each
                // with the slice width as its duration.
                for (int iSlice = -1; iSlice < nSliceLoop; iSlice++)
                {
                    iRecord = -1;
                    // On a line that already has records, MatchStationDateTime looks for one with
                    // the same station, date and time and gets the index of the last filled
                    // record. A hit is overwritten and counted in nDup, while -1 appends at the
                    // next free row.
                    if (iExistingLength > 0) iRecord = OasisAPI.OasisAPIutilities.MatchStationDateTime(iNextRecord - 1, hVVStation, hVVDate, hVVTime, StationNumber, dDate, dTime);
                    if (iRecord == -1)
                    {
                        iRecord = iNextRecord;
                        iNextRecord++;
                    }
                    else
                    {
                        nDup++;
                    }
                    hVVStation.SetReal(iRecord, StationNumber);
                    hVVDate.SetReal(iRecord, dDate);
                    hVVTime.SetReal(iRecord, dTime);
                    hVVSampleRate.SetReal(iRecord, MyGrillaFileHandler.GrillaFileHeader.SampleRate);
                    hVVDeltaF.SetReal(iRecord, 0d);
                    if (iSlice == -1)
                    {
                        if (doLog) logtext.WriteLine("Create record for total reading" + Environment.NewLine);
                        hVVDuration.SetInt(iRecord, MyGrillaFileHandler.GrillaFileHeader.Duration);
                    }
                    else
                    {
                        if (doLog) logtext.WriteLine("Create record for slice " + (iSlice + 1).ToString("0") + Environment.NewLine);
                        hVVDuration.SetInt(iRecord, iTimeSliceWidth);
                    }
                    // TimeSlice 0 marks the whole-recording record, which lets the consistency
                    // check in the import button leave those records out of its duration test.
                    hVVTimeSlice.SetInt(iRecord, iSlice + 1);
                    // Latitude and longitude are written only when above -999, and altitude only
                    // when above the dummy real; otherwise the row keeps whatever it already held.
                    if (MyGrillaFileHandler.GrillaFileHeader.Latitude > -999d) hVVLatitude.SetReal(iRecord, MyGrillaFileHandler.GrillaFileHeader.Latitude);
                    if (MyGrillaFileHandler.GrillaFileHeader.Longitude > -999d) hVVLongitude.SetReal(iRecord, MyGrillaFileHandler.GrillaFileHeader.Longitude);
                    if (MyGrillaFileHandler.GrillaFileHeader.Altitude > Constant.rDUMMY) hVVZ.SetReal(iRecord, MyGrillaFileHandler.GrillaFileHeader.Altitude);
                    hVVUseSlice.SetInt(iRecord, 1);
                    hVVSiteID.SetString(iRecord, sSiteID);
                    hVVInstrument.SetString(iRecord, sInstrument);
                    hVVFile.SetString(iRecord, sFileName);
                    if (iSlice > -1)
                    {
                        if (doLog) logtext.WriteLine("Save the array data for slice " + (iSlice + 1).ToString("0") + Environment.NewLine);
                        // Slice k (iSlice = k-1) takes data rows from (k-1) × iTimeSliceSamples
                        // onward, for example rows 3000 to 5999 for slice 2 with 3000 samples per
                        // slice.
                        for (int iSample = 0; iSample < iTimeSliceSamples; iSample++)
                        {
                            for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                            {
                                hVADataCols[iCol].SetReal(iRecord, iSample, MyGrillaFileHandler.GrillaDataArray[iSlice * iTimeSliceSamples + iSample, iCol]);
                            }
                        }
                    }
                    // The clock moves forward after every record, including the whole-recording
                    // one, so the whole record carries the start time and slice k is stamped k
                    // slice widths after it.
                    dtSlice = dtSlice.AddSeconds(iTimeSliceWidth);
                    WDUtils.GetYearDateFromDateTime(dtSlice, ref dDate, ref dTime);
                }
                // Duplicates leave fewer rows filled than were allocated. The first dummy station
                // before the end of the allocated range marks where the filled rows stop, and
                // every buffer is cut back to that length.
                int iFirstDummy = hVVStation.iFindDum(0, iExistingLength + nSliceLoop, 0, 0);
                if (iFirstDummy > -1 && iFirstDummy < iExistingLength + nSliceLoop)
                {
                    if (doLog) logtext.WriteLine("Trim off any trailing nulls: " + iFirstDummy.ToString("0") + Environment.NewLine);
                    set_VV_length(iFirstDummy);
                }
                if (doLog) logtext.WriteLine("Store the data into the database" + Environment.NewLine);
                // Nothing reaches the line until this call; earlier failures leave the line's
                // channel data as it was, apart from a newly created line.
                if (store_VV_data() == -1) return -1;
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Removes from rGrillaFiles every file whose header is not valid, by pointing the shared
        /// handler at each one in turn. An empty list returns -1; otherwise it returns 0, even if
        /// every file was removed.
        /// </summary>
        private int ValidateGrillaFileList()
        {
            try
            {
                if (rGrillaFiles.Count < 1) return -1;
                if (MyGrillaFileHandler == null)
                {
                    MyGrillaFileHandler = new GrillaFileHandler();
                }
                // Walks backwards so that RemoveAt does not shift files that have not been checked
                // yet.
                for (int iFile = rGrillaFiles.Count - 1; iFile >= 0; iFile--)
                {
                    MyGrillaFileHandler.GrillaFile = rGrillaFiles[iFile];
                    if (!MyGrillaFileHandler.GrillaFileHeader.FileIsValid)
                    {
                        rGrillaFiles.RemoveAt(iFile);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Creates empty (length 0) buffers for every record channel and the empty VA array.
        /// Returns -1 as soon as one of the checked buffers is null; set_VV_length later gives them
        /// their size.
        /// </summary>
        private int create_VV()
        {
            try
            {
                // Doubles, longs and the -32 type used for SiteID, Instrument and File must match
                // the types create_Chan asks for on the same channel names.
                hVVStation = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVStation == null) return -1;
                hVVX = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVY = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVZ = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVX == null || hVVY == null || hVVZ == null) return -1;
                hVVLatitude = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVLongitude = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVLatitude == null || hVVLongitude == null) return -1;
                hVVDate = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVTime = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVDuration = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVTimeSlice = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVDate == null || hVVTime == null || hVVDuration == null || hVVTimeSlice == null) return -1;
                hVVSampleRate = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDeltaF = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVUseSlice = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVSampleRate == null || hVVDeltaF == null || hVVUseSlice == null) return -1;
                hVVSiteID = CVV.CreateExt(-32, 0);
                hVVInstrument = CVV.CreateExt(-32, 0);
                hVVFile = CVV.CreateExt(-32, 0);
                if (hVVSiteID == null || hVVInstrument == null || hVVFile == null) return -1;
                hVVHorizonFreq = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVHorizonDepth = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVHorizonVs = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVHorizonFreq == null || hVVHorizonDepth == null || hVVHorizonVs == null) return -1;
                hVVWindowWidth = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDoDetrend = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDataFilter = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVSpectrumFilter = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVSpectrumFilterWidth = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVWindowWidth == null || hVVDoDetrend == null || hVVDataFilter == null || hVVSpectrumFilterWidth == null) return -1;
                // The VA count is fixed by the current file's channel count; the VAs themselves
                // are created in create_Chan, where the slice width in samples is known.
                hVADataCols = new CVA[MyGrillaFileHandler.GrillaFileHeader.NumberOfChannels];
                for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                {
                    hVADataCols[iCol] = null;
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Finds or creates each named channel on the given line and loads its current values into
        /// the matching buffer, keeping the handles for store_VV_data. Any -1 handle aborts with
        /// -1, and the database is committed only when all of them succeed.
        /// </summary>
        private int create_Chan(int lineSymb)
        {
            try
            {
                if (doLog) logtext.WriteLine("Create handles for the database channels" + Environment.NewLine);
                // Station is read first because its length is later taken as the existing record
                // count of the line.
                iChanStation = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Station", Constant.GS_DOUBLE, lineSymb, hVVStation, -1);
                if (iChanStation == -1) return -1;
                iChanX = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "X", Constant.GS_DOUBLE, lineSymb, hVVX, -1);
                iChanY = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Y", Constant.GS_DOUBLE, lineSymb, hVVY, -1);
                iChanZ = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Z", Constant.GS_DOUBLE, lineSymb, hVVZ, -1);
                if (iChanX == -1 || iChanY == -1 || iChanZ == -1) return -1;
                iChanLatitude = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Latitude", Constant.GS_DOUBLE, lineSymb, hVVLatitude, -1);
                iChanLongitude = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Longitude", Constant.GS_DOUBLE, lineSymb, hVVLongitude, -1);
                if (iChanLatitude == -1 || iChanLongitude == -1) return -1;
                iChanDate = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Date", Constant.GS_DOUBLE, lineSymb, hVVDate, 3);
                iChanTime = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Time", Constant.GS_DOUBLE, lineSymb, hVVTime, 2);
                iChanDuration = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Duration", Constant.GS_LONG, lineSymb, hVVDuration, -1);
                iChanTimeSlice = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "TimeSlice", Constant.GS_LONG, lineSymb, hVVTimeSlice, -1);
                if (iChanDate == -1 || iChanTime == -1 || iChanDuration == -1 || iChanTimeSlice == -1) return -1;
                iChanSampleRate = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SampleRate", Constant.GS_LONG, lineSymb, hVVSampleRate, -1);
                iChanDeltaF = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DeltaF", Constant.GS_DOUBLE, lineSymb, hVVDeltaF, -1);
                iChanUseSlice = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "UseSlice", Constant.GS_LONG, lineSymb, hVVUseSlice, -1);
                if (iChanSampleRate == -1 || iChanDeltaF == -1 || iChanUseSlice == -1) return -1;
                iChanSiteID = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SiteID", -32, lineSymb, hVVSiteID, -1);
                iChanInstrument = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Instrument", -32, lineSymb, hVVInstrument, -1);
                iChanFile = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "File", -32, lineSymb, hVVFile, -1);
                if (iChanSiteID == -1 || iChanInstrument == -1 || iChanFile == -1) return -1;
                iChanHorizonFreq = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonFreq", Constant.GS_DOUBLE, lineSymb, hVVHorizonFreq, -1);
                iChanHorizonDepth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonDepth", Constant.GS_DOUBLE, lineSymb, hVVHorizonDepth, -1);
                iChanHorizonVs = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonVs", Constant.GS_DOUBLE, lineSymb, hVVHorizonVs, -1);
                if (iChanHorizonFreq == -1 || iChanHorizonDepth == -1 || iChanHorizonVs == -1) return -1;
                iChanWindowWidth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "WindowWidth", Constant.GS_LONG, lineSymb, hVVWindowWidth, -1);
                iChanDoDetrend = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DoDetrend", Constant.GS_LONG, lineSymb, hVVDoDetrend, -1);
                if (iChanWindowWidth == -1 || iChanDoDetrend == -1) return -1;
                iChanDataFilter = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DataFilter", Constant.GS_LONG, lineSymb, hVVDataFilter, -1);
                iChanSpectrumFilter = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SpectrumFilter", Constant.GS_LONG, lineSymb, hVVSpectrumFilter, -1);
                iChanSpectrumFilterWidth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SpectrumFilterWidth", Constant.GS_LONG, lineSymb, hVVSpectrumFilterWidth, -1);
                if (iChanDataFilter == -1 || iChanSpectrumFilter == -1 || iChanSpectrumFilterWidth == -1) return -1;
                // One VA channel per Grilla channel, named from the handler's ChannelNames, with
                // rows iTimeSliceSamples wide; the width is passed by reference so the helper can
                // change it.
                iChanDataCols = new int[hVADataCols.Length];
                for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                {
                    if (doLog) logtext.WriteLine("Create handle for the VA channel " + (iCol + 1).ToString("0") + ": " + MyGrillaFileHandler.ChannelNames[iCol] + " " + iTimeSliceSamples.ToString("0") + Environment.NewLine);
                    iChanDataCols[iCol] = OasisAPI.OasisAPIutilities.ReadChannelVA(hDB, MyGrillaFileHandler.ChannelNames[iCol], Constant.GS_DOUBLE, lineSymb, ref hVADataCols[iCol], ref iTimeSliceSamples, -1);
                    if (iChanDataCols[iCol] == -1) return -1;
                }
                if (doLog) logtext.WriteLine("All handles created for the database channels" + Environment.NewLine);
                // The commit keeps channels that were just created on the line even if a later
                // step fails.
                hDB.Commit();
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Sets every VV and every data VA to the same number of rows, so that index i still means
        /// the same record in all of them. Errors are shown and cleared but not returned.
        /// </summary>
        private void set_VV_length(int iLen)
        {
            try
            {
                hVVStation.SetLen(iLen);
                hVVX.SetLen(iLen);
                hVVY.SetLen(iLen);
                hVVZ.SetLen(iLen);
                hVVLatitude.SetLen(iLen);
                hVVLongitude.SetLen(iLen);
                hVVDate.SetLen(iLen);
                hVVTime.SetLen(iLen);
                hVVDuration.SetLen(iLen);
                hVVTimeSlice.SetLen(iLen);
                hVVSampleRate.SetLen(iLen);
                hVVDeltaF.SetLen(iLen);
                hVVUseSlice.SetLen(iLen);
                hVVSiteID.SetLen(iLen);
                hVVInstrument.SetLen(iLen);
                hVVFile.SetLen(iLen);
                hVVHorizonFreq.SetLen(iLen);
                hVVHorizonDepth.SetLen(iLen);
                hVVHorizonVs.SetLen(iLen);
                hVVWindowWidth.SetLen(iLen);
                hVVDoDetrend.SetLen(iLen);
                hVVDataFilter.SetLen(iLen);
                hVVSpectrumFilter.SetLen(iLen);
                hVVSpectrumFilterWidth.SetLen(iLen);
                for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                {
                    if (doLog) logtext.WriteLine("Set length of VA channel " + (iCol + 1).ToString("0") + ": " + iLen.ToString("0") + Environment.NewLine);
                    hVADataCols[iCol].SetLn(iLen);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MyGrillaFileHandler.GrillaFileHeader.NumberOfChannels.ToString("0") + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Writes each buffer back to its channel on lineSymb, then each data VA. The helpers'
        /// results are not checked, so only an exception makes this return -1.
        /// </summary>
        private int store_VV_data()
        {
            try
            {
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanStation, hVVStation);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanLatitude, hVVLatitude);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanLongitude, hVVLongitude);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanZ, hVVZ);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDate, hVVDate);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanTime, hVVTime);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDuration, hVVDuration);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSampleRate, hVVSampleRate);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDeltaF, hVVDeltaF);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanUseSlice, hVVUseSlice);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanTimeSlice, hVVTimeSlice);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSiteID, hVVSiteID);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanInstrument, hVVInstrument);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanFile, hVVFile);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanHorizonFreq, hVVHorizonFreq);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanHorizonDepth, hVVHorizonDepth);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanHorizonVs, hVVHorizonVs);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanWindowWidth, hVVWindowWidth);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDoDetrend, hVVDoDetrend);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDataFilter, hVVDataFilter);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSpectrumFilter, hVVSpectrumFilter);
                OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSpectrumFilterWidth, hVVSpectrumFilterWidth);
                for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                {
                    OasisAPI.OasisAPIutilities.SaveChannelVA(hDB, lineSymb, iChanDataCols[iCol], hVADataCols[iCol]);
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
                return -1;
            }
        }

        /// <summary>
        /// Releases every buffer and data VA. It returns at once when hVVStation is null, so it can
        /// be called on paths where create_VV never ran.
        /// </summary>
        private void dispose_VV()
        {
            try
            {
                if (hVVStation == null) return;
                if (doLog) logtext.WriteLine("dispose_VV" + Environment.NewLine);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVStation);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVX);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVY);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVZ);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVLatitude);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVLongitude);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDate);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVTime);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDuration);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVTimeSlice);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSampleRate);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDeltaF);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVUseSlice);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSiteID);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVInstrument);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVFile);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonFreq);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonDepth);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonVs);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVWindowWidth);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDoDetrend);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDataFilter);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSpectrumFilter);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSpectrumFilterWidth);
                for (int iCol = 0; iCol < hVADataCols.Length; iCol++)
                {
                    OasisAPI.OasisAPIutilities.DisposeVA(ref hVADataCols[iCol]);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + hVADataCols[0].GeoGXHandle.ToString("0") + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Raised when the user browses to a file. It loads and shows that file's header, with the
        /// guard keeping nested control events from reloading it.
        /// </summary>
        private void FileLoadGrilla_FileTextChanged(object sender, EventArgs e)
        {
            try
            {
                if (dontRunHandler) return;
                dontRunHandler = true;
                LoadGrillaFileHeader(FileLoadGrilla.CurrentValue());
                dontRunHandler = false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Runs the whole import. It validates the form, reads the settings, opens or creates the
        /// database, checks slice width and sample rate against the database, opens the log, then
        /// stores the single file or each batch file before showing totals. Every exit goes through
        /// import_cleanup or re-enables the button.
        /// </summary>
        private void buttonImportData_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            buttonImportData.Enabled = false;
            string sDatabase = string.Empty;
            try
            {
                // The base validation is called directly here, so this form's own bValidateDialog
                // override is not involved.
                if (!base.bValidateDialog())
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("You need to fix the errors on the form before importing the Grilla data", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonImportData.Enabled = true;
                    return;
                }
                labelProcessingStage.Visible = true;
                labelProcessingInfo.Visible = true;
                labelProcessingStage.Text = "Unload form parameters";
                doLog = checkBoxGenerateLog.Checked;
                sDatabase = fileHVProfilerProDatabase.CurrentValue().Trim();
                // The combo text must be an integer; anything else throws and is handled by the
                // outer catch.
                iTimeSliceWidth = Convert.ToInt32(comboBox_SliceLength.Text);
                bLock = false;
                bool bCheckExisting = false;
                labelProcessingStage.Text = "Select database file";
                try
                {
                    // A database already loaded in the editor is unlocked if needed and then
                    // locked to obtain hDB. bCheckExisting is set because it may already hold
                    // data.
                    if (CEDB.iLoaded(sDatabase) != 0)
                    {
                        hEDB = CEDB.Load(sDatabase);
                        if (hEDB.iIsLocked() == 1) hEDB.UnLock();
                        hDB = hEDB.Lock();
                        bLock = true;
                        bCheckExisting = true;
                    }
                    else
                    {
                        // For a file that is not loaded in the editor, the user may overwrite it.
                        // Declining keeps the file and marks it for the consistency checks below.
                        if (File.Exists(sDatabase))
                        {
                            if (MessageBox.Show("The specified database already exists. Do you want to overwrite it?", "Database exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                File.Delete(sDatabase);
                            }
                        }
                        if (!File.Exists(sDatabase))
                        {
                            OasisAPI.OasisAPIutilities.CreateDatabaseDirectly(sDatabase);
                        }
                        else
                        {
                            bCheckExisting = true;
                        }
                        // A directly opened database is not locked, so bLock stays false and
                        // import_cleanup disposes hDB and reloads the file into the editor
                        // afterwards.
                        hDB = CDB.Open(sDatabase, "SUPER", "");
                        hDB.DelLine0();
                        bLock = false;
                    }
                    if (MyGrillaFileHandler == null)
                    {
                        MyGrillaFileHandler = new GrillaFileHandler();
                    }
                    labelProcessingStage.Text = "Check Grilla data file";
                    // Batch mode forces line and station from SiteID, and resets the scroll bar to
                    // 1, which through ValueChanged points the handler and file box at the first
                    // file.
                    if (checkBox_BatchMode.Checked && numGrillaFiles > 0)
                    {
                        if (!checkBox_UseSiteID.Checked)
                        {
                            checkBox_UseSiteID.Checked = true;
                        }
                        hScrollBar_GrillaFile.Value = 1;
                    }
                    // The handler is pointed at the file shown in the box, which in batch mode is
                    // the first file after the reset above.
                    MyGrillaFileHandler.GrillaFile = FileLoadGrilla.CurrentValue();
                    myGrillaHeader = MyGrillaFileHandler.GrillaFileHeader;
                    labelProcessingInfo.Text = Path.GetFileName(MyGrillaFileHandler.GrillaFile);
                    hMETA = CMETA.Create();
                    hDB.GetMETA(hMETA);
                    // Slice width and sample rate are stored once per database as metadata
                    // attributes of a data class, so every later import must use the same values.
                    int iClass = hMETA.CreateClass("CLASS:/Geosoft/Data", -101);
                    int iAttribSliceWidth = hMETA.CreateAttrib("ATTRIB:/Geosoft/Data/SliceWidth", -101, -206);
                    int iAttribSampleRate = hMETA.CreateAttrib("ATTRIB:/Geosoft/Data/SampleRate", -101, -211);
                    // Trace: a new database has bCheckExisting false and gets both attributes
                    // written. An existing database with both attributes goes to the else branch.
                    // An existing database missing either attribute gets them written and keeps
                    // bCheckExisting, so only that case reaches the per-line scan below.
                    if (!(bCheckExisting && hMETA.iHasValue(iClass, iAttribSliceWidth) == 1) || hMETA.iHasValue(iClass, iAttribSampleRate) != 1)
                    {
                        hMETA.SetAttribInt(iClass, iAttribSliceWidth, iTimeSliceWidth);
                        hMETA.SetAttribReal(iClass, iAttribSampleRate, MyGrillaFileHandler.GrillaFileHeader.SampleRate);
                        hDB.SetMETA(hMETA);
                    }
                    else
                    {
                        // Stored values that differ from the chosen slice width or the file's
                        // sample rate stop the import before any data is written.
                        int iStoredSliceWidth = 0;
                        hMETA.GetAttribInt(iClass, iAttribSliceWidth, ref iStoredSliceWidth);
                        if (iTimeSliceWidth != iStoredSliceWidth)
                        {
                            MessageBox.Show("The time slice width for the Grilla data file is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            import_cleanup(sDatabase);
                            return;
                        }
                        double dStoredSampleRate = 0d;
                        hMETA.GetAttribReal(iClass, iAttribSampleRate, ref dStoredSampleRate);
                        if (MyGrillaFileHandler.GrillaFileHeader.SampleRate != dStoredSampleRate)
                        {
                            MessageBox.Show("The sample rate for the Grilla data file is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            import_cleanup(sDatabase);
                            return;
                        }
                        // Matching metadata is enough, so the slower per-line scan is skipped.
                        bCheckExisting = false;
                    }
                    // The scan sets bCheckExisting to false on the first mismatch and breaks out,
                    // and that false value then means the import is aborted.
                    if (bCheckExisting)
                    {
                        labelProcessingStage.Text = "Check current database for consistency";
                        lineLST = CLST.Create(84);
                        hDB.SelectedLineLST(lineLST);
                        string sLineName = string.Empty;
                        lineSymb = -1;
                        int nLines = lineLST.iSize();
                        if (nLines > 0)
                        {
                            double dMin = 0d;
                            double dMax = 0d;
                            int iChanType = 0;
                            int iMinDuration = 0;
                            int iMaxDuration = 0;
                            // The same three channels are looked up once for the whole database,
                            // and each line's values are then read through them.
                            int iChanSR = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "SampleRate", Constant.GS_LONG, ref iChanType, -1);
                            int iChanDur = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "Duration", Constant.GS_LONG, ref iChanType, -1);
                            int iChanSlice = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "TimeSlice", Constant.GS_LONG, ref iChanType, -1);
                            CVV hVVCheckSampleRate = CVV.CreateExt(Constant.GS_LONG, 0);
                            CVV hVVCheckDuration = CVV.CreateExt(Constant.GS_LONG, 0);
                            CVV hVVCheckTimeSlice = CVV.CreateExt(Constant.GS_LONG, 0);
                            for (int iLine = 0; iLine < nLines; iLine++)
                            {
                                lineLST.GtSymbItem(iLine, ref sLineName, ref lineSymb);
                                hDB.LockSymb(lineSymb, ESYMBTABLELOCK.DB_LOCK_READONLY, -1);
                                hDB.GetChanVV(lineSymb, iChanSR, hVVCheckSampleRate);
                                hVVCheckSampleRate.RangeDouble(ref dMin, ref dMax);
                                // The minimum and maximum SampleRate on each line are compared
                                // with the header rate within 0.1, and a bound equal to the dummy
                                // real is not tested. Example: a header rate of 100 against stored
                                // values 100 to 250 fails on the maximum.
                                if (dMin != Constant.rDUMMY)
                                {
                                    if (Math.Abs(dMin - MyGrillaFileHandler.GrillaFileHeader.SampleRate) > 0.1)
                                    {
                                        MessageBox.Show("The time sample rate for the data file import is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        bCheckExisting = false;
                                        hDB.UnLockSymb(lineSymb);
                                        break;
                                    }
                                }
                                if (Math.Abs(dMax - MyGrillaFileHandler.GrillaFileHeader.SampleRate) > 0.1)
                                {
                                    if (dMax != Constant.rDUMMY)
                                    {
                                        MessageBox.Show("The time sample rate for the data file import is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        bCheckExisting = false;
                                        hDB.UnLockSymb(lineSymb);
                                        break;
                                    }
                                }
                                hDB.GetChanVV(lineSymb, iChanSlice, hVVCheckTimeSlice);
                                hDB.GetChanVV(lineSymb, iChanDur, hVVCheckDuration);
                                // The start values 10000 and -10000 stay crossed when a line has
                                // no slice records (TimeSlice above 0), and the duration test is
                                // then skipped for that line.
                                iMinDuration = 10000;
                                iMaxDuration = -10000;
                                for (int iRow = 0; iRow < hVVCheckDuration.iLength(); iRow++)
                                {
                                    if (hVVCheckTimeSlice.iGetInt(iRow) > 0)
                                    {
                                        if (hVVCheckDuration.iGetInt(iRow) > iMaxDuration)
                                        {
                                            iMaxDuration = hVVCheckDuration.iGetInt(iRow);
                                        }
                                        if (hVVCheckDuration.iGetInt(iRow) < iMinDuration)
                                        {
                                            iMinDuration = hVVCheckDuration.iGetInt(iRow);
                                        }
                                    }
                                }
                                // All slice durations must equal the chosen width. Example: a
                                // width of 60 against stored slice durations of 30 fails on the
                                // minimum.
                                if (iMinDuration <= iMaxDuration)
                                {
                                    if (iMinDuration != iTimeSliceWidth)
                                    {
                                        MessageBox.Show("The time slice width selected for the data file import is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        bCheckExisting = false;
                                        hDB.UnLockSymb(lineSymb);
                                        break;
                                    }
                                    if (iMaxDuration != iTimeSliceWidth)
                                    {
                                        MessageBox.Show("The time slice width selected for the data file import is not the same as that defined in the selected database", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        bCheckExisting = false;
                                        hDB.UnLockSymb(lineSymb);
                                        break;
                                    }
                                }
                                hDB.UnLockSymb(lineSymb);
                            }
                            // The channel locks and check buffers are released once after the
                            // loop, whether or not it broke out early.
                            hDB.UnLockSymb(iChanSR);
                            hVVCheckSampleRate.Dispose();
                            hDB.UnLockSymb(iChanDur);
                            hVVCheckDuration.Dispose();
                            hDB.UnLockSymb(iChanSlice);
                            hVVCheckTimeSlice.Dispose();
                            if (!bCheckExisting)
                            {
                                import_cleanup(sDatabase);
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while opening or checking the database is reported twice, first
                    // as a generic message and then with the exception text, before cleanup.
                    MessageBox.Show("Database open fail", "Inconsistent Data", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    CSYS.iClearErrAP();
                    import_cleanup(sDatabase);
                    return;
                }
                if (doLog)
                {
                    // The log takes the database's base name and is created in the working
                    // directory, replacing any earlier log: "survey.gdb" gives
                    // "survey_GrillaImport_log.txt".
                    string sLogName = Path.GetFileNameWithoutExtension(sDatabase);
                    logtext = new StreamWriter(sLogName + "_GrillaImport_log.txt");
                    logtext.AutoFlush = true;
                    logtext.WriteLine("Grilla Data Import Processing " + Environment.NewLine);
                    logtext.WriteLine("Database: " + sDatabase + Environment.NewLine);
                }
                int iResult = 0;
                int nTotalSamples = 0;
                int nTotalSlices = 0;
                int nTotalDuplicates = 0;
                // Batch mode applies only when a file list was built; otherwise the single file in
                // the file box is imported.
                if (checkBox_BatchMode.Checked && numGrillaFiles > 0)
                {
                    for (int iFile = 0; iFile < numGrillaFiles; iFile++)
                    {
                        // Setting the value raises ValueChanged, which loads the next file into
                        // the handler through GrillaFile_batch_select. For the first file the
                        // value is already 1, so the file set up before the loop is used.
                        hScrollBar_GrillaFile.Value = iFile + 1;
                        labelProcessingStage.Text = "Read Grilla data " + (iFile + 1).ToString("0");
                        labelProcessingInfo.Text = Path.GetFileName(MyGrillaFileHandler.GrillaFile);
                        iResult = SaveGrillaDataInDatabase();
                        if (iResult == 0)
                        {
                            nTotalSamples += MyGrillaFileHandler.GrillaFileHeader.NumSamples;
                            nTotalDuplicates += nDup;
                            nTotalSlices += nSliceLoop;
                            if (doLog) logtext.WriteLine("Number of data imported: " + MyGrillaFileHandler.GrillaFileHeader.NumSamples.ToString("0") + Environment.NewLine + " Stored using " + nSliceLoop.ToString("0") + " time slices" + Environment.NewLine + "Number of duplicates: " + nDup.ToString("0"));
                        }
                        else
                        {
                            // A failure stops the batch at that file. Files stored before it stay
                            // in the database because each file is written in full on its own.
                            import_cleanup(sDatabase);
                            return;
                        }
                        // Lets the form repaint its stage labels and scroll position between
                        // files.
                        Application.DoEvents();
                    }
                }
                else
                {
                    // Reloads the header from the file box so that edits to the line and station
                    // boxes or SiteID are taken from the file actually imported.
                    LoadGrillaFileHeader(FileLoadGrilla.CurrentValue());
                    iResult = SaveGrillaDataInDatabase();
                    if (iResult == 0)
                    {
                        nTotalSamples += MyGrillaFileHandler.GrillaFileHeader.NumSamples;
                        nTotalDuplicates += nDup;
                        nTotalSlices += nSliceLoop;
                        if (doLog) logtext.WriteLine("Number of data imported: " + MyGrillaFileHandler.GrillaFileHeader.NumSamples.ToString("0") + Environment.NewLine + " Stored using " + nSliceLoop.ToString("0") + " time slices" + Environment.NewLine + "Number of duplicates: " + nDup.ToString("0"));
                    }
                    else
                    {
                        import_cleanup(sDatabase);
                        return;
                    }
                }
                labelProcessingStage.Text = "Clean up";
                labelProcessingInfo.Text = "";
                // Totals add up each stored file's samples, slices and overwritten records; the
                // same text goes to the log.
                string sSummary = "Number of data imported: " + nTotalSamples.ToString("0") + Environment.NewLine + " Stored using " + nTotalSlices.ToString("0") + " time slices" + Environment.NewLine + "Number of duplicates: " + nTotalDuplicates.ToString("0");
                MessageBox.Show(sSummary, "GrillaImport", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (doLog) logtext.WriteLine(sSummary);
                // Cleanup runs before the stage labels are hidden, so the reloaded database is in
                // place when the form returns to idle.
                import_cleanup(sDatabase);
                labelProcessingStage.Visible = false;
                labelProcessingInfo.Visible = false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                import_cleanup(sDatabase);
                return;
            }
            buttonImportData.Enabled = true;
        }

        /// <summary>
        /// Releases the buffers and database handles, then makes the editor see the new data. A
        /// locked editor database is unlocked and its channels reloaded; a directly opened database
        /// is closed and then loaded into the editor. It also closes the log and restores the
        /// button and cursor, even after an error.
        /// </summary>
        private void import_cleanup(string sDatabase)
        {
            try
            {
                dispose_VV();
                // bLock decides which handle owns the database for this import, so the matching
                // release path must be taken.
                if (bLock)
                {
                    hEDB.UnLock();
                    hEDB.LoadAllChans();
                    hEDB.Dispose();
                }
                else
                {
                    // The database is loaded into the editor only when a name was entered.
                    hDB.Dispose();
                    if (sDatabase != string.Empty)
                    {
                        hEDB = CEDB.Load(sDatabase);
                        hEDB.LoadAllChans();
                        hEDB.Dispose();
                    }
                }
                // The log is closed only while doLog is still set; error paths in
                // SaveGrillaDataInDatabase that already closed it also clear doLog.
                if (doLog && logtext != null)
                {
                    logtext.Close();
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
            }
            // These run after the try block, so the button comes back even when releasing a handle
            // throws.
            buttonImportData.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Refills the line and station boxes when the box is ticked; unticking leaves them as they
        /// are.
        /// </summary>
        private void checkBox_UseSiteID_CheckedChanged(object sender, EventArgs e)
        {
            DisplayGrillaLineStation();
        }

        /// <summary>
        /// Points the shared handler at a file and shows its header. For a valid file, it also
        /// suggests a database name when none is set and fills line and station from SiteID; an
        /// invalid file blanks the header panel.
        /// </summary>
        private void LoadGrillaFileHeader(string sFilePath)
        {
            try
            {
                if (MyGrillaFileHandler == null)
                {
                    MyGrillaFileHandler = new GrillaFileHandler();
                }
                // The handler also serves SaveGrillaDataInDatabase, so this call decides which
                // file is imported next.
                MyGrillaFileHandler.GrillaFile = sFilePath;
                myGrillaHeader = MyGrillaFileHandler.GrillaFileHeader;
                if (myGrillaHeader.FileIsValid)
                {
                    DisplayGrillaHeader(myGrillaHeader);
                    // Example: "run1.dat" suggests "run1.gdb". The name has no folder, and it is
                    // applied only when the database box is empty.
                    string sDefaultDatabase = Path.GetFileNameWithoutExtension(sFilePath) + ".gdb";
                    if (fileHVProfilerProDatabase.CurrentValue().Trim().Length == 0) fileHVProfilerProDatabase.SetCurrentValue(sDefaultDatabase);
                    DisplayGrillaLineStation();
                }
                else
                {
                    DisplayGrillaHeader(null);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Selects the second slice-length entry as the default width.
        /// </summary>
        private void HVProfilerProImport_Load(object sender, EventArgs e)
        {
            comboBox_SliceLength.SelectedIndex = 1;
        }

        /// <summary>
        /// Batch mode swaps the single-file box and the line and station boxes for the folder
        /// controls. It ticks "use site ID" so each file's line and station come from its SiteID,
        /// and leaving batch mode does not untick it.
        /// </summary>
        private void checkBox_BatchMode_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_BatchMode.Checked)
            {
                groupBox_BatchControls.Enabled = true;
                FileLoadGrilla.Enabled = false;
                groupBox_LineStation.Enabled = false;
                checkBox_UseSiteID.Checked = true;
            }
            else
            {
                groupBox_BatchControls.Enabled = false;
                FileLoadGrilla.Enabled = true;
                groupBox_LineStation.Enabled = true;
            }
        }

        /// <summary>
        /// A new extension invalidates the batch list by zeroing the count and hiding the scroll
        /// bar, so batch import falls back to single-file mode. The list is rebuilt only when the
        /// folder box changes to an existing folder.
        /// </summary>
        private void textBox_extension_TextChanged(object sender, EventArgs e)
        {
            if (dontRunHandler) return;
            dontRunHandler = true;
            numGrillaFiles = 0;
            // The guard keeps this reset of the scroll bar from loading a file through
            // ValueChanged.
            hScrollBar_GrillaFile.Value = 1;
            hScrollBar_GrillaFile.Maximum = 1;
            hScrollBar_GrillaFile.Visible = false;
            dontRunHandler = false;
        }

        /// <summary>
        /// Shows and loads the file at the scroll bar's 1-based position. It does nothing while the
        /// guard is set, so list rebuilds and resets do not trigger it.
        /// </summary>
        private void GrillaFile_batch_select()
        {
            if (dontRunHandler) return;
            indGrillaFiles = hScrollBar_GrillaFile.Value;
            dontRunHandler = true;
            // The guard covers only the file box change, so its event does not load the header a
            // second time; the header is then loaded directly.
            FileLoadGrilla.SetCurrentValue(rGrillaFiles[indGrillaFiles - 1]);
            dontRunHandler = false;
            LoadGrillaFileHeader(rGrillaFiles[indGrillaFiles - 1]);
            Application.DoEvents();
        }

        /// <summary>
        /// Scroll is raised for user moves and ValueChanged also for code changes, so a single user
        /// move may load the same header twice.
        /// </summary>
        private void hScrollBar_GrillaFile_Scroll(object sender, ScrollEventArgs e)
        {
            GrillaFile_batch_select();
        }

        /// <summary>
        /// Rebuilds the batch list once the folder box holds an existing folder; partial paths
        /// typed along the way are ignored.
        /// </summary>
        private void textBox_FolderLoadGrilla_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (dontRunHandler) return;
                if (!Directory.Exists(textBox_FolderLoadGrilla.Text)) return;
                dontRunHandler = true;
                GenerateGrillaFileList();
                dontRunHandler = false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0) MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens a folder picker that starts at the typed folder, or at the working directory when
        /// the box is empty. A chosen folder is written to the folder box, and that change rebuilds
        /// the batch list.
        /// </summary>
        private void buttonSelectFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            if (textBox_FolderLoadGrilla.Text == string.Empty)
            {
                folderDialog.SelectedPath = Directory.GetCurrentDirectory() + "\\";
            }
            else
            {
                folderDialog.SelectedPath = textBox_FolderLoadGrilla.Text + "\\";
            }
            using (folderDialog)
            {
                if (WDUtils.FolderBrowserLauncher.ShowFolderBrowser(folderDialog, null) == DialogResult.OK)
                {
                    textBox_FolderLoadGrilla.Text = folderDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Also runs when code sets the value, which is how the batch loop in the import button
        /// moves from one file to the next.
        /// </summary>
        private void hScrollBar_GrillaFile_ValueChanged(object sender, EventArgs e)
        {
            GrillaFile_batch_select();
        }
    }
}
