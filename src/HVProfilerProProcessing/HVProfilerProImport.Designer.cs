namespace HVProfilerProProcessing
{
  partial class HVProfilerProImport
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HVProfilerProImport));
            this.m_panelButtons = new Geosoft.GX.Controls.PanelControl();
            this.m_btnOK = new Geosoft.GX.Controls.ButtonControl();
            this.buttonImportData = new Geosoft.GX.Controls.ButtonControl();
            this.checkBoxGenerateLog = new System.Windows.Forms.CheckBox();
            this.labelProcessingInfo = new System.Windows.Forms.Label();
            this.labelProcessingStage = new System.Windows.Forms.Label();
            this.ini = new Geosoft.GX.Controls.INI(this.components);
            this.FileLoadGrilla = new Geosoft.GX.Controls.FileEditControl();
            this.labelControl2 = new Geosoft.GX.Controls.LabelControl();
            this.fileHVProfilerProDatabase = new Geosoft.GX.Controls.FileEditControl();
            this.lTimeSlice = new Geosoft.GX.Controls.LabelControl();
            this.comboBox_SliceLength = new System.Windows.Forms.ComboBox();
            this.labelControl1 = new Geosoft.GX.Controls.LabelControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.infoLabelAltitude = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelNumberOfSamples = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelNumberOfChannels = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelInstrument = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelSiteID = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelLongitude = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelLatitude = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelDuration = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelSampleRate = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelStartRecording = new Geosoft.GX.Controls.InfoLabel();
            this.infoLabelEndRecording = new Geosoft.GX.Controls.InfoLabel();
            this.checkBox_UseSiteID = new System.Windows.Forms.CheckBox();
            this.checkBox_BatchMode = new System.Windows.Forms.CheckBox();
            this.textBox_extension = new System.Windows.Forms.TextBox();
            this.label_extension = new System.Windows.Forms.Label();
            this.hScrollBar_GrillaFile = new System.Windows.Forms.HScrollBar();
            this.groupBox_BatchControls = new System.Windows.Forms.GroupBox();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.textBox_FolderLoadGrilla = new System.Windows.Forms.TextBox();
            this.label_num_files = new System.Windows.Forms.Label();
            this.groupBox_LineStation = new System.Windows.Forms.GroupBox();
            this.label_StationNumber = new System.Windows.Forms.Label();
            this.label_LineNumber = new System.Windows.Forms.Label();
            this.textBox_StationNumber = new System.Windows.Forms.TextBox();
            this.textBox_LineNumber = new System.Windows.Forms.TextBox();
            this.m_panelButtons.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox_BatchControls.SuspendLayout();
            this.groupBox_LineStation.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelButtons
            // 
            resources.ApplyResources(this.m_panelButtons, "m_panelButtons");
            this.m_panelButtons.Controls.Add(this.m_btnOK);
            this.m_panelButtons.Controls.Add(this.buttonImportData);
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
            // buttonImportData
            // 
            this.buttonImportData.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonImportData, "buttonImportData");
            this.buttonImportData.Name = "buttonImportData";
            this.buttonImportData.RealMaximumSize = new System.Drawing.Size(10000, 23);
            this.buttonImportData.RealMinimumSize = new System.Drawing.Size(20, 23);
            this.buttonImportData.UseVisualStyleBackColor = true;
            this.buttonImportData.Click += new System.EventHandler(this.buttonImportData_Click);
            // 
            // checkBoxGenerateLog
            // 
            resources.ApplyResources(this.checkBoxGenerateLog, "checkBoxGenerateLog");
            this.checkBoxGenerateLog.Name = "checkBoxGenerateLog";
            this.checkBoxGenerateLog.UseVisualStyleBackColor = true;
            // 
            // labelProcessingInfo
            // 
            resources.ApplyResources(this.labelProcessingInfo, "labelProcessingInfo");
            this.labelProcessingInfo.Name = "labelProcessingInfo";
            // 
            // labelProcessingStage
            // 
            resources.ApplyResources(this.labelProcessingStage, "labelProcessingStage");
            this.labelProcessingStage.Name = "labelProcessingStage";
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
            // FileLoadGrilla
            // 
            resources.ApplyResources(this.FileLoadGrilla, "FileLoadGrilla");
            this.FileLoadGrilla.BrowseListItems = null;
            this.FileLoadGrilla.ErrorProviderBuddy = null;
            this.FileLoadGrilla.FileMustExist = Geosoft.GX.Controls.FileMustExistEnum.MustExist;
            this.FileLoadGrilla.Filters = new Geosoft.GX.Controls.Helpers.FileFilters[1];
            this.FileLoadGrilla.GrowthAnchorFamilyBehaviour = Geosoft.GX.Controls.Helpers.GrowParentAnchorFamilyBehaviour.ChangeRelativeToParent;
            this.FileLoadGrilla.INIComponent = null;
            this.FileLoadGrilla.Name = "FileLoadGrilla";
            this.FileLoadGrilla.RealMaximumSize = new System.Drawing.Size(1167, 21);
            this.FileLoadGrilla.RealMinimumSize = new System.Drawing.Size(23, 21);
            this.FileLoadGrilla.RequiredFileExtension = "";
            this.FileLoadGrilla.Browsed += new System.EventHandler(this.FileLoadGrilla_FileTextChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.BuddyControl = this.FileLoadGrilla;
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // fileHVProfilerProDatabase
            // 
            resources.ApplyResources(this.fileHVProfilerProDatabase, "fileHVProfilerProDatabase");
            this.fileHVProfilerProDatabase.BrowseListItems = null;
            this.fileHVProfilerProDatabase.DisplayOverwritePromptgDuringValidation = Geosoft.GX.Controls.DisplayOverwritePromptDuringValidationEnum.Yes;
            this.fileHVProfilerProDatabase.DoValidation = false;
            this.fileHVProfilerProDatabase.ErrorProviderBuddy = null;
            this.fileHVProfilerProDatabase.FileMustExist = Geosoft.GX.Controls.FileMustExistEnum.DontCare;
            this.fileHVProfilerProDatabase.FileOpenSave = Geosoft.GX.Controls.FileOpenSaveEnum.Save;
            this.fileHVProfilerProDatabase.Filters = new Geosoft.GX.Controls.Helpers.FileFilters[] {
        Geosoft.GX.Controls.Helpers.FileFilters.GeosoftDatabaseOasis};
            this.fileHVProfilerProDatabase.INIComponent = null;
            this.fileHVProfilerProDatabase.Name = "fileHVProfilerProDatabase";
            this.fileHVProfilerProDatabase.RealMaximumSize = new System.Drawing.Size(1167, 21);
            this.fileHVProfilerProDatabase.RealMinimumSize = new System.Drawing.Size(23, 21);
            this.fileHVProfilerProDatabase.RequiredFileExtension = "";
            // 
            // lTimeSlice
            // 
            this.lTimeSlice.BuddyControl = this.comboBox_SliceLength;
            resources.ApplyResources(this.lTimeSlice, "lTimeSlice");
            this.lTimeSlice.Name = "lTimeSlice";
            // 
            // comboBox_SliceLength
            // 
            this.comboBox_SliceLength.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SliceLength.FormattingEnabled = true;
            this.comboBox_SliceLength.Items.AddRange(new object[] {
            resources.GetString("comboBox_SliceLength.Items"),
            resources.GetString("comboBox_SliceLength.Items1"),
            resources.GetString("comboBox_SliceLength.Items2"),
            resources.GetString("comboBox_SliceLength.Items3"),
            resources.GetString("comboBox_SliceLength.Items4")});
            resources.ApplyResources(this.comboBox_SliceLength, "comboBox_SliceLength");
            this.comboBox_SliceLength.Name = "comboBox_SliceLength";
            // 
            // labelControl1
            // 
            this.labelControl1.BuddyControl = this.fileHVProfilerProDatabase;
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.infoLabelAltitude);
            this.panel1.Controls.Add(this.infoLabelNumberOfSamples);
            this.panel1.Controls.Add(this.infoLabelNumberOfChannels);
            this.panel1.Controls.Add(this.infoLabelInstrument);
            this.panel1.Controls.Add(this.infoLabelSiteID);
            this.panel1.Controls.Add(this.infoLabelLongitude);
            this.panel1.Controls.Add(this.infoLabelLatitude);
            this.panel1.Controls.Add(this.infoLabelDuration);
            this.panel1.Controls.Add(this.infoLabelSampleRate);
            this.panel1.Controls.Add(this.infoLabelStartRecording);
            this.panel1.Controls.Add(this.infoLabelEndRecording);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // infoLabelAltitude
            // 
            resources.ApplyResources(this.infoLabelAltitude, "infoLabelAltitude");
            this.infoLabelAltitude.Name = "infoLabelAltitude";
            // 
            // infoLabelNumberOfSamples
            // 
            resources.ApplyResources(this.infoLabelNumberOfSamples, "infoLabelNumberOfSamples");
            this.infoLabelNumberOfSamples.Name = "infoLabelNumberOfSamples";
            // 
            // infoLabelNumberOfChannels
            // 
            resources.ApplyResources(this.infoLabelNumberOfChannels, "infoLabelNumberOfChannels");
            this.infoLabelNumberOfChannels.Name = "infoLabelNumberOfChannels";
            // 
            // infoLabelInstrument
            // 
            resources.ApplyResources(this.infoLabelInstrument, "infoLabelInstrument");
            this.infoLabelInstrument.Name = "infoLabelInstrument";
            // 
            // infoLabelSiteID
            // 
            resources.ApplyResources(this.infoLabelSiteID, "infoLabelSiteID");
            this.infoLabelSiteID.Name = "infoLabelSiteID";
            // 
            // infoLabelLongitude
            // 
            resources.ApplyResources(this.infoLabelLongitude, "infoLabelLongitude");
            this.infoLabelLongitude.Name = "infoLabelLongitude";
            // 
            // infoLabelLatitude
            // 
            resources.ApplyResources(this.infoLabelLatitude, "infoLabelLatitude");
            this.infoLabelLatitude.Name = "infoLabelLatitude";
            // 
            // infoLabelDuration
            // 
            resources.ApplyResources(this.infoLabelDuration, "infoLabelDuration");
            this.infoLabelDuration.Name = "infoLabelDuration";
            // 
            // infoLabelSampleRate
            // 
            resources.ApplyResources(this.infoLabelSampleRate, "infoLabelSampleRate");
            this.infoLabelSampleRate.Name = "infoLabelSampleRate";
            // 
            // infoLabelStartRecording
            // 
            resources.ApplyResources(this.infoLabelStartRecording, "infoLabelStartRecording");
            this.infoLabelStartRecording.Name = "infoLabelStartRecording";
            // 
            // infoLabelEndRecording
            // 
            resources.ApplyResources(this.infoLabelEndRecording, "infoLabelEndRecording");
            this.infoLabelEndRecording.Name = "infoLabelEndRecording";
            // 
            // checkBox_UseSiteID
            // 
            resources.ApplyResources(this.checkBox_UseSiteID, "checkBox_UseSiteID");
            this.checkBox_UseSiteID.Name = "checkBox_UseSiteID";
            this.checkBox_UseSiteID.UseVisualStyleBackColor = true;
            this.checkBox_UseSiteID.CheckedChanged += new System.EventHandler(this.checkBox_UseSiteID_CheckedChanged);
            // 
            // checkBox_BatchMode
            // 
            resources.ApplyResources(this.checkBox_BatchMode, "checkBox_BatchMode");
            this.checkBox_BatchMode.Name = "checkBox_BatchMode";
            this.checkBox_BatchMode.UseVisualStyleBackColor = true;
            this.checkBox_BatchMode.CheckedChanged += new System.EventHandler(this.checkBox_BatchMode_CheckedChanged);
            // 
            // textBox_extension
            // 
            resources.ApplyResources(this.textBox_extension, "textBox_extension");
            this.textBox_extension.Name = "textBox_extension";
            this.textBox_extension.TextChanged += new System.EventHandler(this.textBox_extension_TextChanged);
            // 
            // label_extension
            // 
            resources.ApplyResources(this.label_extension, "label_extension");
            this.label_extension.Name = "label_extension";
            // 
            // hScrollBar_GrillaFile
            // 
            this.hScrollBar_GrillaFile.LargeChange = 1;
            resources.ApplyResources(this.hScrollBar_GrillaFile, "hScrollBar_GrillaFile");
            this.hScrollBar_GrillaFile.Maximum = 1;
            this.hScrollBar_GrillaFile.Minimum = 1;
            this.hScrollBar_GrillaFile.Name = "hScrollBar_GrillaFile";
            this.hScrollBar_GrillaFile.Value = 1;
            this.hScrollBar_GrillaFile.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_GrillaFile_Scroll);
            this.hScrollBar_GrillaFile.ValueChanged += new System.EventHandler(this.hScrollBar_GrillaFile_ValueChanged);
            // 
            // groupBox_BatchControls
            // 
            this.groupBox_BatchControls.Controls.Add(this.buttonSelectFolder);
            this.groupBox_BatchControls.Controls.Add(this.textBox_FolderLoadGrilla);
            this.groupBox_BatchControls.Controls.Add(this.label_num_files);
            this.groupBox_BatchControls.Controls.Add(this.hScrollBar_GrillaFile);
            this.groupBox_BatchControls.Controls.Add(this.label_extension);
            this.groupBox_BatchControls.Controls.Add(this.textBox_extension);
            resources.ApplyResources(this.groupBox_BatchControls, "groupBox_BatchControls");
            this.groupBox_BatchControls.Name = "groupBox_BatchControls";
            this.groupBox_BatchControls.TabStop = false;
            // 
            // buttonSelectFolder
            // 
            resources.ApplyResources(this.buttonSelectFolder, "buttonSelectFolder");
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.buttonSelectFolder_Click);
            // 
            // textBox_FolderLoadGrilla
            // 
            resources.ApplyResources(this.textBox_FolderLoadGrilla, "textBox_FolderLoadGrilla");
            this.textBox_FolderLoadGrilla.Name = "textBox_FolderLoadGrilla";
            this.textBox_FolderLoadGrilla.TextChanged += new System.EventHandler(this.textBox_FolderLoadGrilla_TextChanged);
            // 
            // label_num_files
            // 
            resources.ApplyResources(this.label_num_files, "label_num_files");
            this.label_num_files.Name = "label_num_files";
            // 
            // groupBox_LineStation
            // 
            this.groupBox_LineStation.Controls.Add(this.label_StationNumber);
            this.groupBox_LineStation.Controls.Add(this.label_LineNumber);
            this.groupBox_LineStation.Controls.Add(this.textBox_StationNumber);
            this.groupBox_LineStation.Controls.Add(this.textBox_LineNumber);
            this.groupBox_LineStation.Controls.Add(this.checkBox_UseSiteID);
            resources.ApplyResources(this.groupBox_LineStation, "groupBox_LineStation");
            this.groupBox_LineStation.Name = "groupBox_LineStation";
            this.groupBox_LineStation.TabStop = false;
            // 
            // label_StationNumber
            // 
            resources.ApplyResources(this.label_StationNumber, "label_StationNumber");
            this.label_StationNumber.Name = "label_StationNumber";
            // 
            // label_LineNumber
            // 
            resources.ApplyResources(this.label_LineNumber, "label_LineNumber");
            this.label_LineNumber.Name = "label_LineNumber";
            // 
            // textBox_StationNumber
            // 
            resources.ApplyResources(this.textBox_StationNumber, "textBox_StationNumber");
            this.textBox_StationNumber.Name = "textBox_StationNumber";
            // 
            // textBox_LineNumber
            // 
            resources.ApplyResources(this.textBox_LineNumber, "textBox_LineNumber");
            this.textBox_LineNumber.Name = "textBox_LineNumber";
            // 
            // HVProfilerProImport
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelProcessingInfo);
            this.Controls.Add(this.groupBox_LineStation);
            this.Controls.Add(this.labelProcessingStage);
            this.Controls.Add(this.comboBox_SliceLength);
            this.Controls.Add(this.groupBox_BatchControls);
            this.Controls.Add(this.lTimeSlice);
            this.Controls.Add(this.checkBox_BatchMode);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.fileHVProfilerProDatabase);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.FileLoadGrilla);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.m_panelButtons);
            this.Name = "HVProfilerProImport";
            this.Load += new System.EventHandler(this.HVProfilerProImport_Load);
            this.m_panelButtons.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox_BatchControls.ResumeLayout(false);
            this.groupBox_BatchControls.PerformLayout();
            this.groupBox_LineStation.ResumeLayout(false);
            this.groupBox_LineStation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

    private Geosoft.GX.Controls.PanelControl m_panelButtons;
    private Geosoft.GX.Controls.ButtonControl m_btnOK;
    private Geosoft.GX.Controls.INI ini;
    private Geosoft.GX.Controls.FileEditControl FileLoadGrilla;
    private Geosoft.GX.Controls.LabelControl labelControl2;
    private System.Windows.Forms.Panel panel1;
    private Geosoft.GX.Controls.InfoLabel infoLabelLongitude;
    private Geosoft.GX.Controls.InfoLabel infoLabelLatitude;
    private Geosoft.GX.Controls.InfoLabel infoLabelDuration;
    private Geosoft.GX.Controls.InfoLabel infoLabelEndRecording;
    private Geosoft.GX.Controls.InfoLabel infoLabelStartRecording;
    private Geosoft.GX.Controls.InfoLabel infoLabelSampleRate;
    private Geosoft.GX.Controls.LabelControl lTimeSlice;
    private Geosoft.GX.Controls.FileEditControl fileHVProfilerProDatabase;
    private Geosoft.GX.Controls.LabelControl labelControl1;
    private Geosoft.GX.Controls.ButtonControl buttonImportData;
    private Geosoft.GX.Controls.InfoLabel infoLabelNumberOfSamples;
    private Geosoft.GX.Controls.InfoLabel infoLabelNumberOfChannels;
    private Geosoft.GX.Controls.InfoLabel infoLabelInstrument;
    private Geosoft.GX.Controls.InfoLabel infoLabelSiteID;
    private Geosoft.GX.Controls.InfoLabel infoLabelAltitude;
    private System.Windows.Forms.CheckBox checkBoxGenerateLog;
    private System.Windows.Forms.CheckBox checkBox_UseSiteID;
    private System.Windows.Forms.ComboBox comboBox_SliceLength;
    private System.Windows.Forms.CheckBox checkBox_BatchMode;
    private System.Windows.Forms.Label label_extension;
    private System.Windows.Forms.TextBox textBox_extension;
    private System.Windows.Forms.HScrollBar hScrollBar_GrillaFile;
    private System.Windows.Forms.Label labelProcessingInfo;
    private System.Windows.Forms.Label labelProcessingStage;
    private System.Windows.Forms.GroupBox groupBox_BatchControls;
    private System.Windows.Forms.Label label_num_files;
    private System.Windows.Forms.GroupBox groupBox_LineStation;
    private System.Windows.Forms.Label label_StationNumber;
    private System.Windows.Forms.Label label_LineNumber;
    private System.Windows.Forms.TextBox textBox_StationNumber;
    private System.Windows.Forms.TextBox textBox_LineNumber;
    private System.Windows.Forms.Button buttonSelectFolder;
    private System.Windows.Forms.TextBox textBox_FolderLoadGrilla;
  }
}
