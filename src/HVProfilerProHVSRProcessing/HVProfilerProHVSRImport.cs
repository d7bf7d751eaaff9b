/*
 * Reads three-component vibration records (vX, vY, vZ) from the selected lines of a database,
 * turns each time slice into smoothed power spectra and a horizontal-to-vertical ratio, and writes
 * those spectra and the processing settings back to the same lines. The Process button handler
 * drives the run: it opens or locks the database, checks channels, sample rate and slice
 * durations, builds the taper and smoothing kernels once, then for each line calls create_Chan to
 * fill the shared VV/VA fields, walks the rows grouped by station and saves the results. create_VV
 * must run before create_Chan, because create_Chan reads into the handles that create_VV prepares.
 * process_cleanup ends every exit after the database is opened: it disposes those handles,
 * releases or reloads the database and closes the log. The window and FFT sizes live in fields, so
 * every line of a run shares one frequency grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using Geosoft.GX;
using Geosoft.GX.Controls;
using Geosoft.GX.Controls.Helpers;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;

using OasisAPI;

using MathNet.Numerics;
using MathNet.Numerics.Transformations;

namespace HVProfilerProHVSRProcessing
{
    /// <summary>
    /// Dialog form hosted through BaseForm. Run shows it or refreshes it. The spectral processing
    /// itself starts from the Process button handler, not from the OK path.
    /// </summary>
    public class HVProfilerProHVSRImport : BaseForm
    {
        private PanelControl m_panelButtons;
        private ButtonControl m_btnOK;
        /// <summary>
        /// INI component that BaseForm validation relies on. In non-interactive runs, Run uses it
        /// to refresh control values. The designer registers no parameters on it.
        /// </summary>
        private INI ini;
        private LabelControl lTimeSlice;
        private ButtonControl buttonProcessData;
        private FileEditControl fileHVProfilerProDatabase;
        private LabelControl labelControl2;
        /// <summary>
        /// Shows the slider value as text. The processing reads trackBarSmoothing.Value directly,
        /// not this box.
        /// </summary>
        private TextBox textBoxSmoothingWidth;
        /// <summary>
        /// Range 0 to 100, default 11. When the kernel is built, an even value is raised to the
        /// next odd width.
        /// </summary>
        private TrackBar trackBarSmoothing;
        private LabelControl labelSmoothingWidth;
        private InfoLabel infoLabelLine;
        private CheckBox checkBox_DoDetrend;
        private Label labelProcessingStage;
        private CheckBox checkBoxGenerateLog;
        private Label label2;
        /// <summary>
        /// Index 1 selects triangular smoothing. Any other non-negative index takes the Hann
        /// branch, and -1 means no kernel.
        /// </summary>
        private ComboBox comboBox_SmoothingFilter;
        private Label label1;
        /// <summary>
        /// Index 3 selects a Hamming taper and 2 selects Hann. Indexes 0 and 1 both give a
        /// triangular taper, and -1 (nothing selected) leaves the samples unweighted.
        /// </summary>
        private ComboBox comboBox_WindowFilter;
        /// <summary>
        /// The item text is parsed as a whole number of seconds for the analysis window length.
        /// </summary>
        private ComboBox comboBox_WindowWidth;
        private ProgressBar progressBar_Process;
        private IContainer components = null;

        private CEDB hEDB = null;       // Workspace database object
        /// <summary>
        /// True when the database was already open in the workspace and was locked through hEDB.
        /// False when it was opened straight from file. process_cleanup uses this flag to choose
        /// between unlocking and reloading.
        /// </summary>
        private bool bLock = false;
        /// <summary>
        /// Selected lines of the database, filled in the click handler and walked twice: once to
        /// scan durations and once to process.
        /// </summary>
        private CLST lineLST = null;
        private string lineName;
        /// <summary>
        /// Symbol of the line in hand. GtSymbItem overwrites it on each pass through lineLST.
        /// </summary>
        private int lineSymb = Constant.iDUMMY;
        /// <summary>
        /// Database handle used for every channel read and write. It comes from locking hEDB or
        /// from opening the file directly.
        /// </summary>
        private CDB hDB;
        /// <summary>
        /// Per-line VVs with one entry per row of the current line. create_VV allocates them empty,
        /// create_Chan fills them from the same-named channels, and the loop writes the run
        /// settings back into some of them.
        /// </summary>
        private CVV hVVStation = null;
        private CVV hVVDate = null;
        private CVV hVVTime = null;
        private CVV hVVDuration = null;
        private CVV hVVTimeSlice = null;
        private CVV hVVSampleRate = null;
        private CVV hVVDeltaF = null;
        private CVV hVVUseSlice = null;
        private CVV hVVHorizonFreq = null;
        private CVV hVVHorizonDepth = null;
        private CVV hVVHorizonVs = null;
        private CVV hVVWindowWidth = null;
        private CVV hVVDoDetrend = null;
        private CVV hVVDataFilter = null;
        private CVV hVVSpectrumFilter = null;
        private CVV hVVSpectrumFilterWidth = null;

        /// <summary>
        /// Channel symbols found by create_Chan for the current line, -1 until read. The save calls
        /// after each line use them to write the VVs back.
        /// </summary>
        private int iChanStation = -1;
        private int iChanDate = -1;
        private int iChanTime = -1;
        private int iChanDuration = -1;
        private int iChanTimeSlice = -1;
        private int iChanSampleRate = -1;
        private int iChanDeltaF = -1;
        private int iChanUseSlice = -1;
        private int iChanHorizonFreq = -1;
        private int iChanHorizonDepth = -1;
        private int iChanHorizonVs = -1;
        private int iChanWindowWidth = -1;
        private int iChanDoDetrend = -1;
        private int iChanDataFilter = -1;
        private int iChanSpectrumFilter = -1;
        private int iChanSpectrumFilterWidth = -1;
        /// <summary>
        /// Channels whose rows each hold one time slice of samples. All three must be present or
        /// the run stops.
        /// </summary>
        private string[] namesXYZ = { "vX", "vY", "vZ" };
        /// <summary>
        /// Array-channel buffers for vX, vY and vZ, indexed like namesXYZ. Each row is one database
        /// row, and its columns are the samples of that slice.
        /// </summary>
        private CVA[] hVAvXYZ;
        /// <summary>
        /// Column counts reported when each velocity channel is read.
        /// </summary>
        private int[] nColsXYZ = { 0, 0, 0 };
        /// <summary>
        /// Positions of vX, vY and vZ in the channel list; -1 means the channel was not found.
        /// Reset before each scan.
        /// </summary>
        private int[] nPosXYZ = { -1, -1, -1 };
        private int[] iChanXYZ = { -1, -1, -1 };
        /// <summary>
        /// Output channels: three component power spectra, plus the H/V ratio at index 3.
        /// </summary>
        private string[] namesXYZSpect = { "vXSpect", "vYSpect", "vZSpect", "HVSpect" };
        private int[] iChanXYZSpect = { -1, -1, -1, -1 };
        /// <summary>
        /// Buffers for the output channels, with one row per database row and one column per
        /// frequency bin.
        /// </summary>
        private CVA[] hVAvXYZSpect;

        private bool doLog = false;
        /// <summary>
        /// Log writer. Opened only when doLog is set and closed in process_cleanup.
        /// </summary>
        private StreamWriter logtext = null;
        /// <summary>
        /// Smallest and largest Duration over rows with TimeSlice &gt; 0, across all selected
        /// lines. They must match for the run to continue.
        /// </summary>
        private int minDuration = 0;
        private int maxDuration = 0;
        /// <summary>
        /// Samples per analysis window, equal to window seconds times the sample rate.
        /// </summary>
        private int numWindowSamps = 0;
        private int nColsSpect = 0;
        /// <summary>
        /// FFT length: the power of two at or above numWindowSamps.
        /// </summary>
        private int nPOTSpect = 0;
        /// <summary>
        /// Number of frequency bins written per spectrum row. It is set to half the FFT length
        /// before each run.
        /// </summary>
        private int nPOTStore = 0;
        /// <summary>
        /// First bin from which the station-average component spectra are written.
        /// </summary>
        private int nPotStart = 0;
        /// <summary>
        /// Frequency spacing of the FFT bins in Hz, equal to sample rate over nPOTSpect.
        /// </summary>
        private double deltaF = 0;
        /// <summary>
        /// Sample interval in seconds, 1 / sample rate.
        /// </summary>
        private double deltaT = 1;
        /// <summary>
        /// Sample times in seconds. Used as the x values of the detrend regression.
        /// </summary>
        private double[] timeBase;
        /// <summary>
        /// Taper weights applied to each window before the FFT. Length numWindowSamps.
        /// </summary>
        private double[] window;
        /// <summary>
        /// Odd smoothing kernel width, or 0 when the fixed three-bin average is used instead.
        /// </summary>
        private int numSmoothing = 0;
        /// <summary>
        /// Normalised smoothing kernel weights, summing to 1.
        /// </summary>
        private double[] SmoothingWindow;


        // Constructors
        public HVProfilerProHVSRImport()
            : base()
        {
            InitializeComponent();
            TranslateControls();
        }
        /// <summary>
        /// Constructor used when the form is created with a host pointer, which is passed on to
        /// BaseForm.
        /// </summary>
        public HVProfilerProHVSRImport(IntPtr pGeo)
            : base(pGeo)
        {
            InitializeComponent();
            TranslateControls();
        }

        // Dispose
        protected override void Dispose(bool disposing)
        {
            // Only the designer's component container is disposed here. The GX handles are
            // released in process_cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is called as the first thing when ShowDialog is called
        /// This method is inside the try catch block on ShowDialog
        /// </summary>
        protected override void InitializeForm()
        {
            StartGrowFormDuringTranslation();
            TranslateControls();
            base.InitializeForm();
            EndGrowFormDuringTranslation();

            // Setup the form UI before ini is called
            CEDB currentEDB = CEDB.Current();             //loaded in GDB
            // When a database is open in the workspace, its name pre-fills the database field. An
            // empty name leaves the field unchanged.
            string sFile = "";
            currentEDB.IGetName(ref sFile);
            if (sFile != "")
            {
                fileHVProfilerProDatabase.SetCurrentValue(sFile);
            }
        }

        /// <summary>
        /// This method validates the form.  It is called from the OnClosing, and disables when return is false.  This only
        /// matters for Modeless forms.
        /// This method is in a try / catch in the OnClosing method
        /// </summary>
        /// <param name="strINIError"
        /// >
        /// This is specified with the correct INI control that has errored, but only while using Error Provider
        /// If specified then focus goes to this control when error we be displayed
        /// </param>
        /// <param name="bUseErrorProvider">
        /// This specifies if error provider should be used or if a Message box displayed for errors
        /// </param>
        /// <returns></returns>
        public override bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            // Determine if dialog box is valid
            bool bIsValid = true;

            // Let the base class do validation (checks INI validity)
            if (!base.bValidateDialog(ref strINIError, bUseErrorProvider))
                bIsValid = false;

            // Do any validation here
            if (bIsValid)
            {
            }

            // Return flag
            return bIsValid;
        }

        #region Execute
        /// <summary>
        /// This function is called when we need to execute the main part of the applet
        /// </summary>
        [CGXAttribute("")]
        public void Run()
        {
            // If :
            //   Form pops up
            //   User presses cancel / escape
            //   LastDialogResult is set to Cancel, by using iDoneAP, iClearAP, or iAbortAP 
            // then we don't do the applet
            DialogResult dr = DialogResult.OK;

            // Try the applet
            try
            {
                // InitializeForm runs before the dialog is shown. In a non-interactive session no
                // dialog appears: the INI component reloads control values and dr stays OK, so
                // Execute still runs.
                InitializeForm();
                // Show modal
                if (CSYS.iInteractive() != 0)
                    dr = ShowDialog();
                else
                    ini.RefreshControls();
            }
            catch (ApplicationException ABORTex)
            {
                // An ApplicationException with an empty message counts as a cancel and skips
                // Execute. One with text aborts the GX with that text.
                if (ABORTex.Message.Length > 0)
                    CSYS.Abort(ABORTex.Message);
                else
                    dr = DialogResult.Cancel;
            }
            catch (Exception ex)
            {
                // Any other exception aborts with a failure message built by the base form from
                // the exception text.
                CSYS.Abort(CreateGXFailureMessage(ex.Message));
            }

            // Execute if dialog box should
            if (dr == DialogResult.OK)
            {
                // Validate the dialog box, then call Execute()
                try
                {
                    // Set the variables from the dialog form
                    Execute();
                }
                catch (Exception ex)
                {
                    // Exceptions from Execute abort the GX only when they carry a message.
                    // Otherwise Run returns quietly.
                    if (ex.Message.Length > 0)
                        CSYS.Abort(ex.Message);
                }
            }
        }

        private void Execute()
        {
            // Ensure form controls are valid. Process the form variables to start
            string strError = string.Empty;
            // Validation here reports by message box rather than the error provider. An invalid
            // form aborts the GX with the collected error text.
            if (!bValidateDialog(ref strError, false))
                CSYS.Abort(strError);

            try
            {
            }
            finally
            {}

        }

        #endregion
        /// <summary>
        /// If the body throws, the message is shown and the GX error state is cleared. DialogResult
        /// is then set to None so the form stays open instead of closing with OK.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();

                DialogResult = DialogResult.None;
            }
        }
        /// <summary>
        /// Allocates empty per-line VVs (GS_DOUBLE or GS_LONG, as each channel needs) and empties
        /// the VA slots. Returns 0 on success. Returns -1 when a checked allocation comes back null
        /// or an exception is caught, after showing it. Each call replaces the handles held in the
        /// fields, so dispose_VV must run between runs.
        /// </summary>
        private int create_VV()
        {
            //declare VVs for use with this workflow

            try
            {
                //database

                hVVStation = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVStation == null)
                    return -1;

                hVVDate = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVTime = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVDuration = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVTimeSlice = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVDate == null || hVVTime == null || hVVDuration == null || hVVTimeSlice == null)
                    return -1;

                hVVSampleRate = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDeltaF = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVUseSlice = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVSampleRate == null || hVVDeltaF == null || hVVUseSlice == null)
                    return -1;

                hVVHorizonFreq = CVV.CreateExt(Constant.GS_DOUBLE, 0);   
                hVVHorizonDepth = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                hVVHorizonVs = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                if (hVVHorizonFreq == null || hVVHorizonDepth == null || hVVHorizonVs == null)
                    return -1;

                hVVWindowWidth = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDoDetrend = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVDataFilter = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVSpectrumFilter = CVV.CreateExt(Constant.GS_LONG, 0);
                hVVSpectrumFilterWidth = CVV.CreateExt(Constant.GS_LONG, 0);
                if (hVVWindowWidth == null || hVVDoDetrend == null || hVVDataFilter == null || hVVSpectrumFilterWidth == null)
                    return -1;

                //group

                hVAvXYZ = new CVA[3];   // The Group    
                // VA slots start null. They are passed by reference to ReadChannelVA in
                // create_Chan, which is where they become usable buffers.
                for (int i = 0; i < 3; i++)
                {
                    hVAvXYZ[i] = null;
                }

                hVAvXYZSpect = new CVA[4];   // The Group    
                for (int i = 0; i < 4; i++)
                {
                    hVAvXYZSpect[i] = null;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // The error box title carries the method name. The GX error is cleared and the
                // cursor restored before returning -1, so the caller can clean up.
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();

                Cursor.Current = Cursors.Default;
                return -1;
            }
        }
        /// <summary>
        /// Reads every parameter and data channel of one line into the VV/VA fields and records
        /// each channel symbol. Returns -1 at the first channel that cannot be read, so a line
        /// missing any of them ends the whole run. The lineSymb parameter hides the field of the
        /// same name.
        /// </summary>
        private int create_Chan(int lineSymb)
        {
            //At the channel level, declare channels for use with this workflow

            try
            {
                // database channels
                iChanStation = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Station", Constant.GS_DOUBLE, lineSymb, hVVStation, -1);
                if (iChanStation == -1)
                    return -1;

                iChanDate = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Date", Constant.GS_DOUBLE, lineSymb, hVVDate, 3);
                iChanTime = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Time", Constant.GS_DOUBLE, lineSymb, hVVTime, 2);
                iChanDuration = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "Duration", Constant.GS_LONG, lineSymb, hVVDuration, -1);
                iChanTimeSlice = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "TimeSlice", Constant.GS_LONG, lineSymb, hVVTimeSlice, -1);
                if (iChanDate == -1 || iChanTime == -1 || iChanDuration == -1 || iChanTimeSlice == -1)
                    return -1;

                iChanSampleRate = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SampleRate", Constant.GS_LONG, lineSymb, hVVSampleRate, -1);
                iChanDeltaF = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DeltaF", Constant.GS_DOUBLE, lineSymb, hVVDeltaF, -1);
                iChanUseSlice = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "UseSlice", Constant.GS_LONG, lineSymb, hVVUseSlice, -1);
                if (iChanSampleRate == -1 || iChanDeltaF == -1 || iChanUseSlice == -1)
                    return -1;

                iChanHorizonFreq = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonFreq", Constant.GS_DOUBLE, lineSymb, hVVHorizonFreq, -1);
                iChanHorizonDepth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonDepth", Constant.GS_DOUBLE, lineSymb, hVVHorizonDepth, -1);
                iChanHorizonVs = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "HorizonVs", Constant.GS_DOUBLE, lineSymb, hVVHorizonVs, -1);
                if (iChanHorizonFreq == -1 || iChanHorizonDepth == -1 || iChanHorizonVs == -1)
                    return -1;

                iChanWindowWidth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "WindowWidth", Constant.GS_LONG, lineSymb, hVVWindowWidth, -1);
                iChanDoDetrend = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DoDetrend", Constant.GS_LONG, lineSymb, hVVDoDetrend, -1);
                if (iChanWindowWidth == -1 || iChanDoDetrend == -1)
                    return -1;

                iChanDataFilter = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "DataFilter", Constant.GS_LONG, lineSymb, hVVDataFilter, -1);
                iChanSpectrumFilter = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SpectrumFilter", Constant.GS_LONG, lineSymb, hVVSpectrumFilter, -1);
                iChanSpectrumFilterWidth = OasisAPI.OasisAPIutilities.ReadChannelVV(hDB, "SpectrumFilterWidth", Constant.GS_LONG, lineSymb, hVVSpectrumFilterWidth, -1);
                if (iChanDataFilter == -1 || iChanSpectrumFilter == -1 || iChanSpectrumFilterWidth == -1)
                    return -1;

                //database data channels
                for (int i = 0; i < 3; i++)
                {
                    // Each velocity channel's column count is written back into nColsXYZ.
                    iChanXYZ[i] = OasisAPI.OasisAPIutilities.ReadChannelVA(hDB, namesXYZ[i], Constant.GS_DOUBLE, lineSymb, ref hVAvXYZ[i], ref nColsXYZ[i], -1);
                    if (iChanXYZ[i] == -1) return -1;
                }
                for (int i = 0; i < 4; i++)
                {
                    // nPOTStore is passed by reference for each spectrum channel. The later store
                    // loops bound their bin index with whatever value it holds after these calls.
                    iChanXYZSpect[i] = OasisAPI.OasisAPIutilities.ReadChannelVA(hDB, namesXYZSpect[i], Constant.GS_DOUBLE, lineSymb, ref hVAvXYZSpect[i], ref nPOTStore, -1);
                    if (iChanXYZSpect[i] == -1 ) return -1;
                }

                hDB.Commit();
                return 0;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text + " "+ MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();

                Cursor.Current = Cursors.Default;
                return -1;
            }
        }
        /// <summary>
        /// Releases every VV and then every VA handle through the helper's by-reference dispose
        /// calls. The VA loops are skipped while hVAvXYZ is still null, meaning create_VV never
        /// ran. Exceptions are shown and cleared, not rethrown, so process_cleanup goes on to
        /// release the database.
        /// </summary>
        private void dispose_VV()
        {
            try
            {
                //database

                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVStation);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDate);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVTime);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDuration);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVTimeSlice);

                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSampleRate);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDeltaF);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVUseSlice);

                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonFreq);                
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonDepth);                
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVHorizonVs);

                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVWindowWidth);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDoDetrend);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVDataFilter);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSpectrumFilter);
                OasisAPI.OasisAPIutilities.DisposeVV(ref hVVSpectrumFilterWidth);

                //data
                if (hVAvXYZ == null) return;
                for (int i = 0; i < 3; i++)
                {
                    OasisAPI.OasisAPIutilities.DisposeVA(ref hVAvXYZ[i]);
                }
                for (int i = 0; i < 4; i++)
                {
                    OasisAPI.OasisAPIutilities.DisposeVA(ref hVAvXYZSpect[i]);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text + " " + MethodBase.GetCurrentMethod().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();

                Cursor.Current = Cursors.Default;
            }

        }

        /// <summary>
        /// Runs the whole HVSR computation: open the database, read the form settings, check
        /// channels, lines, sample rate and slice durations, build the taper and kernel, then
        /// process each selected line and save its results. The button stays disabled during the
        /// run, so the DoEvents call in the loop cannot start a second run. Every exit after the
        /// database opens passes through process_cleanup.
        /// </summary>
        private void buttonProcessData_Click(object sender, EventArgs e)
        {
            buttonProcessData.Enabled = false;
            string sDatabase = string.Empty;
            try
            {
                // A form error stops the run before any database is touched, so no cleanup is
                // needed here.
                if (bValidateDialog() == false)
                {
                    MessageBox.Show("You need to fix the errors on the form before importing the Grilla data", "File error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    buttonProcessData.Enabled = true;
                    return;
                }
                sDatabase = fileHVProfilerProDatabase.CurrentValue().Trim();
                try
                {
                    // A non-zero iLoaded means the file is open in the workspace. It is unlocked
                    // first if it is already locked, then locked again to obtain the CDB.
                    // Otherwise the file is opened directly, and process_cleanup later loads it
                    // into the workspace.
                    if (CEDB.iLoaded(sDatabase) != 0)
                    {
                        hEDB = CEDB.Load(sDatabase);
                        if (hEDB.iIsLocked() == 1) hEDB.UnLock();
                        hDB = hEDB.Lock();
                        bLock = true;
                    }
                    else
                    {
                        if (!File.Exists(sDatabase))
                        {
                            MessageBox.Show("The specified database does not exist", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            buttonProcessData.Enabled = true;
                            return;
                        }
                        hDB = CDB.Open(sDatabase, "SUPER", "");
                        hDB.DelLine0();
                        bLock = false;
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.Length > 0)
                        MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    CSYS.iClearErrAP();
                    buttonProcessData.Enabled = true;
                    return;
                }





                labelProcessingStage.Visible = true;
                progressBar_Process.Visible = true;
                labelProcessingStage.Text = "Unload form parameters";
                // get parameters from the form
                int winWidth = Convert.ToInt32(comboBox_WindowWidth.Text);
                int smoothingWidth = trackBarSmoothing.Value;
                bool bDetrend = checkBox_DoDetrend.Checked;
                int filterType = comboBox_WindowFilter.SelectedIndex; //3 Hamming, 2 Hann, otherwise Triangular; negative none
                int smoothType = comboBox_SmoothingFilter.SelectedIndex;    //0 Hann, 1 Triangular

                doLog = checkBoxGenerateLog.Checked;
                logtext = null;
                if (doLog)
                {
                    // The log is named after the database (survey.gdb gives survey_HVSR_log.txt).
                    // It is created by a relative path, so it lands in the current directory.
                    // AutoFlush keeps it written up to the point where a run stops.
                    string dbName = Path.GetFileNameWithoutExtension(sDatabase);
                    logtext = new StreamWriter(dbName + "_HVSR_log.txt");
                    logtext.AutoFlush = true;
                }

                labelProcessingStage.Text = "Get list of channel names";
                //Get list of channel names in database so as to find out what the names of the data channels are
                CLST lstChanName = CLST.Create(64);
                hDB.SymbLST(lstChanName, Constant.DB_SYMB_CHAN);
                int nChan = lstChanName.iSize();
                if (doLog)
                    logtext.WriteLine("Number of channel names: " + nChan.ToString("0") + Environment.NewLine);
                // Positions are reset for each run, so a channel found in an earlier run cannot
                // satisfy this check.
                nPosXYZ = new int[] { -1, -1, -1 };
                for (int i = 0; i < nChan; i++)
                {
                    string name = string.Empty;
                    lstChanName.GtItem(0, i, ref name);
                    if (doLog)
                        logtext.WriteLine("Channel names: " + i.ToString("0") + ": " + name);
                    if (name == "vX")
                    {
                        nPosXYZ[0] = i;
                        namesXYZ[0] = "vX";
                    }
                    else if (name == "vY")
                    {
                        nPosXYZ[1] = i;
                        namesXYZ[1] = "vY";
                    }
                    else if (name == "vZ")
                    {
                        nPosXYZ[2] = i;
                        namesXYZ[2] = "vZ";
                    }
                }
                // A missing velocity channel ends the run before any line is touched.
                if (nPosXYZ[0] < 0 || nPosXYZ[1] < 0 || nPosXYZ[2] < 0)
                {
                    if (doLog)
                        logtext.WriteLine("The specified database does not have the required data channels" + Environment.NewLine);
                    MessageBox.Show("The specified database does not have the required data channels", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    buttonProcessData.Enabled = true;
                    process_cleanup(sDatabase);
                    return;
                }
                if (doLog)
                    logtext.WriteLine("" + Environment.NewLine);

                // Only the lines currently selected in the database are processed.
                lineLST = CLST.Create(84);
                hDB.SelectedLineLST(lineLST);
                lineName = string.Empty;
                lineSymb = -1;


                int nLines = lineLST.iSize();
                if (doLog)
                    logtext.WriteLine("Number of lines: " + nLines.ToString("0") + Environment.NewLine);
                // With no selected lines there is nothing to process, so the run ends here.
                if (nLines == 0)
                {
                    if (doLog)
                        logtext.WriteLine("The specified database does not contain any lines" + Environment.NewLine);
                    MessageBox.Show("The specified database does not contain any lines", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    buttonProcessData.Enabled = true;
                    process_cleanup(sDatabase);
                    return;
                }

                labelProcessingStage.Text = "Get number of data in database";
                int nData = 0;
                int nSampRate = 0;
                int iChanType = 0;
                int nLineSampRate = 0;
                // The start values let the first slice duration replace both. If no row has
                // TimeSlice > 0, they stay 10000 and -10000, and the equality check below rejects
                // the database.
                minDuration = 10000;
                maxDuration = -10000;
                // SampleRate, Duration and TimeSlice are located and locked once, then read line
                // by line, and unlocked after the scan.
                int sampRateSymb = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "SampleRate", Constant.GS_LONG, ref iChanType, -1);
                CVV sampRateVV = CVV.CreateExt(Constant.GS_LONG, 0);
                int durationSymb = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "Duration", Constant.GS_LONG, ref iChanType, -1);
                CVV durationVV = CVV.CreateExt(Constant.GS_LONG, 0);
                int tSliceSymb = OasisAPI.OasisAPIutilities.FindAndLockChannel(hDB, "TimeSlice", Constant.GS_LONG, ref iChanType, -1);
                CVV tSliceVV = CVV.CreateExt(Constant.GS_LONG, 0);
                for (int i = 0; i < nLines; i++)
                {
                    lineLST.GtSymbItem(i, ref lineName, ref lineSymb);
                    hDB.LockSymb(lineSymb, ESYMBTABLELOCK.DB_LOCK_READONLY, -1);
                    // nData totals the row counts (the length of the SampleRate channel) over all
                    // lines. It serves as the denominator of the progress bar.
                    nData += hDB.iGetChannelLength(lineSymb, sampRateSymb);
                    hDB.GetChanVV(lineSymb, sampRateSymb, sampRateVV);
                    // Only the first row's sample rate of each line is read. The largest value
                    // over all lines sets the window size.
                    nLineSampRate = sampRateVV.iGetInt(0);
                    if (nLineSampRate > nSampRate)
                        nSampRate = nLineSampRate;

                    hDB.GetChanVV(lineSymb, durationSymb, durationVV);
                    hDB.GetChanVV(lineSymb, tSliceSymb, tSliceVV);

                    for (int j = 0; j < durationVV.iLength(); j++)
                    {
                        if (tSliceVV.iGetInt(j) > 0)
                        {
                            if (durationVV.iGetInt(j) > maxDuration)
                            {
                                maxDuration = durationVV.iGetInt(j);
                            }
                            if (durationVV.iGetInt(j) < minDuration)
                            {
                                minDuration = durationVV.iGetInt(j);
                            }
                        }
                    }
                    hDB.UnLockSymb(lineSymb);
                }
                hDB.UnLockSymb(sampRateSymb); sampRateVV.Dispose();
                hDB.UnLockSymb(durationSymb); durationVV.Dispose();
                hDB.UnLockSymb(tSliceSymb); tSliceVV.Dispose();
                if (doLog)
                {
                    logtext.WriteLine("Total number of data values: " + nData.ToString("0") + Environment.NewLine);
                    logtext.WriteLine("Sample Rate: " + nSampRate.ToString("0") + Environment.NewLine);
                    logtext.WriteLine("Time slice length (s): " + minDuration.ToString("0") + Environment.NewLine);
                }

                if (nData == 0)
                {
                    if (doLog)
                        logtext.WriteLine("The specified database does not contain any data" + Environment.NewLine);
                    MessageBox.Show("The specified database does not contain any data", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    buttonProcessData.Enabled = true;
                    process_cleanup(sDatabase);
                    return;
                }

                // All analysed slices must share one duration so that a single window length and
                // FFT grid fit every row.
                if (minDuration != maxDuration)
                {
                    if (doLog)
                        logtext.WriteLine("There is a problem with the database as the time slice widths are not all the same" + Environment.NewLine);
                    MessageBox.Show("There is a problem with the database as the time slice widths are not all the same", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    buttonProcessData.Enabled = true;
                    process_cleanup(sDatabase);
                    return;
                }

                // The window is clamped to the common slice duration, so a 120 s choice with 60 s
                // slices becomes 60 s and each slice holds at least one window.
                if (winWidth > minDuration)
                    winWidth = minDuration;

                //Determine sample rate from data database
                progressBar_Process.Maximum = 100;
                labelProcessingStage.Text = "Determine sample rate and set up smoothing arrays";

                //Roll out the FFT points before we set up the window length and filters

                numWindowSamps = winWidth * nSampRate;
                nColsSpect = numWindowSamps / 2;
                deltaT = 1.0 / nSampRate;
                timeBase = new double[numWindowSamps];
                for (int i = 0; i < numWindowSamps; i++)
                {
                    timeBase[i] = i * deltaT;
                }


                window = new double[numWindowSamps];
                nPOTSpect = MathNet.Numerics.Fn.CeilingToPowerOf2(numWindowSamps); // Power of two ceiling value
                nPOTStore = nPOTSpect / 2;
                deltaF = (double)nSampRate / nPOTSpect;

                // One bin below the first bin at or above 0.125 Hz. For deltaF ≈ 0.0122 Hz,
                // 0.125/0.0122 ≈ 10.24, ceiling 11, minus 1 gives 10.
                nPotStart = (int)Math.Ceiling(0.125 / deltaF) - 1;

                if (filterType >= 0)
                {
                    // The triangular taper is 1 at the centre index ni and falls linearly to 0 at
                    // both ends. For 5 samples, ni is 2 and the weights are 0, 0.5, 1, 0.5, 0.
                    // Hamming and Hann use cosine terms over numWindowSamps - 1.
                    double ni = (numWindowSamps - 1) / 2.0; // central index
                    //filter type; set up window weights
                    for (int i = 0; i < numWindowSamps; i++)
                    {
                        if (filterType == 3) // hamming
                        {
                            window[i] = 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (numWindowSamps - 1));
                        }
                        else if (filterType == 2) //Hann
                        {
                            window[i] = (1 - Math.Cos(2 * Math.PI * i / (numWindowSamps - 1))) / 2;
                        }
                        else //Triangular
                        {
                            window[i] = 1 - Math.Abs((i - ni) / ni);
                        }
                    }
                }
                else 
                //No window filter
                {
                    // With no taper selected, every weight is 1, so the raw samples reach the FFT.
                    for (int i = 0; i < numWindowSamps; i++)
                    {
                        window[i] = 1;
                    }
                }

                // Rounding up to an odd width gives the kernel a centre tap: 10 becomes 11, and 0
                // becomes 1.
                numSmoothing = smoothingWidth;

                //Make numSmoothing odd
                if(numSmoothing %2 == 0) numSmoothing++;
                double sum = 0.0;
                SmoothingWindow = new double[numSmoothing];
                // Triangular weights run 0, 1, ..., centre, ..., 1, 0 before normalising. For
                // width 11 that is 0,1,2,3,4,5,4,3,2,1,0 with sum 25, so the centre weight becomes
                // 0.2. Hann mirrors the cosine half around a centre weight of 1. Dividing by sum
                // makes the weights add to 1.
                if (smoothType >= 0 && numSmoothing > 1)
                {
                    for (int i = 0; i < (numSmoothing - 1) / 2; i++)
                    {
                        if (smoothType == 1)    //triangular
                        {
                            SmoothingWindow[i] = i;
                            SmoothingWindow[numSmoothing - 1 - i] = i;
                            sum += i * 2;
                        }
                        else //Hann
                        {
                            SmoothingWindow[i] = (1 - Math.Cos(2 * Math.PI * i / (numSmoothing - 1))) / 2.0;
                            SmoothingWindow[numSmoothing - 1 - i] = SmoothingWindow[i];
                            sum += SmoothingWindow[i] * 2;
                        }
                    }
                    if (smoothType == 1)    //triangular
                    {
                        SmoothingWindow[(numSmoothing - 1) / 2] = (numSmoothing - 1) / 2;
                        sum += (numSmoothing - 1) / 2;
                    }
                    else //Hann
                    {
                        SmoothingWindow[(numSmoothing - 1) / 2] = 1.0;
                        sum += 1;
                    }
                    //normalize
                    for (int i = 0; i < numSmoothing; i++)
                    {
                        SmoothingWindow[i] = SmoothingWindow[i] / sum;
                    }
                }
                else
                {
                    // Width 1 or no smoothing type: numSmoothing becomes 0, so the loop uses the
                    // fixed 1-2-1 three-bin average instead of this kernel.
                    numSmoothing = 0;
                    SmoothingWindow[0] = 1.0;
                }

                if (doLog)
                {
                    logtext.WriteLine("HVSR Processing Log " + Environment.NewLine);
                    logtext.WriteLine("Database: " + sDatabase);
                    logtext.WriteLine("Window Width: " + winWidth.ToString("0"));
                    logtext.WriteLine("Smoothing Width: " + smoothingWidth.ToString("0"));
                    logtext.WriteLine("Detrend data: " + bDetrend.ToString() + Environment.NewLine);
                    logtext.WriteLine("Number of data samples in window: " + numWindowSamps.ToString("0"));
                    logtext.WriteLine("Number of samples for FFT: " + nPOTSpect.ToString("0") + Environment.NewLine);
                }


                //Declare VV

                labelProcessingStage.Text = "Declare VV";
                // A failed allocation has already been reported inside create_VV, so only cleanup
                // is left to do.
                if (create_VV() == -1)
                {
                    process_cleanup(sDatabase);
                    return;
                }

                if (doLog) logtext.WriteLine("Set up the FFT" + Environment.NewLine);
                labelProcessingStage.Text = "Set up the FFT";
                // Buffers are allocated once at FFT length and reused for every line and slice.
                // Rows 0-2 of tSpect hold the current slice's component spectra and row 3 holds
                // its H/V. tTotalSpect accumulates the same over the used slices of one station.
                ComplexFourierTransformation trans = new ComplexFourierTransformation();
                double[] data = new double[nPOTSpect];
                double rSquared = 0.0, slope = 0.0, intercept = 0.0;
                Complex[] cData = new Complex[nPOTSpect];
                double[] spect = new double[nPOTSpect];
                double[,] tSpect = new double[4, nPOTSpect];
                double[,] tTotalSpect = new double[4, nPOTSpect];

                infoLabelLine.Visible = true;
                int nCount = 0;
                labelProcessingStage.Text = "Loop through the lines";
                for (int i = 0; i < nLines; i++)
                {
                    lineLST.GtSymbItem(i, ref lineName, ref lineSymb);
                    infoLabelLine.TextRight = lineName;
                    if (doLog) logtext.WriteLine("process line: " + lineName + " " + lineSymb.ToString("0") + Environment.NewLine);

                    labelProcessingStage.Text = "Get the data for line: " + i.ToString("0") + " " + lineName;
                    if (create_Chan(lineSymb) == -1)
                    {
                        process_cleanup(sDatabase);
                        return;
                    }
                    int nDBstations = hVVStation.iLength();
                    if (doLog)
                        logtext.WriteLine("Number of data values in line: " + nDBstations.ToString("0") + Environment.NewLine);

                    labelProcessingStage.Text = "Number of data values in line: " + nDBstations.ToString("0");
                    // Each VA is sized to one row per database row in this line before any row is
                    // read or written.
                    hVAvXYZ[0].SetLn(nDBstations); //store the required number of elements along the array step
                    hVAvXYZ[1].SetLn(nDBstations);
                    hVAvXYZ[2].SetLn(nDBstations);
                    hVAvXYZSpect[0].SetLn(nDBstations); 
                    hVAvXYZSpect[1].SetLn(nDBstations);
                    hVAvXYZSpect[2].SetLn(nDBstations);
                    hVAvXYZSpect[3].SetLn(nDBstations);


                    //Init periodogram data
                    Array.Clear(data, 0, nPOTSpect);

                    rSquared = 0.0;
                    slope = 0.0;
                    intercept = 0.0;

                    Array.Clear(spect, 0, spect.Length);
                    Array.Clear(tTotalSpect, 0, tTotalSpect.Length);

                    //Determine the unique spectral values for this line
                    string[] uniqueString = new string[nDBstations];
                    int[] uniqueInt = new int[nDBstations];
                    char zchar = '0';
                    for (int iStat = 0; iStat < nDBstations; iStat++)
                    {
                        // The sort key is the station to one decimal, zero-padded to 10
                        // characters, followed by TimeSlice zero-padded to 6; station 12.5, slice
                        // 3 gives 00000012.5000003. Sorting these equal-width keys groups rows by
                        // station with slices in increasing order, so each station's slice-0 row
                        // sorts first. uniqueInt carries the original row indexes along.
                        uniqueString[iStat] = hVVStation.rGetReal(iStat).ToString("0.0").PadLeft(10,zchar) + hVVTimeSlice.iGetInt(iStat).ToString("0").PadLeft(6,zchar);
                        uniqueInt[iStat] = iStat;
                    }
                    Array.Sort(uniqueString, uniqueInt); //sort the array in ascending order based on the unique string

                    // iPos is the station summary row (TimeSlice 0) whose totals are being
                    // gathered, -1 before the first one is reached. nUsedSlices counts UseSlice =
                    // 1 slices since that row.
                    int iPos = -1;          // pointer to position along the line
                    int nPosition = -1;     // pointer to position in transformation vv
                    int nUsedSlices = 0;
                    for (int iStat = 0; iStat < nDBstations; iStat++)
                    {
                        nPosition = uniqueInt[iStat];
                        if (doLog)
                            logtext.WriteLine("Station: " + hVVStation.rGetReal(nPosition).ToString("0.0") + " Slice: " + hVVTimeSlice.iGetInt(nPosition).ToString("0") + Environment.NewLine);
                        labelProcessingStage.Text = "Process Station: " + hVVStation.rGetReal(nPosition).ToString("0.0") + " Slice: " + hVVTimeSlice.iGetInt(nPosition).ToString("0");

                        //Save parameters in to the appropriate parameter VV
                        hVVDeltaF.SetReal(nPosition, deltaF);
                        hVVWindowWidth.SetInt(nPosition, winWidth);
                        if (bDetrend) { hVVDoDetrend.SetInt(nPosition, 1); }
                        else { hVVDoDetrend.SetInt(nPosition, 0); }
                        hVVDataFilter.SetInt(nPosition, filterType);
                        hVVSpectrumFilter.SetInt(nPosition, smoothType);
                        hVVSpectrumFilterWidth.SetInt(nPosition, smoothingWidth);

                        //Check if this time slice should be used to create HVSR
                        if (hVVTimeSlice.iGetInt(nPosition) != 0)
                        {
                            //Process data in order to create a Vs(z)
                            int nReplicants = hVVDuration.iGetInt(nPosition) / winWidth;                 //number of window length slices in the time slice
                            if (doLog)
                                logtext.WriteLine("Number of Window Slices: Length: " + winWidth.ToString("0") + " num: " + nReplicants.ToString("0"));

                            Array.Clear(tSpect, 0, tSpect.Length);

                            for (int iChan = 0; iChan < 3; iChan++)
                            {
                                for (int iRep = 0; iRep < nReplicants; iRep++)
                                {
                                    if (doLog)
                                        logtext.WriteLine("Process Component: " + iChan.ToString("0") + " WindowSlice: " + iRep.ToString("0") + Environment.NewLine);

                                    for (int j = 0; j < numWindowSamps; j++)
                                    {
                                        // Window iRep takes the samples from iRep*numWindowSamps
                                        // up to (iRep+1)*numWindowSamps - 1 of this row.
                                        data[j] = hVAvXYZ[iChan].rGetReal(nPosition, iRep * numWindowSamps + j);
                                    }

                                    //de-trend the horizontal component
                                    if (bDetrend)
                                    {
                                        // Subtracts the least-squares line fitted against
                                        // timeBase, removing offset and linear drift before the
                                        // taper is applied.
                                        WDUtils.LinearRegression(timeBase, data, 0, numWindowSamps, out rSquared, out intercept, out slope);
                                        if (doLog)
                                            logtext.WriteLine("Regression: " + intercept.ToString("0.000000") + " " + slope.ToString("0.000000") + Environment.NewLine);
                                        for (int j = 0; j < numWindowSamps; j++)
                                        {
                                            data[j] = data[j] - (intercept + slope * timeBase[j]);
                                        }
                                    }

                                    //Window data and PAD data
                                    if (doLog)
                                        logtext.WriteLine("Set up the FFT data" + Environment.NewLine);
                                    for (int j = 0; j < numWindowSamps; j++)
                                    {
                                        // Tapered samples fill the first numWindowSamps entries.
                                        // The rest up to the power-of-two length is set to zero
                                        // each time, because cData is reused and transformed in
                                        // place.
                                        cData[j] = new Complex( window[j]*data[j],0);
                                    }
                                    for (int j = numWindowSamps; j < nPOTSpect; j++)
                                    {
                                        cData[j] =  0.0;
                                    }

                                    //Transform the data
                                    if (doLog)
                                        logtext.WriteLine("Perform the FFT" + Environment.NewLine);
                                    // Transforms cData in place. Afterwards cData holds complex
                                    // amplitudes per bin rather than samples.
                                    trans.TransformForward(cData);                                

                                    //Compute the spectrum (squared modulus)
                                    if (doLog)
                                        logtext.WriteLine("Calculate the Spectrum" + Environment.NewLine);
                                    for (int j = 0; j < nPOTSpect; j++)
                                    {
                                        // Power per bin is the squared modulus of the complex
                                        // amplitude.
                                        spect[j] = cData[j].ModulusSquared;
                                    }

                                    //Smooth the spectrum using the running smoothing window
                                    if (numSmoothing > 1)   //more than 1 to smooth
                                    {
                                        if (doLog)
                                            logtext.WriteLine("Smooth the Spectrum" + Environment.NewLine);
                                        // Each interior bin j gets the kernel-weighted sum of bins
                                        // j-(w-1)/2 through j+(w-1)/2. Near the ends, out-of-range
                                        // bins are dropped without renormalising. Results are
                                        // added into tSpect, so all windows of the slice are
                                        // summed.
                                        for (int j = 1; j < nPOTSpect - 1; j++)
                                        {
                                            sum = 0.0;
                                            int index = 0;
                                            for (int q = 0; q < numSmoothing; q++)
                                            {
                                                index = j - (numSmoothing - 1) / 2 + q;
                                                if (index >= 0 && index < nPOTSpect)
                                                    sum += SmoothingWindow[q] * spect[index];
                                            }
                                            tSpect[iChan, j] = tSpect[iChan, j] + sum;
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 1; j < nPOTSpect - 1; j++)
                                        {
                                            // Fallback 1-2-1 average: neighbouring powers 2, 4, 6
                                            // give (2 + 8 + 6) / 4 = 4.
                                            tSpect[iChan, j] = tSpect[iChan, j] + (spect[j - 1] + 2 * spect[j] + spect[j + 1]) / 4;
                                        }
                                    }
                                    // The first and last bins are forced to 0, since the loops
                                    // above cover only bins 1 to nPOTSpect-2.
                                    tSpect[iChan, 0] = 0;
                                    tSpect[iChan, (nPOTSpect - 1)] = 0;

                                }

                                if (doLog)
                                    logtext.WriteLine("Store the component power spectrum" + Environment.NewLine);

                                //For this time slice and this channel (Nc), save the power spectrum in a CVA
                                for (int j = 1; j < nPOTStore; j++)
                                {
                                    // Dividing the summed window spectra by nReplicants gives the
                                    // slice mean for bins 1 to nPOTStore-1, written into this row.
                                    // Bin 0 of the row is not written.
                                    tSpect[iChan, j] = tSpect[iChan, j] / nReplicants;
                                    hVAvXYZSpect[iChan].SetReal(nPosition, j, tSpect[iChan, j]);
                                }

                                // Runs after Z, once all three component means for the slice
                                // exist.
                                if (iChan == 2) //compute Hz/Hv using iChan = 0,1 (NS/EW) components 
                                {

                                    //For this time slice compute Hz/Hv Vs(z)
                                    for (int j = 1; j < nPOTStore; j++)
                                    {
                                        // H/V per bin is the root of the mean squared horizontal
                                        // power, divided by the vertical power. X 4, Y 2 and Z 2
                                        // give sqrt((16 + 4) / 2) / 2 ≈ 1.58.
                                        tSpect[3, j] = Math.Sqrt((tSpect[0, j] * tSpect[0, j] + tSpect[1, j] * tSpect[1, j]) / 2.0) / tSpect[2, j];
                                        hVAvXYZSpect[3].SetReal(nPosition, j, tSpect[3, j]);
                                    }
                                }

                                // Only slices flagged UseSlice = 1 count toward the station
                                // average. Other slices still keep their own row spectra.
                                if (hVVUseSlice.iGetInt(nPosition) == 1)
                                {
                                    //Add the power spectrum to the total power
                                    if (doLog)
                                        logtext.WriteLine("Accumulate the total power spectrum" + Environment.NewLine);
                                    for (int j = 0; j < nPOTSpect; j++)
                                    {
                                        tTotalSpect[iChan, j] = tTotalSpect[iChan, j] + tSpect[iChan, j];
                                    }

                                    if (iChan == 2) //Hv found, do the same for Hz
                                    {
                                        if (doLog)
                                            logtext.WriteLine("Store H/V in the VA" + Environment.NewLine);
                                        // Counted once per slice, at Z, because each slice reaches
                                        // this branch once per component.
                                        nUsedSlices++;
                                        for (int j = 1; j < nPOTStore; j++)
                                        {
                                            // The station H/V is the mean of the per-slice ratios,
                                            // not the ratio of the mean component spectra.
                                            tTotalSpect[3, j] = tTotalSpect[3, j] + tSpect[3, j];
                                        }
                                    }
                                }
                            }
                        }

                        //if the next time slice is new, save out the total power for the location
                        if (hVVTimeSlice.iGetInt(nPosition) == 0 || iStat == hVAvXYZ[0].iLen() - 1)
                        {
                            if (iPos >= 0)
                            {   //If this is not the begining of the line store the total power

                                labelProcessingStage.Text = "store the total power";
                                if (doLog)
                                    logtext.WriteLine("Store the total power" + Environment.NewLine);


                                for (int iChan = 0; iChan < 3; iChan++)  //xyz
                                {
                                    // Component averages are written from nPotStart upward. With
                                    // no used slices, each of these bins receives the dummy value.
                                    for (int j = nPotStart; j < nPOTStore; j++)
                                    {
                                        if (nUsedSlices > 0)
                                        {
                                            tTotalSpect[iChan, j] = tTotalSpect[iChan, j] / nUsedSlices;
                                            
                                        }
                                        else
                                        {
                                            tTotalSpect[iChan, j] = Constant.rDUMMY;
                                        }
                                        hVAvXYZSpect[iChan].SetReal(iPos, j, tTotalSpect[iChan, j]);
                                    }
                                }

                                // H/V averages are written from bin 0 upward, with the same dummy
                                // rule as the components when no slice was used.
                                for (int j = 0; j < nPOTStore; j++)
                                {
                                    if (nUsedSlices > 0)
                                    {
                                        tTotalSpect[3, j] = tTotalSpect[3, j] / nUsedSlices;
                                        
                                    }
                                    else
                                    {
                                        tTotalSpect[3, j] = Constant.rDUMMY;
                                    }
                                    hVAvXYZSpect[3].SetReal(iPos, j, tTotalSpect[3, j]);

                                }

                            }
                            // This row becomes the next summary row, and the totals restart empty.
                            iPos = nPosition;

                            nUsedSlices = 0;
                            Array.Clear(tTotalSpect, 0, tTotalSpect.Length);
                        }

                        nCount++;

                        // Progress is rows processed over nData: 250 of 1000 gives 25.
                        double progress = Math.Floor(nCount * 100.0 / nData);
                        progressBar_Process.Value = (int)progress;
                        // Lets the label and progress bar repaint during the long loop.
                        Application.DoEvents();
                    }
                    // After all rows of the line are processed, the spectra and settings are
                    // written to the line's channels before the next line's channels are read into
                    // the same buffers.
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDeltaF, hVVDeltaF);

                    for (int k = 0; k < 4; k++)
                    {
                        OasisAPI.OasisAPIutilities.SaveChannelVA(hDB, lineSymb, iChanXYZSpect[k], hVAvXYZSpect[k]);
                    }
                    labelProcessingStage.Text = "Save the database";
                    if (doLog)
                        logtext.WriteLine("Save the database" + Environment.NewLine);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDeltaF, hVVDeltaF);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDoDetrend, hVVDoDetrend);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanWindowWidth, hVVWindowWidth);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanDataFilter, hVVDataFilter);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSpectrumFilter, hVVSpectrumFilter);
                    OasisAPI.OasisAPIutilities.SaveChannelVV(hDB, lineSymb, iChanSpectrumFilterWidth, hVVSpectrumFilterWidth);
                }
                if (doLog)
                {
                    logtext.WriteLine("Processing complete" + Environment.NewLine);
                }

                // Cleanup runs before the completion message, so the database is already released
                // when the message appears.
                process_cleanup(sDatabase);
                MessageBox.Show("Processing complete", "HVSA", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure inside the run is shown, the GX error is cleared, and cleanup
                // releases whatever was opened.
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();
                process_cleanup(sDatabase);
            }
            buttonProcessData.Enabled = true;
        }

        /// <summary>
        /// Disposes the VV/VA handles first. A workspace database is then unlocked and its channels
        /// reloaded. A directly opened file is closed and then loaded into the workspace so the new
        /// channels appear. Finally the log is closed and the progress controls hidden. Errors are
        /// shown, not rethrown, and the button and cursor are reset either way.
        /// </summary>
        private void process_cleanup(string sDatabase)
        {
            try
            {
                dispose_VV();
                //Reload the database into Oasis
                if (bLock)
                {
                    // Unlock the database
                    hEDB.UnLock();
                    // Load all channels
                    hEDB.LoadAllChans();
                    // Close the database
                    hEDB.Dispose();
                }
                else
                {
                    // Close the database
                    hDB.Dispose();
                    // Reload the database into Oasis
                    if (sDatabase != String.Empty)
                    {
                        // With an empty path there is nothing to reload, so the file stays closed.
                        hEDB = CEDB.Load(sDatabase);
                        // Load all channels
                        hEDB.LoadAllChans();
                        // Close the database
                        hEDB.Dispose();
                    }
                }
                // The log is closed only when logging was on for this run.
                if (doLog)
                {
                    logtext.Close();
                }

                infoLabelLine.Visible = false;
                labelProcessingStage.Visible = false;
                progressBar_Process.Visible = false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                CSYS.iClearErrAP();
            }
            buttonProcessData.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        private void trackBarSmoothing_Scroll(object sender, EventArgs e)
        {
            // Keeps the text box in step with the slider while it is dragged.
            textBoxSmoothingWidth.Text = trackBarSmoothing.Value.ToString("0");
        }

        /// <summary>
        /// Defaults applied on load: the fourth window-width item, index 1 of the taper list
        /// (triangular), and triangular smoothing.
        /// </summary>
        private void HVProfilerProHVSRImport_Load(object sender, EventArgs e)
        {
            comboBox_WindowWidth.SelectedIndex = 3; //60 s
            comboBox_WindowFilter.SelectedIndex = 1;
            comboBox_SmoothingFilter.SelectedIndex = 1; //Triagular
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-built layout. Control text and positions come from the form's resources. The
        /// slider range is 0 to 100 with default 11, detrend starts checked, and the database field
        /// accepts database files for opening.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HVProfilerProHVSRImport));
            this.m_panelButtons = new PanelControl();
            this.m_btnOK = new ButtonControl();
            this.buttonProcessData = new ButtonControl();
            this.checkBoxGenerateLog = new CheckBox();
            this.progressBar_Process = new ProgressBar();
            this.infoLabelLine = new InfoLabel();
            this.ini = new INI(this.components);
            this.lTimeSlice = new LabelControl();
            this.comboBox_WindowWidth = new ComboBox();
            this.labelControl2 = new LabelControl();
            this.fileHVProfilerProDatabase = new FileEditControl();
            this.labelSmoothingWidth = new LabelControl();
            this.trackBarSmoothing = new TrackBar();
            this.textBoxSmoothingWidth = new TextBox();
            this.checkBox_DoDetrend = new CheckBox();
            this.labelProcessingStage = new Label();
            this.comboBox_WindowFilter = new ComboBox();
            this.label1 = new Label();
            this.comboBox_SmoothingFilter = new ComboBox();
            this.label2 = new Label();
            this.m_panelButtons.SuspendLayout();
            ((ISupportInitialize)(this.trackBarSmoothing)).BeginInit();
            this.SuspendLayout();
            // 
            // m_panelButtons
            // 
            resources.ApplyResources(this.m_panelButtons, "m_panelButtons");
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.buttonProcessData);
            this.m_panelButtons.Controls.Add(this.checkBoxGenerateLog);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.RealMaximumSize = new Size(11667, 47);
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.BackColor = SystemColors.Control;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.RealMaximumSize = new Size(1167, 23);
            this.m_btnOK.RealMinimumSize = new Size(23, 23);
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new EventHandler(this.m_btnOK_Click);
            // 
            // buttonProcessData
            // 
            this.buttonProcessData.BackColor = SystemColors.Control;
            resources.ApplyResources(this.buttonProcessData, "buttonProcessData");
            this.buttonProcessData.Name = "buttonProcessData";
            this.buttonProcessData.RealMaximumSize = new Size(10000, 23);
            this.buttonProcessData.RealMinimumSize = new Size(20, 23);
            this.buttonProcessData.UseVisualStyleBackColor = true;
            this.buttonProcessData.Click += new EventHandler(this.buttonProcessData_Click);
            // 
            // checkBoxGenerateLog
            // 
            resources.ApplyResources(this.checkBoxGenerateLog, "checkBoxGenerateLog");
            this.checkBoxGenerateLog.Name = "checkBoxGenerateLog";
            this.checkBoxGenerateLog.UseVisualStyleBackColor = true;
            // 
            // progressBar_Process
            // 
            resources.ApplyResources(this.progressBar_Process, "progressBar_Process");
            this.progressBar_Process.Name = "progressBar_Process";
            // 
            // infoLabelLine
            // 
            resources.ApplyResources(this.infoLabelLine, "infoLabelLine");
            this.infoLabelLine.Name = "infoLabelLine";
            // 
            // ini
            // 
            this.ini.ContainerControl = this;
            this.ini.GroupName = "GROUPNAME";
            this.ini.GSColorParameters = new GSColorParameter[0];
            this.ini.IntParameters = new IntParameter[0];
            this.ini.RealParameters = new RealParameter[0];
            this.ini.StringParameters = new StringParameter[0];
            // 
            // lTimeSlice
            // 
            this.lTimeSlice.BuddyControl = this.comboBox_WindowWidth;
            resources.ApplyResources(this.lTimeSlice, "lTimeSlice");
            this.lTimeSlice.Name = "lTimeSlice";
            // 
            // comboBox_WindowWidth
            // 
            this.comboBox_WindowWidth.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_WindowWidth.FormattingEnabled = true;
            this.comboBox_WindowWidth.Items.AddRange(new object[] {
                resources.GetString("comboBox_WindowWidth.Items"),
                resources.GetString("comboBox_WindowWidth.Items1"),
                resources.GetString("comboBox_WindowWidth.Items2"),
                resources.GetString("comboBox_WindowWidth.Items3"),
                resources.GetString("comboBox_WindowWidth.Items4"),
                resources.GetString("comboBox_WindowWidth.Items5")});
            resources.ApplyResources(this.comboBox_WindowWidth, "comboBox_WindowWidth");
            this.comboBox_WindowWidth.Name = "comboBox_WindowWidth";
            // 
            // labelControl2
            // 
            this.labelControl2.BuddyControl = this.fileHVProfilerProDatabase;
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // fileHVProfilerProDatabase
            // 
            resources.ApplyResources(this.fileHVProfilerProDatabase, "fileHVProfilerProDatabase");
            this.fileHVProfilerProDatabase.BrowseListItems = null;
            this.fileHVProfilerProDatabase.DisplayOverwritePromptgDuringValidation = default(DisplayOverwritePromptDuringValidationEnum);
            this.fileHVProfilerProDatabase.DoValidation = false;
            this.fileHVProfilerProDatabase.ErrorProviderBuddy = null;
            this.fileHVProfilerProDatabase.FileMustExist = default(FileMustExistEnum);
            this.fileHVProfilerProDatabase.FileOpenSave = FileOpenSaveEnum.Open;
            this.fileHVProfilerProDatabase.Filters = new FileFilters[] {
                FileFilters.GeosoftDatabaseOasis};
            this.fileHVProfilerProDatabase.INIComponent = null;
            this.fileHVProfilerProDatabase.Name = "fileHVProfilerProDatabase";
            this.fileHVProfilerProDatabase.RealMaximumSize = new Size(1167, 21);
            this.fileHVProfilerProDatabase.RealMinimumSize = new Size(23, 21);
            this.fileHVProfilerProDatabase.RequiredFileExtension = "";
            // 
            // labelSmoothingWidth
            // 
            this.labelSmoothingWidth.BuddyControl = this.trackBarSmoothing;
            resources.ApplyResources(this.labelSmoothingWidth, "labelSmoothingWidth");
            this.labelSmoothingWidth.Name = "labelSmoothingWidth";
            // 
            // trackBarSmoothing
            // 
            resources.ApplyResources(this.trackBarSmoothing, "trackBarSmoothing");
            this.trackBarSmoothing.Maximum = 100;
            this.trackBarSmoothing.Name = "trackBarSmoothing";
            this.trackBarSmoothing.TickFrequency = 5;
            this.trackBarSmoothing.Value = 11;
            this.trackBarSmoothing.Scroll += new EventHandler(this.trackBarSmoothing_Scroll);
            // 
            // textBoxSmoothingWidth
            // 
            resources.ApplyResources(this.textBoxSmoothingWidth, "textBoxSmoothingWidth");
            this.textBoxSmoothingWidth.Name = "textBoxSmoothingWidth";
            // 
            // checkBox_DoDetrend
            // 
            resources.ApplyResources(this.checkBox_DoDetrend, "checkBox_DoDetrend");
            this.checkBox_DoDetrend.Checked = true;
            this.checkBox_DoDetrend.CheckState = CheckState.Checked;
            this.checkBox_DoDetrend.Name = "checkBox_DoDetrend";
            this.checkBox_DoDetrend.UseVisualStyleBackColor = true;
            // 
            // labelProcessingStage
            // 
            resources.ApplyResources(this.labelProcessingStage, "labelProcessingStage");
            this.labelProcessingStage.Name = "labelProcessingStage";
            // 
            // comboBox_WindowFilter
            // 
            this.comboBox_WindowFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_WindowFilter.FormattingEnabled = true;
            this.comboBox_WindowFilter.Items.AddRange(new object[] {
                resources.GetString("comboBox_WindowFilter.Items"),
                resources.GetString("comboBox_WindowFilter.Items1"),
                resources.GetString("comboBox_WindowFilter.Items2"),
                resources.GetString("comboBox_WindowFilter.Items3")});
            resources.ApplyResources(this.comboBox_WindowFilter, "comboBox_WindowFilter");
            this.comboBox_WindowFilter.Name = "comboBox_WindowFilter";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBox_SmoothingFilter
            // 
            this.comboBox_SmoothingFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_SmoothingFilter.FormattingEnabled = true;
            this.comboBox_SmoothingFilter.Items.AddRange(new object[] {
                resources.GetString("comboBox_SmoothingFilter.Items"),
                resources.GetString("comboBox_SmoothingFilter.Items1"),
                resources.GetString("comboBox_SmoothingFilter.Items2")});
            resources.ApplyResources(this.comboBox_SmoothingFilter, "comboBox_SmoothingFilter");
            this.comboBox_SmoothingFilter.Name = "comboBox_SmoothingFilter";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // HVProfilerProHVSRImport
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.comboBox_WindowWidth);
            this.Controls.Add(this.progressBar_Process);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox_SmoothingFilter);
            this.Controls.Add(this.infoLabelLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox_WindowFilter);
            this.Controls.Add(this.labelProcessingStage);
            this.Controls.Add(this.checkBox_DoDetrend);
            this.Controls.Add(this.textBoxSmoothingWidth);
            this.Controls.Add(this.trackBarSmoothing);
            this.Controls.Add(this.labelSmoothingWidth);
            this.Controls.Add(this.lTimeSlice);
            this.Controls.Add(this.fileHVProfilerProDatabase);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.m_panelButtons);
            this.Name = "HVProfilerProHVSRImport";
            this.Load += new EventHandler(this.HVProfilerProHVSRImport_Load);
            this.m_panelButtons.ResumeLayout(false);
            ((ISupportInitialize)(this.trackBarSmoothing)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
