// Stand-in for Oasis montaj's GX.NET dialog controls (Geosoft.GX.Controls and Geosoft.GX.Controls.Helpers):
// plain WinForms controls with the members HVProfilerPro's forms use. The forms have no INI parameters.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Geosoft.GX.Controls.Helpers;

namespace Geosoft.GX.Controls.Helpers
{
    /// <summary>File type filters; the default value means all files.</summary>
    public enum FileFilters { AllFiles = 0, GeosoftDatabaseOasis }

    public enum GrowParentAnchorFamilyBehaviour { ChangeRelativeToParent }
}

namespace Geosoft.GX.Controls
{
    public enum FileMustExistEnum { None, DontCare, MustExist }
    public enum FileOpenSaveEnum { Open, Save }
    public enum DisplayOverwritePromptDuringValidationEnum { None, Yes }

    public class GSColorParameter { }
    public class IntParameter { }
    public class RealParameter { }
    public class StringParameter { }

    /// <summary>Keeps a form's settings in montaj's INI file; the forms declare none.</summary>
    public class INI : Component
    {
        public INI(IContainer container) { container.Add(this); }
        public ContainerControl ContainerControl { get; set; }
        public string GroupName { get; set; }
        public GSColorParameter[] GSColorParameters { get; set; }
        public IntParameter[] IntParameters { get; set; }
        public RealParameter[] RealParameters { get; set; }
        public StringParameter[] StringParameters { get; set; }
        public void RefreshControls() { }
    }

    public class BaseForm : Form
    {
        public BaseForm() { }
        public BaseForm(IntPtr pGeo) { }

        /// <summary>
        /// Does nothing here, so captions stay as written; montaj's form translates the controls'
        /// text into the user's language.
        /// </summary>
        protected void TranslateControls() { }
        protected void StartGrowFormDuringTranslation() { }
        protected void EndGrowFormDuringTranslation() { }
        protected virtual void InitializeForm() { }
        public virtual bool bValidateDialog(ref string strINIError, bool bUseErrorProvider) { return true; }
        public bool bValidateDialog()
        {
            string sError = string.Empty;
            return bValidateDialog(ref sError, true);
        }
        protected string CreateGXFailureMessage(string sMessage) { return Text + ": " + sMessage; }
    }

    public class PanelControl : Panel
    {
        public Size RealMaximumSize { get; set; }
    }

    public class ButtonControl : Button
    {
        public Size RealMaximumSize { get; set; }
        public Size RealMinimumSize { get; set; }
    }

    public class LabelControl : Label
    {
        public Control BuddyControl { get; set; }
    }

    /// <summary>A caption (Text) with its value on the right (TextRight).</summary>
    public class InfoLabel : Panel
    {
        private readonly Label caption = new Label { Dock = DockStyle.Left, AutoSize = true };
        private readonly Label right = new Label { Dock = DockStyle.Fill };

        public InfoLabel()
        {
            Controls.Add(right);
            Controls.Add(caption);
        }

        public override string Text { get { return caption.Text; } set { caption.Text = value; } }
        public string TextRight { get { return right.Text; } set { right.Text = value; } }
    }

    /// <summary>A file name box with a browse button; Browsed is raised after a file is picked.</summary>
    public class FileEditControl : UserControl
    {
        private readonly TextBox textBox = new TextBox { Dock = DockStyle.Fill };
        private readonly Button browse = new Button { Dock = DockStyle.Right, Text = "...", Width = 30 };

        public FileEditControl()
        {
            Controls.Add(textBox);
            Controls.Add(browse);
            browse.Click += Browse_Click;
        }

        public event EventHandler Browsed;
        public object BrowseListItems { get; set; }
        public Control ErrorProviderBuddy { get; set; }
        public INI INIComponent { get; set; }
        public FileMustExistEnum FileMustExist { get; set; }
        public FileOpenSaveEnum FileOpenSave { get; set; }
        public FileFilters[] Filters { get; set; }
        public GrowParentAnchorFamilyBehaviour GrowthAnchorFamilyBehaviour { get; set; }
        public DisplayOverwritePromptDuringValidationEnum DisplayOverwritePromptgDuringValidation { get; set; }
        /// <summary>
        /// DoValidation, FileMustExist, RequiredFileExtension and the overwrite prompt are only
        /// stored in this stub. Nothing checks that the file exists, has the extension or may be
        /// overwritten, which montaj's control does when the dialog validates.
        /// </summary>
        public bool DoValidation { get; set; }
        public string RequiredFileExtension { get; set; }
        public Size RealMaximumSize { get; set; }
        public Size RealMinimumSize { get; set; }

        public string CurrentValue() { return textBox.Text; }
        public void SetCurrentValue(string sValue) { textBox.Text = sValue; }

        private void Browse_Click(object sender, EventArgs e)
        {
            using (FileDialog dialog = FileOpenSave == FileOpenSaveEnum.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dialog.Filter = FilterText();
                dialog.FileName = textBox.Text;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                textBox.Text = dialog.FileName;
                if (Browsed != null) Browsed(this, EventArgs.Empty);
            }
        }

        private string FilterText()
        {
            string sFilter = "";
            foreach (FileFilters filter in Filters ?? new FileFilters[0])
                sFilter += filter == FileFilters.AllFiles ? "All files (*.*)|*.*|" : "Geosoft database (*.gdb)|*.gdb|";
            return sFilter.Length == 0 ? "All files (*.*)|*.*" : sFilter.TrimEnd('|');
        }
    }
}
