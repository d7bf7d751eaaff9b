/*
 * Builds HVSR section grids from an Oasis database chosen on the form. Clicking the process button
 * checks the inputs and requires the four spectral array channels. For each selected line it
 * resamples every station's spectrum onto 2000 rows and writes one grid file per spectral channel.
 * Rows are evenly spaced either in log10 frequency from 0.1 Hz toward 100 Hz or, when a velocity
 * is given, in -V/(4f) from 0.25 Hz toward the spectrum's top frequency. Columns are whole-number
 * station offsets from the line's smallest station. The database handle, its lock state and the
 * optional log writer live in locals that every early exit passes to release_database; Run and
 * Execute form the GX entry path for the dialog itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Geosoft.GX.Controls;
using Geosoft.Desktop.GXNet;
using GeoEngine.Core.GXNet;
using OasisAPI;


namespace HVProfilerProHGenerateHVSRGrid
{
     /// <summary>
    /// Generates HVSR grids from the spectral data channels of the selected lines
    /// of a database, one grid per line and spectral component.
    /// </summary>
    public class HVProfilerProHGenerateHVSRGrid : BaseForm
    {
        /// <summary>
        /// Panel to hold OK/Cancel/Help buttons
        /// </summary>
        private PanelControl m_panelButtons;
        /// <summary>
        /// OK button
        /// </summary>
        private ButtonControl m_btnOK;
        /// <summary>
        /// Geosoft INI file component to save form settings
        /// </summary>
        private INI ini;
        /// <summary>
        /// Form inputs read by buttonProcessData_Click are the database path, the station spacing,
        /// the optional velocity and the log and velocity check boxes; the progress bar, the info
        /// label and the stage label report progress while it runs.
        /// </summary>
        private ButtonControl buttonProcessData;
        private FileEditControl fileHVProfilerProDatabase;
        private LabelControl labelControl2;
        private ProgressBar progressBar_Process;
        private InfoLabel infoLabelLine;
        private Label labelProcessingStage;
        private CheckBox checkBoxGenerateLog;
        private TextBox textBox_StationSpacing;
        private Label label1;
        private TextBox textBox_Velocity;
        private CheckBox checkBox_UseVelocity;
        /// <summary>
        /// Designer container that owns components such as the INI component; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public HVProfilerProHGenerateHVSRGrid()
            : base()
        {
            // This call is required by the Windows Form Designer.
            this.InitializeComponent();

            // Translate controls
            this.TranslateControls();
        }

        /// <summary>
        /// Constructor taking a native Geosoft handle
        /// </summary>
        /// <param name="pGeo"></param>
        public HVProfilerProHGenerateHVSRGrid(IntPtr pGeo) : base(pGeo)
        {
            // This call is required by the Windows Form Designer.
            this.InitializeComponent();

            // Translate controls
            this.TranslateControls();
        }

        /// <summary>
        /// Cleanup the damage
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on an explicit Dispose; the finalizer path
            // goes straight to the base class.
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setup the data to be shown in the form
        /// Entry point after a new form is created, but before it is displayed
        /// Initialize() should be set by the INI component
        /// </summary>
        protected override void InitializeForm()
        {
            // Translation can lengthen control text, so the form may grow between this call and
            // EndGrowFormDuringTranslation; the INI initialisation runs inside the same bracket.
            this.StartGrowFormDuringTranslation();

            // Translate all controls
            this.TranslateControls();

            // Initialize the INI component
            base.InitializeForm();

            this.EndGrowFormDuringTranslation();

            // Prefills the database field with the name of the current database; an empty name
            // leaves whatever the INI settings put there.
            CEDB v_edb = CEDB.Current();
            String v_dbName = "";
            v_edb.IGetName(ref v_dbName);

            if (v_dbName != "")
            {
                fileHVProfilerProDatabase.SetCurrentValue(v_dbName);
            }
        }

        /// <summary>
        /// Validates the dialog
        /// </summary>
        /// <param name="strINIError"></param>
        /// <param name="bUseErrorProvider"></param>
        /// <returns></returns>
        public override bool bValidateDialog(ref String strINIError, bool bUseErrorProvider)
        {
            // Validity rests on the base form validation alone; strINIError carries its message
            // back to Execute, which aborts with it.
            bool bValid = true;

            if (!base.bValidateDialog(ref strINIError, bUseErrorProvider))
                bValid = false;

            if (bValid)
            {
 
            }

            return (bValid);
        }


        /// <summary>
        /// This method is called from Geosoft to execute a new iteration of 
        /// the dialog form.
        /// </summary>
        [CGXAttribute("")]
        public void Run()
        {
            // Initialize the dialog
            DialogResult dr = DialogResult.OK;
            // In batch mode no dialog is shown: the INI component refreshes the controls from
            // stored settings and dr stays OK, so Execute still runs.
            try
            {
                // Setup the data to be shown in the form
                // Entry point after a new form is created, but before it is displayed
                InitializeForm();

                // Display the form if we are in interactive mode
                // If we are running in batch mode, the INI file will be used
                // to get all variables and execute the code it in this batch
                if (CSYS.iInteractive() != 0)
                    dr = this.ShowDialog();
                else
                    ini.RefreshControls();
            }
            catch (System.ApplicationException appE)
            {
                // An ApplicationException with an empty message counts as a user cancel and skips
                // Execute; one with a message aborts the GX with that message.
                if (appE.Message.Length > 0)
                    CSYS.Abort(appE.Message);
                else
                    dr = DialogResult.Cancel;
            }
            catch (Exception e)
            {
                // Show any error messages in Geosoft dialog
                CSYS.Abort(CreateGXFailureMessage(e.Message));
            }
            // Only an OK result, from the dialog or from batch mode, reaches Execute; an exception
            // there with an empty message is dropped without an abort.
            if (dr == DialogResult.OK)
            {
                try
                {
                    Execute();
                }
                catch (Exception e)
                {
                    if (e.Message.Length > 0)
                        CSYS.Abort(e.Message);
                }
            }
        }

        /// <summary>
        /// Validates the dialog and aborts on error
        /// </summary>
        private void Execute()
        {
            // Validation runs again with the error provider off; on failure CSYS.Abort ends the GX
            // with the collected message.
            String strINIError = String.Empty;

            // Command is valid at this point
            if (!bValidateDialog(ref strINIError, false))
                CSYS.Abort(strINIError);

            try
            {
            }
            finally
            {
            }
        }



        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                // If the OK handler throws, the message is shown and the pending GX error is
                // cleared. DialogResult is reset to None so the form stays open instead of closing
                // with OK.
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                this.DialogResult = System.Windows.Forms.DialogResult.None;
            }
        }

        private void buttonProcessData_Click(object sender, EventArgs e)
        {
            // The button stays disabled for the whole run because Application.DoEvents below pumps
            // messages, and a second click would otherwise start a nested run on the same
            // database. Every return path re-enables it.
            buttonProcessData.Enabled = false;

            // Local variables
            CEDB v_edb = null;
            // Declared outside the try so the final catch can hand them to release_database
            // whatever step failed.
            CDB v_db = null;
            bool v_dbWasOpen = false;
            CLST v_lstLines = null;
            System.IO.StreamWriter v_log = null;

            try
            {
                if (!base.bValidateDialog())
                {
                    MessageBox.Show("You need to fix the errors on the form before importing the Grilla data", "File error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonProcessData.Enabled = true;
                    return;
                }

                // Get input parameter values
                String v_dbName = fileHVProfilerProDatabase.CurrentValue().Trim();

                // *** USE DB ***
                // Use the database if it is already loaded, otherwise open it.
                try
                {
                    // A database already loaded in the editor is reused. Any existing lock is
                    // released first so Lock can return the CDB, and v_dbWasOpen = true makes the
                    // clean-up unlock it rather than dispose it.
                    if (CEDB.iLoaded(v_dbName) != 0)
                    {
                        v_edb = CEDB.Load(v_dbName);
                        if (v_edb.iIsLocked() == 1)
                            v_edb.UnLock();
                        v_db = v_edb.Lock();
                        v_dbWasOpen = true;
                    }
                    else
                    {
                        // The Database was not already open
                        if (!System.IO.File.Exists(v_dbName))
                        {
                            MessageBox.Show("The specified database does not exist", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            buttonProcessData.Enabled = true;
                            return;
                        }
                        // A database not loaded in the editor is opened directly; the clean-up
                        // disposes this handle and then loads the file into the editor.
                        v_db = CDB.Open(v_dbName, "SUPER", "");
                        // Delete channel symbol table
                        v_db.DelLine0();
                        v_dbWasOpen = false;
                    }
                }
                catch (Exception exDb)
                {
                    // A failure to load, lock or open is reported and the run ends before any
                    // processing, with nothing to release.
                    if (exDb.Message.Length > 0)
                        MessageBox.Show(exDb.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    CSYS.iClearErrAP();
                    buttonProcessData.Enabled = true;
                    return;
                }
                labelProcessingStage.Visible = true;
                labelProcessingStage.Text = "Unload form parameters";

                bool   v_generateLog = checkBoxGenerateLog.Checked;

                // v_outputGridCellScale stays 0 and is passed unchanged to both save_grid_array
                // calls.
                double v_stationSpacing = 0;
                double v_outputGridCellScale = 0;
                
                // TryParse leaves 0 on text it cannot parse, so such text falls into the <= 0
                // check below, as do zero and negative spacings. Parsing follows the current
                // culture's decimal separator.
                double.TryParse(textBox_StationSpacing.Text, out v_stationSpacing);

                if (v_stationSpacing <= 0)
                {
                    MessageBox.Show("The specified station spacing is invalid", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonProcessData.Enabled = true;
                    release_database(v_dbWasOpen, v_edb, v_db, v_log);
                    return;
                }
                
                bool v_use_velocity = checkBox_UseVelocity.Checked;
                double v_velocity = 0;
                // The velocity is parsed and checked only when the box is ticked; otherwise it
                // stays 0 and the frequency axis is used.
                if (v_use_velocity)
                {                    
                    double.TryParse(textBox_Velocity.Text, out v_velocity);

                    if (v_velocity <= 0)
                    {
                        MessageBox.Show("The specified velocity is invalid", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        buttonProcessData.Enabled = true;
                        release_database(v_dbWasOpen, v_edb, v_db, v_log);
                        return;
                    }
                }

                labelProcessingStage.Text = "Declare VV";

                // These VVs are created once and refilled for each line by ReadChannelVV, so row k
                // of each one describes the same record of the current line.
                CVV v_stationVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_maskVV = CVV.CreateExt(Constant.GS_LONG, 0);
                CVV v_dataMaskVV = CVV.CreateExt(-32, 0);
                CVV v_dateVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_timeVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_durationVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_timeSliceVV = CVV.CreateExt(Constant.GS_LONG, 0);
                CVV v_sampleRateVV = CVV.CreateExt(Constant.GS_LONG, 0);
                CVV v_deltaFVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_horizonFreqVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);

                // One VA per spectral channel, in the order vXSpect, vYSpect, vZSpect, HVSpect,
                // which matches v_chanName below; v_channelIndex only records whether each name
                // was found.
                CVA[] v_spectVA = new CVA[4];
                int[] v_channelIndex = new int[] { -1, -1, -1, -1 };

                CVV v_spectrumVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);
                CVV v_resampledVV = CVV.CreateExt(Constant.GS_DOUBLE, 0);

                // The log name is built from the database file name without its folder, so the
                // relative path puts the file in the process's current directory. AutoFlush keeps
                // every written line on disk even if a later step throws.
                if (v_generateLog)
                {
                    string v_fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(v_dbName);
                    v_log = new System.IO.StreamWriter(v_fileNameNoExt + "_grid_HVSR_log.txt");
                    v_log.AutoFlush = true;
                    v_log.WriteLine("HVSR Grid generation " + Environment.NewLine);
                    v_log.WriteLine("Database: " + v_dbName);
                }

                //
                //********** Start of processing  ********
                //
                labelProcessingStage.Text = "Get list of channel names";

                // Fills the list with the database's channel names; the loop below matches exact,
                // case-sensitive names.
                CLST v_LSTsymb = CLST.Create(64);
                v_db.SymbLST(v_LSTsymb, Constant.DB_SYMB_CHAN);
                int v_LSTsymbSize = v_LSTsymb.iSize();
                if (v_generateLog)
                    v_log.WriteLine("Number of channel names: " + v_LSTsymbSize.ToString("0") + Environment.NewLine);

                for (int i = 0; i < v_LSTsymbSize; i++)
                {
                    String v_channelName = string.Empty;
                    v_LSTsymb.GtItem(0, i, ref v_channelName);
                    if (v_generateLog)
                        v_log.WriteLine("Channel names: " + i.ToString("0") + ": " + v_channelName);

                    if (v_channelName == "vXSpect")
                    {
                        v_channelIndex[0] = i;
                    }
                    else if (v_channelName == "vYSpect")
                    {
                        v_channelIndex[1] = i;
                    }
                    else if (v_channelName == "vZSpect")
                    {
                        v_channelIndex[2] = i;
                    }
                    else if (v_channelName == "HVSpect")
                    {
                        v_channelIndex[3] = i;
                    }
                }
                // Together the two clauses require all four spectral channels, so a database
                // missing any one of them is rejected before any line is read.
                if ((!(v_channelIndex[0] >= 0 && v_channelIndex[1] >= 0 && v_channelIndex[2] >= 0)) || (v_channelIndex[3] < 0))
                {
                    if (v_generateLog)
                        v_log.WriteLine("The specified database does not have the required spectral data channels" + Environment.NewLine);
                    MessageBox.Show("The specified database does not have the required spectral data channels", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonProcessData.Enabled = true;
                    release_database(v_dbWasOpen, v_edb, v_db, v_log);
                    return;
                }

                // Only the lines currently selected in the database are processed.
                v_lstLines = CLST.Create(84);
                v_db.SelectedLineLST(v_lstLines);

                String v_lineName = String.Empty;
                int v_lineSymb = -1;

                int v_numLines = v_lstLines.iSize();

                if (v_generateLog)
                    v_log.WriteLine("Number of lines: " + v_numLines.ToString("0") + Environment.NewLine);

                if (v_numLines == 0)
                {
                    if (v_generateLog)
                        v_log.WriteLine("The specified database does not contain any lines" + Environment.NewLine);
                    MessageBox.Show("The specified database does not contain any lines", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonProcessData.Enabled = true;
                    release_database(v_dbWasOpen, v_edb, v_db, v_log);
                    return;
                }

                // Loop lines
                labelProcessingStage.Text = "Get number of data in database";

                int v_totalSize = 0;
                int v_maxSampleRate = 0;
                int v_chanType = 0;
                int v_sampleRate = 0;

                // Find the channel "SampleRate" and lock it
                int v_sampleRateChanSymb = OasisAPIutilities.FindAndLockChannel(v_db, "SampleRate", Constant.GS_LONG, ref v_chanType, -1);
                for (int l = 0; l < v_numLines; l++)
                {
                    v_lstLines.GtSymbItem(l, ref v_lineName, ref v_lineSymb);
                    v_db.LockSymb(v_lineSymb, ESYMBTABLELOCK.DB_LOCK_READONLY, -1);

                    v_totalSize += v_db.iGetChannelLength(v_lineSymb, v_sampleRateChanSymb);

                    v_db.GetChanVV(v_lineSymb, v_sampleRateChanSymb, v_sampleRateVV);
                    // Only row 0 of each line's SampleRate channel is compared.
                    v_sampleRate = v_sampleRateVV.iGetInt(0);
                    if (v_sampleRate > v_maxSampleRate)
                        v_maxSampleRate = v_sampleRate;

                    v_db.UnLockSymb(v_lineSymb);
                }
                v_db.UnLockSymb(v_sampleRateChanSymb);


                // A zero total means the SampleRate channel is empty on every selected line, so
                // there is nothing to grid.
                if (v_totalSize == 0)
                {
                    if (v_generateLog)
                        v_log.WriteLine("The specified database does not contain any data" + Environment.NewLine);
                    MessageBox.Show("The specified database does not contain any data", "Invalid Database", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    buttonProcessData.Enabled = true;
                    release_database(v_dbWasOpen, v_edb, v_db, v_log);
                    return;
                }
                if (v_generateLog)
                {
                    v_log.WriteLine("Total number of data values: " + v_totalSize.ToString("0") + Environment.NewLine);
                    v_log.WriteLine("Sample Rate: " + v_maxSampleRate.ToString("0") + Environment.NewLine);
                }

                infoLabelLine.Visible = true;
                progressBar_Process.Visible = true;
                labelProcessingStage.Text = "Loop through the lines";

                // Main pass: each selected line yields four grids, one per spectral channel,
                // unless it has too few stations.
                for (int l = 0; l < v_numLines; l++)
                {
                    v_lstLines.GtSymbItem(l, ref v_lineName, ref v_lineSymb);

                    infoLabelLine.TextRight = v_lineName;

                    if (v_generateLog)
                        v_log.WriteLine("process line: " + l.ToString("0") + " " + v_lineName + " " + v_lineSymb.ToString("0") + Environment.NewLine);

                    labelProcessingStage.Text = "Get the data for line: " + l.ToString("0") + " " + v_lineName;

                    // Reads this line's channels into the shared VVs. Station, TimeSlice and
                    // DeltaF, together with the spectra, decide where each value lands in the
                    // grid.
                    int v_stationSymb = OasisAPIutilities.ReadChannelVV(v_db, "Station", Constant.GS_DOUBLE, v_lineSymb, v_stationVV, -1);
                    int v_maskSymb = OasisAPIutilities.ReadChannelVV(v_db, "Mask", Constant.GS_LONG, v_lineSymb, v_maskVV, -1);
                    int v_dataMaskSymb = OasisAPIutilities.ReadChannelVV(v_db, "Mask", -32, v_lineSymb, v_dataMaskVV, -1);
                    int v_dateSymb = OasisAPIutilities.ReadChannelVV(v_db, "Date", Constant.GS_DOUBLE, v_lineSymb, v_dateVV, 3);
                    int v_timeSymb = OasisAPIutilities.ReadChannelVV(v_db, "Time", Constant.GS_DOUBLE, v_lineSymb, v_timeVV, 2);
                    int v_durationSymb = OasisAPIutilities.ReadChannelVV(v_db, "Duration", Constant.GS_LONG, v_lineSymb, v_durationVV, -1);
                    int v_timeSliceSymb = OasisAPIutilities.ReadChannelVV(v_db, "TimeSlice", Constant.GS_LONG, v_lineSymb, v_timeSliceVV, -1);
                    int v_sampleRateSymb = OasisAPIutilities.ReadChannelVV(v_db, "SampleRate", Constant.GS_LONG, v_lineSymb, v_sampleRateVV, -1);
                    int v_deltaFSymb = OasisAPIutilities.ReadChannelVV(v_db, "DeltaF", Constant.GS_DOUBLE, v_lineSymb, v_deltaFVV, -1);
                    int v_horizonFreqSymb = OasisAPIutilities.ReadChannelVV(v_db, "HorizonFreq", Constant.GS_DOUBLE, v_lineSymb, v_horizonFreqVV, -1);

                    int[] v_vaSymb = new int[] { -1, -1, -1, -1 };
                    string[] v_chanName = new string[] { "vXSpect", "vYSpect", "vZSpect", "HVSpect" };
                    int v_len = 0;
                    // Load the spectral data
                    for (int j = 0; j < 4; j++)
                    {
                        // v_len is passed by reference on each of the four reads, so after the
                        // loop it holds the value from the last (HVSpect) read. It then serves as
                        // the number of spectral bins for all four components.
                        v_vaSymb[j] = OasisAPIutilities.ReadChannelVA(v_db, v_chanName[j], Constant.GS_DOUBLE, v_lineSymb, ref v_spectVA[j], ref v_len, -1);
                    }
                    if (v_generateLog)
                        v_log.WriteLine("Load the spectral data: " + v_len.ToString("0") + Environment.NewLine);

                    // Sets every VA's row count to the station count, so VA row j lines up with
                    // station row j.
                    int v_noOfStations = v_stationVV.iLength();

                    // Set len of all VAs
                    v_spectVA[0].SetLn(v_noOfStations);
                    v_spectVA[1].SetLn(v_noOfStations);
                    v_spectVA[2].SetLn(v_noOfStations);
                    v_spectVA[3].SetLn(v_noOfStations);

                    int v_noOfUsedDataStations = 0;
                    // find min and max station
                    double v_stationTest = 0;
                    // Finds the station range over rows whose TimeSlice is 0. The start values
                    // come from row 0 whatever its time slice.
                    double v_minStation = v_stationVV.rGetReal(0);
                    double v_maxStation = v_minStation;
                    for (int k = 0; k < v_spectVA[0].iLen(); k++)
                    {
                        if (v_timeSliceVV.iGetInt(k) == 0)
                        {
                            v_noOfUsedDataStations++;
                            v_stationTest = v_stationVV.rGetReal(k);
                            if (v_stationTest > v_maxStation)
                            {
                                v_maxStation = v_stationTest;
                            }
                            else
                            {
                                if (v_stationTest < v_minStation)
                                {
                                    v_minStation = v_stationTest;
                                }
                            }
                        }
                    }

                    // The column count replaces the row tally from the loop. Stations are treated
                    // as whole-number positions, so stations 10 to 25 give round(25 - 10) + 1 = 16
                    // columns, one per unit step, whether or not every position has a record.
                    v_noOfUsedDataStations = Convert.ToInt32(v_maxStation - v_minStation) + 1;

                    if (v_generateLog)
                        v_log.WriteLine("Num/Min/Max Station: " + v_noOfUsedDataStations.ToString("0") + " " + v_minStation.ToString("0.0") + " " + v_maxStation.ToString("0.0") + Environment.NewLine);

                    // With one column or fewer the line is skipped and no grid files are written
                    // for it.
                    if (v_noOfUsedDataStations <= 1)
                    {
                        if (v_generateLog)
                            v_log.WriteLine("Line skipped as not enough stations to generate grid" + Environment.NewLine);
                        continue;
                    }

                    // Every grid has 2000 rows, whichever axis is used.
                    int v_freqNum = 2000;

                    // The frequency step of the spectra is taken from the line's first record
                    // only.
                    double v_deltaF = v_deltaFVV.rGetReal(0);

                    double v_lowestFreq = 0.125;
                    if (v_use_velocity)
                    {
                        v_lowestFreq = 0.25;
                    }

                    // Spectral bins times frequency step give the top frequency: for example, 1000
                    // bins at 0.05 Hz give 50 Hz, which bounds the velocity axis.
                    double v_nyquist = v_len * v_deltaF;

                    double v_fmin = 0;
                    double v_fmax = 0;
                    double v_deltalogF = 0;
                    
                    // Frequency axis: log10(f) runs from -1 to 2 in steps of 3 / 2000 = 0.0015, so
                    // row 0 is 0.1 Hz and the last row is just under 100 Hz.
                    if (!v_use_velocity)
                    {
                        v_fmin = -1.0;
                        v_fmax = 2.0;
                        v_deltalogF = (v_fmax - v_fmin) / v_freqNum;
                    }
                    else
                    {
                        // Velocity axis in units of -V/(4f): with V = 200 and lowest 0.25 Hz, fmin
                        // = -200; with a 50 Hz top, fmax = -1; the step is (-1 - (-200)) / 2000 =
                        // 0.0995.
                        v_fmin = -(v_velocity / v_lowestFreq) / 4.0;
                        v_fmax = -(v_velocity / v_nyquist) / 4.0;
                        v_deltalogF = (v_fmax - v_fmin) / v_freqNum;
                    }

                    if (v_generateLog)
                        v_log.WriteLine("Log Frequency range: " + v_fmin.ToString("0.00") + " " + v_fmax.ToString("0.00") + " " + v_deltalogF.ToString("0.000000") + Environment.NewLine);

                    double v_f = 0;
                    double v_rowY = 0;
                    int v_index = 0;


                    // Builds and saves one grid per spectral channel in v_chanName order, reusing
                    // the station range and axis computed above for the line.
                    for (int comp = 0; comp < 4; comp++)
                    {
                        if (v_generateLog)
                            v_log.WriteLine("Process Component: " + v_chanName[comp] + Environment.NewLine);

                        labelProcessingStage.Text = "Process Component: " + v_chanName[comp];

                        if (v_generateLog)
                            v_log.WriteLine("CPG.Create iNx/iNy: " + (v_noOfUsedDataStations).ToString("0") + " " + (v_freqNum).ToString("0") + Environment.NewLine);

                        float[,] v_data_array = null;

                        // The array is indexed as [row, column], with the 2000 axis rows first and
                        // the station columns second, as in the write below.
                        WDUtils.create_grid_array(v_noOfUsedDataStations, v_freqNum, ref v_data_array);

                        if (v_generateLog)
                            v_log.WriteLine("set up the hVVSpectCol column: " + v_len.ToString("0") + Environment.NewLine);

                        v_spectrumVV.SetLen(v_freqNum);
                        v_resampledVV.SetLen(v_freqNum);

                        int v_station_xValue = 0;

                        // distribute the spectra to the grid points

                        for (int j = 0; j < v_spectVA[0].iLen(); j++)
                        {
                            // Only records with TimeSlice 0 are placed in the grid; the others
                            // still advance the progress bar.
                            if (v_timeSliceVV.iGetInt(j) == 0)
                            {

                                v_stationTest = v_stationVV.rGetReal(j);
                                // Convert.ToInt32 rounds to the nearest integer with ties to even,
                                // so station 12.5 with a minimum of 10 lands in column 2.
                                v_station_xValue = Convert.ToInt32(v_stationTest - v_minStation);
                                if (v_generateLog)
                                    v_log.WriteLine("Station: " + v_stationTest.ToString("0.0") + Environment.NewLine);

                                if (v_generateLog)
                                    v_log.WriteLine("Read the spectral data into the VV: " + v_len.ToString("0") + Environment.NewLine);
                                v_spectVA[comp].GetVV(j, 0, v_spectrumVV);

                                v_resampledVV.FillReal(Constant.rDUMMY);

                                // Each grid row picks the nearest spectral bin for its frequency;
                                // there is no interpolation between bins.
                                for (int i = 0; i < v_freqNum; i++)
                                {
                                    if (!v_use_velocity)
                                    {
                                        // Example at 0.05 Hz per bin: row 0 gives 10^-1 = 0.1 Hz
                                        // and bin 2, and row 1000 gives 10^0.5 ≈ 3.162 Hz and bin
                                        // 63.
                                        v_rowY = v_fmin + i * v_deltalogF;
                                        v_f = Math.Pow(10.0, v_rowY);
                                        v_index = Convert.ToInt32(v_f / v_deltaF);
                                    }
                                    else
                                    {
                                        v_rowY = v_fmin + i * v_deltalogF;
                                        // Inverts rowY = -V/(4f): with V = 200, row 0 has rowY =
                                        // -200, so f = -(200 / -200 / 4) = 0.25 Hz, which is bin 5
                                        // at 0.05 Hz per bin.
                                        v_f = -(v_velocity / v_rowY / 4);
                                        v_index = Convert.ToInt32(v_f / v_deltaF);
                                    }
                                    // Bins outside 0 to v_len - 1 are skipped, and those cells
                                    // keep whatever create_grid_array put there.
                                    if (v_index >= 0 & v_index < v_len)
                                    {
                                        v_resampledVV.SetReal(i, v_spectrumVV.rGetReal(v_index));
                                        v_data_array[i,v_station_xValue] = (float)v_spectrumVV.rGetReal(v_index);
                                    }
                                }

                                if (v_generateLog)
                                    v_log.WriteLine("save the spectral data into the GG: " + v_spectrumVV.iLength().ToString("0") + Environment.NewLine);
                            }

                            // Each component takes a quarter of the bar. For example, component 2
                            // halfway through 1000 records gives 50 + 12 = 62; the value peaks at
                            // 99 and restarts for each line. DoEvents lets the form repaint during
                            // the long loop.
                            int v_prog = comp * 25 + j * 25 / v_spectVA[0].iLen();
                            progressBar_Process.Value = v_prog;
                            Application.DoEvents();
                        }

                        // save grid

                        string v_filename = "";

                        // The grid name combines the database file name without its folder, the
                        // line name, the channel name and a suffix for the axis mode; as a
                        // relative path it is written to the process's current directory.
                        if (!v_use_velocity)
                        {
                            v_filename = System.IO.Path.GetFileNameWithoutExtension(v_dbName) + "_" + v_lineName + "_" + v_chanName[comp] + "_freq.grd";
                        }
                        else
                        {
                            v_filename = System.IO.Path.GetFileNameWithoutExtension(v_dbName) + "_" + v_lineName + "_" + v_chanName[comp] + "_depth.grd";
                        }

                        if (v_generateLog)
                            v_log.WriteLine("Save the grid: " + v_filename + Environment.NewLine);

                        if (!v_use_velocity)
                        {
                            // Frequency mode scales both axes by the station spacing. With spacing
                            // 10, the cell height is 0.0015 * 10 * 5 = 0.075 and the y origin is
                            // -1 * 50 = -50, so one decade (666.7 rows) spans 50, five station
                            // spacings.
                            WDUtils.save_grid_array(v_filename,
                                                v_noOfUsedDataStations,
                                                v_freqNum,
                                                v_stationSpacing, (v_deltalogF * v_stationSpacing * 5d), (v_minStation * v_stationSpacing), (v_fmin * v_stationSpacing * 5d),
                                                v_outputGridCellScale,
                                                v_data_array);
                        }
                        else
                        {
                            // Velocity mode keeps y in raw -V/(4f) units: in the example above the
                            // origin is -200 and the cell height 0.0995, while x is still scaled
                            // by the station spacing.
                            WDUtils.save_grid_array(v_filename,
                                                v_noOfUsedDataStations,
                                                v_freqNum,
                                                v_stationSpacing, (v_deltalogF), (v_minStation * v_stationSpacing), (v_fmin),
                                                v_outputGridCellScale,
                                                v_data_array);
                        }
                            
                        if (v_generateLog)
                            v_log.WriteLine("dispose the IMG and PG" + Environment.NewLine);

                    }
                    // Pumps messages between lines so the line label and progress bar update.
                    Application.DoEvents();
                }
                
                // Clean up
                infoLabelLine.Visible = false;
                labelProcessingStage.Visible = false;
                progressBar_Process.Visible = false;

                // Reached only after every selected line is done; the working VVs, VAs and lists
                // are freed here rather than per line.
                for (int i = 0; i < 4; i++)
                {
                    v_spectVA[i].Dispose();
                }

                v_dataMaskVV.Dispose();
                v_dateVV.Dispose();
                v_timeVV.Dispose();
                v_durationVV.Dispose();
                v_timeSliceVV.Dispose();
                v_maskVV.Dispose();
                v_horizonFreqVV.Dispose();
                v_stationVV.Dispose();
                v_sampleRateVV.Dispose();
                v_deltaFVV.Dispose();
                v_spectrumVV.Dispose();
                v_resampledVV.Dispose();
                v_LSTsymb.Dispose();
                v_lstLines.Dispose();

                // A database that was already loaded is unlocked and all its channels are loaded
                // in the editor, so it stays open.
                if (v_dbWasOpen)
                {
                    v_edb.UnLock();
                    v_edb.LoadAllChans();
                }
                else
                {
                    // A database opened here is closed first and then loaded into the editor with
                    // all its channels before the editor handle is released.
                    v_db.Dispose();
                    v_edb = CEDB.Load(v_dbName);
                    v_edb.LoadAllChans();
                }
                v_edb.Dispose();
                if (v_generateLog)
                {
                    v_log.WriteLine("Processing complete" + Environment.NewLine);
                    v_log.Close();
                }


                MessageBox.Show("Processing complete", "HVSA", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                // On any failure the message is shown, the pending GX error is cleared and the
                // database and log are released through the same helper the early exits use.
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
                release_database(v_dbWasOpen, v_edb, v_db, v_log);
            }
            // The button is re-enabled after both a completed run and a caught error.
            buttonProcessData.Enabled = true;

        }      

        /// <summary>
        /// Releases the database (unlocks it when it was loaded, otherwise closes it) and closes the log
        /// </summary>
        private void release_database(bool v_dbWasOpen, CEDB v_edb, CDB v_db, System.IO.StreamWriter v_log)
        {
            // Wrapped so that a failing unlock, dispose or close is reported in a message box and
            // not thrown back into the caller's catch. v_log is null when logging is off, and v_db
            // is null if opening never succeeded.
            try
            {
                if (v_dbWasOpen)
                    v_edb.UnLock();
                else if (v_db != null)
                    v_db.Dispose();
                if (v_log != null)
                    v_log.Close();
            }
            catch (Exception ex)
            {
                if (ex.Message.Length > 0)
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                CSYS.iClearErrAP();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HVProfilerProHGenerateHVSRGrid));
            this.m_panelButtons = new Geosoft.GX.Controls.PanelControl();
            this.m_btnOK = new Geosoft.GX.Controls.ButtonControl();
            this.buttonProcessData = new Geosoft.GX.Controls.ButtonControl();
            this.checkBoxGenerateLog = new System.Windows.Forms.CheckBox();
            this.progressBar_Process = new System.Windows.Forms.ProgressBar();
            this.ini = new Geosoft.GX.Controls.INI(this.components);
            this.labelControl2 = new Geosoft.GX.Controls.LabelControl();
            this.fileHVProfilerProDatabase = new Geosoft.GX.Controls.FileEditControl();
            this.infoLabelLine = new Geosoft.GX.Controls.InfoLabel();
            this.labelProcessingStage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_StationSpacing = new System.Windows.Forms.TextBox();
            this.checkBox_UseVelocity = new System.Windows.Forms.CheckBox();
            this.textBox_Velocity = new System.Windows.Forms.TextBox();
            this.m_panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelButtons
            // 
            resources.ApplyResources(this.m_panelButtons, "m_panelButtons");
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.buttonProcessData);
            this.m_panelButtons.Controls.Add(this.checkBoxGenerateLog);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.RealMaximumSize = new System.Drawing.Size(11667, 47);
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.RealMaximumSize = new System.Drawing.Size(1167, 23);
            this.m_btnOK.RealMinimumSize = new System.Drawing.Size(23, 23);
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // buttonProcessData
            // 
            this.buttonProcessData.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonProcessData, "buttonProcessData");
            this.buttonProcessData.Name = "buttonProcessData";
            this.buttonProcessData.RealMaximumSize = new System.Drawing.Size(10000, 23);
            this.buttonProcessData.RealMinimumSize = new System.Drawing.Size(20, 23);
            this.buttonProcessData.UseVisualStyleBackColor = true;
            this.buttonProcessData.Click += new System.EventHandler(this.buttonProcessData_Click);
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
            // ini
            // 
            this.ini.ContainerControl = this;
            this.ini.GroupName = "GROUPNAME";
            this.ini.GSColorParameters = new Geosoft.GX.Controls.GSColorParameter[0];
            this.ini.IntParameters = new Geosoft.GX.Controls.IntParameter[0];
            this.ini.RealParameters = new Geosoft.GX.Controls.RealParameter[0];
            this.ini.StringParameters = new Geosoft.GX.Controls.StringParameter[0];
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
            this.fileHVProfilerProDatabase.DisplayOverwritePromptgDuringValidation = Geosoft.GX.Controls.DisplayOverwritePromptDuringValidationEnum.None;
            this.fileHVProfilerProDatabase.DoValidation = false;
            this.fileHVProfilerProDatabase.ErrorProviderBuddy = null;
            this.fileHVProfilerProDatabase.FileMustExist = Geosoft.GX.Controls.FileMustExistEnum.None;
            this.fileHVProfilerProDatabase.FileOpenSave = Geosoft.GX.Controls.FileOpenSaveEnum.Open;
            this.fileHVProfilerProDatabase.Filters = new Geosoft.GX.Controls.Helpers.FileFilters[] {
        Geosoft.GX.Controls.Helpers.FileFilters.GeosoftDatabaseOasis};
            this.fileHVProfilerProDatabase.INIComponent = null;
            this.fileHVProfilerProDatabase.Name = "fileHVProfilerProDatabase";
            this.fileHVProfilerProDatabase.RealMaximumSize = new System.Drawing.Size(1167, 21);
            this.fileHVProfilerProDatabase.RealMinimumSize = new System.Drawing.Size(23, 21);
            this.fileHVProfilerProDatabase.RequiredFileExtension = "";
            // 
            // infoLabelLine
            // 
            resources.ApplyResources(this.infoLabelLine, "infoLabelLine");
            this.infoLabelLine.Name = "infoLabelLine";
            // 
            // labelProcessingStage
            // 
            resources.ApplyResources(this.labelProcessingStage, "labelProcessingStage");
            this.labelProcessingStage.Name = "labelProcessingStage";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox_StationSpacing
            // 
            resources.ApplyResources(this.textBox_StationSpacing, "textBox_StationSpacing");
            this.textBox_StationSpacing.Name = "textBox_StationSpacing";
            // 
            // checkBox_UseVelocity
            // 
            resources.ApplyResources(this.checkBox_UseVelocity, "checkBox_UseVelocity");
            this.checkBox_UseVelocity.Name = "checkBox_UseVelocity";
            this.checkBox_UseVelocity.UseVisualStyleBackColor = true;
            // 
            // textBox_Velocity
            // 
            resources.ApplyResources(this.textBox_Velocity, "textBox_Velocity");
            this.textBox_Velocity.Name = "textBox_Velocity";
            // 
            // HVProfilerProHGenerateHVSRGrid
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox_Velocity);
            this.Controls.Add(this.progressBar_Process);
            this.Controls.Add(this.checkBox_UseVelocity);
            this.Controls.Add(this.textBox_StationSpacing);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelProcessingStage);
            this.Controls.Add(this.infoLabelLine);
            this.Controls.Add(this.fileHVProfilerProDatabase);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.m_panelButtons);
            this.Name = "HVProfilerProHGenerateHVSRGrid";
            this.m_panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        #endregion
    }
}
