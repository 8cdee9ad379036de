/*
 * Shows one label and text field per TAWS_RMI.TAWS_Buttons name, filled from TAWS.cfg in the
 * common application data folder. Save writes the trimmed fields back and raises
 * TAWS_RMI.ReloadSettings. Loaded is set in Load and cleared in FormClosed, so every way of
 * closing clears it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TAWS
{
    /// <summary>
    /// Edits the joystick assignments in TAWS.cfg, whose line k names the joystick button
    /// (J&lt;stick&gt;B&lt;bit&gt;, for example J0B3) that presses TAWS_Buttons k. An empty field leaves its
    /// button unassigned.
    /// </summary>
    public class dlgST3400cfg : Form
    {
        /// <summary>
        /// True while a dialog is open: TAWS_RMI opens no second one, and does not force its
        /// window on top meanwhile.
        /// </summary>
        public static bool Loaded = false;
        private static readonly string[] ButtonNames = Enum.GetNames(typeof(TAWS_RMI.TAWS_Buttons));
        private string cfgfile = Application.CommonAppDataPath + "\\TAWS.cfg";
        /// <summary>
        /// Fixed at 16 slots: Load copies no more than 16 lines from the file, and Save always
        /// writes all 16, blank ones included.
        /// </summary>
        private string[] lines = new string[16];

        private System.ComponentModel.IContainer components = null;
        private TextBox[] fields;
        private Button btnSave;
        private Button btnCancel;

        public dlgST3400cfg()
        {
            InitializeComponent();
        }

        private void dlgST3400cfg_Load(object sender, EventArgs e)
        {
            Loaded = true;
            // Blank every slot first, so a 5-line file leaves slots 5 to 15 as empty fields rather
            // than null.
            for (int k = 0; k < lines.Length; k++) lines[k] = "";
            if (File.Exists(cfgfile))
            {
                string[] read = File.ReadAllLines(cfgfile, Encoding.Default);
                Array.Copy(read, lines, Math.Min(read.Length, lines.Length));
            }
            for (int k = 0; k < fields.Length; k++)
                fields[k].Text = lines[k];
        }

        /// <summary>
        /// Writes the 16 lines and has TAWS_RMI read them again.
        /// </summary>
        public void Save()
        {
            for (int k = 0; k < fields.Length; k++)
                lines[k] = fields[k].Text.Trim();
            File.WriteAllLines(cfgfile, lines, Encoding.Default);
            TAWS_RMI.ReloadSettings = true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Save();
            // Save runs before Close, because closing raises FormClosed, which clears Loaded.
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dlgST3400cfg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cleared here rather than in the button handlers, so closing by the title bar or
            // Escape also clears it.
            Loaded = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fields = new TextBox[ButtonNames.Length];
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // one label and field a button
            // 
            for (int k = 0; k < ButtonNames.Length; k++)
            {
                Label label = new Label();
                label.Location = new Point(12, 15 + k * 28);
                label.Size = new Size(60, 20);
                label.Text = ButtonNames[k];
                this.fields[k] = new TextBox();
                this.fields[k].Location = new Point(80, 12 + k * 28);
                this.fields[k].Name = "txt" + ButtonNames[k];
                this.fields[k].Size = new Size(120, 22);
                this.Controls.Add(label);
                this.Controls.Add(this.fields[k]);
            }
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(12, 322);
            this.btnSave.Size = new Size(90, 28);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(110, 322);
            this.btnCancel.Size = new Size(90, 28);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // dlgST3400cfg
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(214, 362);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "dlgST3400cfg";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "TAWS Joystick Buttons";
            this.Load += new System.EventHandler(this.dlgST3400cfg_Load);
            this.FormClosed += new FormClosedEventHandler(this.dlgST3400cfg_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
