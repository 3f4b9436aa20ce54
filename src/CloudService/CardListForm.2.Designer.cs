namespace cloudService
{
    partial class CardListForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lbCardList;
        private System.Windows.Forms.Label lRightClickInfo;
        private System.Windows.Forms.ContextMenuStrip pmCardMenu;
        private System.Windows.Forms.ToolStripMenuItem tsChangePin;
        private System.Windows.Forms.ToolStripMenuItem tsResetPin;
        private System.Windows.Forms.ToolStripMenuItem tsChangePuk;
        private System.Windows.Forms.ToolStripMenuItem tsInitCard;
        private System.Windows.Forms.ToolStripMenuItem tsGenPKCS10;
        private System.Windows.Forms.ToolStripMenuItem tsImportCert;
        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lSeparator1;
        private System.Windows.Forms.Label lSeparator2;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.ToolStripMenuItem tsDeletePKCS10;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CardListForm));
            this.lbCardList = new System.Windows.Forms.ListBox();
            this.pmCardMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsChangePin = new System.Windows.Forms.ToolStripMenuItem();
            this.tsResetPin = new System.Windows.Forms.ToolStripMenuItem();
            this.tsChangePuk = new System.Windows.Forms.ToolStripMenuItem();
            this.tsInitCard = new System.Windows.Forms.ToolStripMenuItem();
            this.tsImportCert = new System.Windows.Forms.ToolStripMenuItem();
            this.tsGenPKCS10 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsDeletePKCS10 = new System.Windows.Forms.ToolStripMenuItem();
            this.lRightClickInfo = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lSeparator2 = new System.Windows.Forms.Label();
            this.bClose = new System.Windows.Forms.Button();
            this.pmCardMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbCardList
            // 
            this.lbCardList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCardList.BackColor = System.Drawing.SystemColors.Control;
            this.lbCardList.ContextMenuStrip = this.pmCardMenu;
            this.lbCardList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lbCardList.FormattingEnabled = true;
            this.lbCardList.Items.AddRange(new object[] {
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola"});
            this.lbCardList.Location = new System.Drawing.Point(12, 39);
            this.lbCardList.Name = "lbCardList";
            this.lbCardList.Size = new System.Drawing.Size(555, 235);
            this.lbCardList.TabIndex = 1;
            this.lbCardList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
            this.lbCardList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listBox1_MeasureItem);
            this.lbCardList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbCardList_MouseDown);
            // 
            // pmCardMenu
            // 
            this.pmCardMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsChangePin,
            this.tsResetPin,
            this.tsChangePuk,
            this.tsInitCard,
            this.tsImportCert,
            this.tsGenPKCS10,
            this.tsDeletePKCS10});
            this.pmCardMenu.Name = "pmCardMenu";
            this.pmCardMenu.Size = new System.Drawing.Size(262, 158);
            this.pmCardMenu.Opening += new System.ComponentModel.CancelEventHandler(this.pmCardMenu_Opening);
            // 
            // tsChangePin
            // 
            this.tsChangePin.Name = "tsChangePin";
            this.tsChangePin.Size = new System.Drawing.Size(261, 22);
            this.tsChangePin.Text = "zmień PIN";
            this.tsChangePin.Click += new System.EventHandler(this.tsChangePin_Click);
            // 
            // tsResetPin
            // 
            this.tsResetPin.Name = "tsResetPin";
            this.tsResetPin.Size = new System.Drawing.Size(261, 22);
            this.tsResetPin.Text = "resetuj PIN";
            this.tsResetPin.Click += new System.EventHandler(this.tsResetPin_Click);
            // 
            // tsChangePuk
            // 
            this.tsChangePuk.Name = "tsChangePuk";
            this.tsChangePuk.Size = new System.Drawing.Size(261, 22);
            this.tsChangePuk.Text = "zmień PUK";
            this.tsChangePuk.Click += new System.EventHandler(this.tsChangePuk_Click);
            // 
            // tsInitCard
            // 
            this.tsInitCard.Name = "tsInitCard";
            this.tsInitCard.Size = new System.Drawing.Size(261, 22);
            this.tsInitCard.Text = "inicjalizuj";
            this.tsInitCard.Click += new System.EventHandler(this.tsInitCard_Click);
            // 
            // tsImportCert
            // 
            this.tsImportCert.Name = "tsImportCert";
            this.tsImportCert.Size = new System.Drawing.Size(261, 22);
            this.tsImportCert.Text = "zapisz certyfikat";
            this.tsImportCert.Click += new System.EventHandler(this.tsImportCert_Click);
            // 
            // tsGenPKCS10
            // 
            this.tsGenPKCS10.Name = "tsGenPKCS10";
            this.tsGenPKCS10.Size = new System.Drawing.Size(261, 22);
            this.tsGenPKCS10.Text = "generuj zgłoszenie certyfikacyjne";
            this.tsGenPKCS10.Click += new System.EventHandler(this.tsGenPKCS10_Click);
            // 
            // tsDeletePKCS10
            // 
            this.tsDeletePKCS10.Name = "tsDeletePKCS10";
            this.tsDeletePKCS10.Size = new System.Drawing.Size(261, 22);
            this.tsDeletePKCS10.Text = "usuń stare zgłoszenia certyfikacyjne";
            this.tsDeletePKCS10.Click += new System.EventHandler(this.tsDeletePKCS10_Click);
            // 
            // lRightClickInfo
            // 
            this.lRightClickInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lRightClickInfo.Location = new System.Drawing.Point(9, 278);
            this.lRightClickInfo.Name = "lRightClickInfo";
            this.lRightClickInfo.Size = new System.Drawing.Size(555, 13);
            this.lRightClickInfo.TabIndex = 2;
            this.lRightClickInfo.Text = "Kilknik prawy klawisz aby wyświetlić menu zarządzania kartą";
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lTitle.Location = new System.Drawing.Point(12, 9);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(56, 13);
            this.lTitle.TabIndex = 3;
            this.lTitle.Text = "lista kart";
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(14, 26);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(553, 2);
            this.lSeparator1.TabIndex = 5;
            // 
            // lSeparator2
            // 
            this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator2.Location = new System.Drawing.Point(11, 300);
            this.lSeparator2.Name = "lSeparator2";
            this.lSeparator2.Size = new System.Drawing.Size(553, 2);
            this.lSeparator2.TabIndex = 6;
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Location = new System.Drawing.Point(489, 306);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 7;
            this.bClose.Text = "button1";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // CardListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 341);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.lSeparator2);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.lRightClickInfo);
            this.Controls.Add(this.lbCardList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 270);
            this.Name = "CardListForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CardList";
            this.ResizeEnd += new System.EventHandler(this.CardListForm_ResizeEnd);
            this.pmCardMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
