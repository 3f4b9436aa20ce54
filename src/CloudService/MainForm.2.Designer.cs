namespace cloudService
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip mmenu;
        private System.Windows.Forms.ToolStripMenuItem CloudConnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CloudDisconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem CloseToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem OptionsStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator ManageCardMenuSeparator;
        private System.Windows.Forms.ToolStripMenuItem ManageCardInitStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardChangePUKStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardResetPINStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardChangePINStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardCardListMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCertStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCertCertListMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCertGeneratePKCS10MenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCertImportCertMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCertDeletePKCS10MenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ManageCardPersonalizeStripMenuItem;
        private System.Windows.Forms.Timer timerIDP;
        private System.Windows.Forms.ToolStripMenuItem MassPadesStripMenuItem;
			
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ManageCertStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCertCertListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCertImportCertMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCertGeneratePKCS10MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCertDeletePKCS10MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardCardListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardChangePINStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardResetPINStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardChangePUKStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardInitStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardPersonalizeStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MassPadesStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ManageCardMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.CloudConnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CloudDisconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.OptionsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.CloseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerIDP = new System.Windows.Forms.Timer(this.components);
            this.mmenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mmenu
            // 
            this.mmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ManageCertStripMenuItem,
            this.ManageCardStripMenuItem,
            this.MassPadesStripMenuItem,
            this.ManageCardMenuSeparator,
            this.CloudConnectToolStripMenuItem,
            this.CloudDisconnectToolStripMenuItem,
            this.toolStripSeparator2,
            this.OptionsStripMenuItem,
            this.AboutStripMenuItem,
            this.toolStripSeparator1,
            this.CloseToolStripMenuItem});
            this.mmenu.Name = "mmenu";
            this.mmenu.Size = new System.Drawing.Size(207, 220);
            // 
            // ManageCertStripMenuItem
            // 
            this.ManageCertStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ManageCertCertListMenuItem,
            this.ManageCertImportCertMenuItem,
            this.ManageCertGeneratePKCS10MenuItem,
            this.ManageCertDeletePKCS10MenuItem});
            this.ManageCertStripMenuItem.Name = "ManageCertStripMenuItem";
            this.ManageCertStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.ManageCertStripMenuItem.Text = "zarządzanie certyfikatami";
            // 
            // ManageCertCertListMenuItem
            // 
            this.ManageCertCertListMenuItem.Name = "ManageCertCertListMenuItem";
            this.ManageCertCertListMenuItem.Size = new System.Drawing.Size(262, 22);
            this.ManageCertCertListMenuItem.Text = "lista certyfikatów";
            this.ManageCertCertListMenuItem.Click += new System.EventHandler(this.ManageCertCertListMenuItem_Click);
            // 
            // ManageCertImportCertMenuItem
            // 
            this.ManageCertImportCertMenuItem.Name = "ManageCertImportCertMenuItem";
            this.ManageCertImportCertMenuItem.Size = new System.Drawing.Size(262, 22);
            this.ManageCertImportCertMenuItem.Text = "zapisz certyfikat";
            this.ManageCertImportCertMenuItem.Click += new System.EventHandler(this.ManageCertImportCertMenuItem_Click);
            // 
            // ManageCertGeneratePKCS10MenuItem
            // 
            this.ManageCertGeneratePKCS10MenuItem.Name = "ManageCertGeneratePKCS10MenuItem";
            this.ManageCertGeneratePKCS10MenuItem.Size = new System.Drawing.Size(262, 22);
            this.ManageCertGeneratePKCS10MenuItem.Text = "wygeneruj zgłoszenie certyfikacyjne";
            this.ManageCertGeneratePKCS10MenuItem.Click += new System.EventHandler(this.ManageCertGeneratePKCS10MenuItem_Click);
            // 
            // ManageCertDeletePKCS10MenuItem
            // 
            this.ManageCertDeletePKCS10MenuItem.Name = "ManageCertDeletePKCS10MenuItem";
            this.ManageCertDeletePKCS10MenuItem.Size = new System.Drawing.Size(262, 22);
            this.ManageCertDeletePKCS10MenuItem.Text = "usuń stare zgłoszenia certyfikacyjne";
            this.ManageCertDeletePKCS10MenuItem.Click += new System.EventHandler(this.ManageCertDeletePKCS10MenuItem_Click);
            // 
            // ManageCardStripMenuItem
            // 
            this.ManageCardStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ManageCardCardListMenuItem,
            this.ManageCardChangePINStripMenuItem,
            this.ManageCardResetPINStripMenuItem,
            this.ManageCardChangePUKStripMenuItem,
            this.ManageCardInitStripMenuItem,
            this.ManageCardPersonalizeStripMenuItem});
            this.ManageCardStripMenuItem.Name = "ManageCardStripMenuItem";
            this.ManageCardStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.ManageCardStripMenuItem.Text = "zarządzanie kartą";
            // 
            // ManageCardCardListMenuItem
            // 
            this.ManageCardCardListMenuItem.Name = "ManageCardCardListMenuItem";
            this.ManageCardCardListMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardCardListMenuItem.Text = "lista kart";
            this.ManageCardCardListMenuItem.Click += new System.EventHandler(this.ManageCardCardListMenuItem_Click);
            // 
            // ManageCardChangePINStripMenuItem
            // 
            this.ManageCardChangePINStripMenuItem.Name = "ManageCardChangePINStripMenuItem";
            this.ManageCardChangePINStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardChangePINStripMenuItem.Text = "zmień PIN";
            this.ManageCardChangePINStripMenuItem.Click += new System.EventHandler(this.ManageCardChangePUKStripMenuItem_Click);
            // 
            // ManageCardResetPINStripMenuItem
            // 
            this.ManageCardResetPINStripMenuItem.Name = "ManageCardResetPINStripMenuItem";
            this.ManageCardResetPINStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardResetPINStripMenuItem.Text = "resetuj PIN";
            this.ManageCardResetPINStripMenuItem.Click += new System.EventHandler(this.ManageCardChangePUKStripMenuItem_Click);
            // 
            // ManageCardChangePUKStripMenuItem
            // 
            this.ManageCardChangePUKStripMenuItem.Name = "ManageCardChangePUKStripMenuItem";
            this.ManageCardChangePUKStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardChangePUKStripMenuItem.Text = "zmień PUK";
            this.ManageCardChangePUKStripMenuItem.Click += new System.EventHandler(this.ManageCardChangePUKStripMenuItem_Click);
            // 
            // ManageCardInitStripMenuItem
            // 
            this.ManageCardInitStripMenuItem.Name = "ManageCardInitStripMenuItem";
            this.ManageCardInitStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardInitStripMenuItem.Text = "inicjalizuj";
            this.ManageCardInitStripMenuItem.Click += new System.EventHandler(this.ManageCardInitStripMenuItem_Click);
            // 
            // ManageCardPersonalizeStripMenuItem
            // 
            this.ManageCardPersonalizeStripMenuItem.Name = "ManageCardPersonalizeStripMenuItem";
            this.ManageCardPersonalizeStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.ManageCardPersonalizeStripMenuItem.Text = "personalizuj";
            this.ManageCardPersonalizeStripMenuItem.Click += new System.EventHandler(this.ManageCardPersonalizeStripMenuItem_Click);
            // 
            // MassPadesStripMenuItem
            // 
            this.MassPadesStripMenuItem.Name = "MassPadesStripMenuItem";
            this.MassPadesStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.MassPadesStripMenuItem.Text = "podpisz wiele plików";
            this.MassPadesStripMenuItem.Click += new System.EventHandler(this.MassPadesStripMenuItem_Click);
            // 
            // ManageCardMenuSeparator
            // 
            this.ManageCardMenuSeparator.Name = "ManageCardMenuSeparator";
            this.ManageCardMenuSeparator.Size = new System.Drawing.Size(203, 6);
            // 
            // CloudConnectToolStripMenuItem
            // 
            this.CloudConnectToolStripMenuItem.Name = "CloudConnectToolStripMenuItem";
            this.CloudConnectToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.CloudConnectToolStripMenuItem.Text = "połącz z chmurą";
            this.CloudConnectToolStripMenuItem.Click += new System.EventHandler(this.CloudConnectToolStripMenuItem_Click);
            // 
            // CloudDisconnectToolStripMenuItem
            // 
            this.CloudDisconnectToolStripMenuItem.Name = "CloudDisconnectToolStripMenuItem";
            this.CloudDisconnectToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.CloudDisconnectToolStripMenuItem.Text = "odłącz od chmury";
            this.CloudDisconnectToolStripMenuItem.Click += new System.EventHandler(this.CloudDisconnectToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(203, 6);
            // 
            // OptionsStripMenuItem
            // 
            this.OptionsStripMenuItem.Name = "OptionsStripMenuItem";
            this.OptionsStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.OptionsStripMenuItem.Text = "opcje";
            this.OptionsStripMenuItem.Click += new System.EventHandler(this.OptionsStripMenuItem_Click);
            // 
            // AboutStripMenuItem
            // 
            this.AboutStripMenuItem.Name = "AboutStripMenuItem";
            this.AboutStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.AboutStripMenuItem.Text = "o programie";
            this.AboutStripMenuItem.Click += new System.EventHandler(this.AboutStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(203, 6);
            // 
            // CloseToolStripMenuItem
            // 
            this.CloseToolStripMenuItem.Name = "CloseToolStripMenuItem";
            this.CloseToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.CloseToolStripMenuItem.Text = "koniec";
            this.CloseToolStripMenuItem.Click += new System.EventHandler(this.koniecToolStripMenuItem_Click);
            // 
            // timerIDP
            // 
            this.timerIDP.Interval = 10000;
            this.timerIDP.Tick += new System.EventHandler(this.timerIDP_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Text = "CloudCard Connector";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.mmenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
