/*
 * Builds the About dialog. The constructor first runs the designer layout in InitializeComponent.
 * It then replaces the placeholder captions with strings that MainForm.texts looks up for the
 * culture MainForm.ci, and fills the versions list from CloudData.getFilesVersions. Last, it loads
 * a licence RTF from a per-language folder beside the executing assembly. The link label starts an
 * external process on the localized link string, and the button closes the form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace CloudService
{
    public class AboutForm : Form
    {
        static string licenceFileName = "licence.rtf";

        private System.ComponentModel.IContainer components = null;
        private PictureBox pMinevelLogo;
        private Button bClose;
        private Label lSeparator2;
        private Label lSeparator1;
        private Label lTitle;
        private TabControl tcAbout;
        private TabPage tpVersions;
        private TabPage tpLicense;
        private Label lCopyright;
        private LinkLabel llMinevel;
        private Label label1;
        private ListView lvFiles;
        private ColumnHeader lvcFileNames;
        private ColumnHeader lvcFileVersions;
        private RichTextBox rtLicense;

        public AboutForm()
        {
            // This must run first, because every control field stays null until
            // InitializeComponent creates it.
            InitializeComponent();

            // ustawiamy teksty
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

            lTitle.Text      = MainForm.texts.GetString("About", MainForm.ci);
            bClose.Text      = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
            lCopyright.Text  = MainForm.texts.GetString("CopyRight", MainForm.ci); ;
            llMinevel.Text    = MainForm.texts.GetString("MinevelLink", MainForm.ci);

            // Index 0 is tpVersions and index 1 is tpLicense, following the order in which
            // InitializeComponent adds them to tcAbout; reordering the tabs would swap these
            // captions.
            tcAbout.TabPages[0].Text = MainForm.texts.GetString("FilesVersion", MainForm.ci);
            tcAbout.TabPages[1].Text = MainForm.texts.GetString("License", MainForm.ci);
            // Column 1 holds the versions. Making it far wider than the 371-pixel list stops long
            // version text from being cut at a column edge; since the list is not scrollable,
            // anything past the list edge is just clipped.
            lvFiles.Columns[1].Width = 2000;
            // Each entry needs at least two elements, name then version. A shorter array throws
            // here, and this call has no catch.
            foreach (string[] s in CloudData.getFilesVersions())
                lvFiles.Items.Add(new ListViewItem(new string[] { s[0], s[1] }));

            // szukamy LICENCE.RTF w folderze jezyka interfejsu
            try
            {
                // For a culture whose two-letter code is "en", this loads "<assembly
                // folder>/en/licence.rtf". A missing folder or file, or bad RTF, lands in the
                // empty catch and leaves the licence tab blank.
                rtLicense.LoadFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + MainForm.ci.TwoLetterISOLanguageName + Path.DirectorySeparatorChar + licenceFileName, RichTextBoxStreamType.RichText);
                // An empty selection at offset 0 leaves the caret at the start of the loaded text.
                rtLicense.Select(0, 0);
            }
            catch { }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void llMinevel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the same resource string that is shown as the link text, not the designer
            // default.
            // Mono's shell execute finds xdg-open but never runs it, so on Unix xdg-open is started itself.
            System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new System.Diagnostics.ProcessStartInfo("xdg-open", MainForm.texts.GetString("MinevelLink", MainForm.ci)) : new System.Diagnostics.ProcessStartInfo(MainForm.texts.GetString("MinevelLink", MainForm.ci)));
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.pMinevelLogo = new System.Windows.Forms.PictureBox();
            this.bClose = new System.Windows.Forms.Button();
            this.lSeparator2 = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.tcAbout = new System.Windows.Forms.TabControl();
            this.tpVersions = new System.Windows.Forms.TabPage();
            this.lvFiles = new System.Windows.Forms.ListView();
            this.lvcFileNames = new System.Windows.Forms.ColumnHeader();
            this.lvcFileVersions = new System.Windows.Forms.ColumnHeader();
            this.tpLicense = new System.Windows.Forms.TabPage();
            this.rtLicense = new System.Windows.Forms.RichTextBox();
            this.lCopyright = new System.Windows.Forms.Label();
            this.llMinevel = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pMinevelLogo)).BeginInit();
            this.tcAbout.SuspendLayout();
            this.tpVersions.SuspendLayout();
            this.tpLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // pMinevelLogo
            // 
            this.pMinevelLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pMinevelLogo.Image = ((Image)(resources.GetObject("pMinevelLogo.Image")));
            this.pMinevelLogo.InitialImage = ((Image)(resources.GetObject("pMinevelLogo.InitialImage")));
            this.pMinevelLogo.Location = new System.Drawing.Point(12, 37);
            this.pMinevelLogo.Name = "pMinevelLogo";
            this.pMinevelLogo.Size = new System.Drawing.Size(385, 141);
            this.pMinevelLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pMinevelLogo.TabIndex = 0;
            this.pMinevelLogo.TabStop = false;
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Location = new System.Drawing.Point(322, 467);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 4;
            this.bClose.Text = "zamknij";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // lSeparator2
            // 
            this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator2.Location = new System.Drawing.Point(12, 186);
            this.lSeparator2.Name = "lSeparator2";
            this.lSeparator2.Size = new System.Drawing.Size(385, 2);
            this.lSeparator2.TabIndex = 3;
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(12, 32);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(385, 2);
            this.lSeparator1.TabIndex = 4;
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lTitle.Location = new System.Drawing.Point(12, 9);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(75, 13);
            this.lTitle.TabIndex = 5;
            this.lTitle.Text = "O programie";
            // 
            // tcAbout
            // 
            this.tcAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcAbout.Controls.Add(this.tpVersions);
            this.tcAbout.Controls.Add(this.tpLicense);
            this.tcAbout.Location = new System.Drawing.Point(12, 198);
            this.tcAbout.Name = "tcAbout";
            this.tcAbout.SelectedIndex = 0;
            this.tcAbout.Size = new System.Drawing.Size(385, 225);
            this.tcAbout.TabIndex = 1;
            // 
            // tpVersions
            // 
            this.tpVersions.BackColor = System.Drawing.SystemColors.Control;
            this.tpVersions.Controls.Add(this.lvFiles);
            this.tpVersions.Location = new System.Drawing.Point(4, 22);
            this.tpVersions.Name = "tpVersions";
            this.tpVersions.Padding = new System.Windows.Forms.Padding(3);
            this.tpVersions.Size = new System.Drawing.Size(377, 199);
            this.tpVersions.TabIndex = 0;
            this.tpVersions.Text = "wersje";
            // 
            // lvFiles
            // 
            this.lvFiles.BackColor = System.Drawing.SystemColors.Control;
            this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.lvcFileNames,
            this.lvcFileVersions});
            this.lvFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvFiles.FullRowSelect = true;
            this.lvFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvFiles.HideSelection = false;
            this.lvFiles.Location = new System.Drawing.Point(3, 3);
            this.lvFiles.MultiSelect = false;
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.Scrollable = false;
            this.lvFiles.ShowGroups = false;
            this.lvFiles.Size = new System.Drawing.Size(371, 193);
            this.lvFiles.TabIndex = 0;
            this.lvFiles.UseCompatibleStateImageBehavior = false;
            this.lvFiles.View = System.Windows.Forms.View.Details;
            // 
            // lvcFileNames
            // 
            this.lvcFileNames.Width = 300;
            // 
            // tpLicense
            // 
            this.tpLicense.BackColor = System.Drawing.SystemColors.Control;
            this.tpLicense.Controls.Add(this.rtLicense);
            this.tpLicense.Location = new System.Drawing.Point(4, 22);
            this.tpLicense.Name = "tpLicense";
            this.tpLicense.Padding = new System.Windows.Forms.Padding(3);
            this.tpLicense.Size = new System.Drawing.Size(377, 199);
            this.tpLicense.TabIndex = 1;
            this.tpLicense.Text = "licencja";
            // 
            // rtLicense
            // 
            this.rtLicense.BackColor = System.Drawing.SystemColors.Control;
            this.rtLicense.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtLicense.Location = new System.Drawing.Point(3, 3);
            this.rtLicense.Name = "rtLicense";
            this.rtLicense.ReadOnly = true;
            this.rtLicense.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtLicense.Size = new System.Drawing.Size(371, 193);
            this.rtLicense.TabIndex = 0;
            this.rtLicense.Text = "";
            // 
            // lCopyright
            // 
            this.lCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lCopyright.AutoSize = true;
            this.lCopyright.Location = new System.Drawing.Point(13, 426);
            this.lCopyright.Name = "lCopyright";
            this.lCopyright.Size = new System.Drawing.Size(50, 13);
            this.lCopyright.TabIndex = 6;
            this.lCopyright.Text = "copyright";
            // 
            // llMinevel
            // 
            this.llMinevel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.llMinevel.AutoSize = true;
            this.llMinevel.Location = new System.Drawing.Point(13, 441);
            this.llMinevel.Name = "llMinevel";
            this.llMinevel.Size = new System.Drawing.Size(77, 13);
            this.llMinevel.TabIndex = 2;
            this.llMinevel.TabStop = true;
            this.llMinevel.Text = "www.minevel.example";
            this.llMinevel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llMinevel_LinkClicked);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(12, 461);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(385, 2);
            this.label1.TabIndex = 8;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 502);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.llMinevel);
            this.Controls.Add(this.lCopyright);
            this.Controls.Add(this.tcAbout);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lSeparator2);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.pMinevelLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AboutForm";
            ((System.ComponentModel.ISupportInitialize)(this.pMinevelLogo)).EndInit();
            this.tcAbout.ResumeLayout(false);
            this.tpVersions.ResumeLayout(false);
            this.tpLicense.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
