namespace CloudService
{
    partial class StoreCertForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StoreCertForm));
            this.ltCertSeparator1 = new System.Windows.Forms.Label();
            this.lCardSeparator1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.LTitle = new System.Windows.Forms.Label();
            this.bBrowse = new System.Windows.Forms.Button();
            this.lCertData = new System.Windows.Forms.Label();
            this.lCertOwner = new System.Windows.Forms.Label();
            this.tCertOwner = new System.Windows.Forms.TextBox();
            this.lCertIssuer = new System.Windows.Forms.Label();
            this.tCertIssuer = new System.Windows.Forms.TextBox();
            this.lCertValidity = new System.Windows.Forms.Label();
            this.tCertValidity = new System.Windows.Forms.TextBox();
            this.lCertPublicKey = new System.Windows.Forms.Label();
            this.tCertPublicKey = new System.Windows.Forms.TextBox();
            this.lDestCardNo = new System.Windows.Forms.Label();
            this.tDestCardNo = new System.Windows.Forms.TextBox();
            this.ofdBrowseCert = new System.Windows.Forms.OpenFileDialog();
            this.ltOwner = new System.Windows.Forms.Label();
            this.ltIssuer = new System.Windows.Forms.Label();
            this.ltValidity = new System.Windows.Forms.Label();
            this.ltPublicKey = new System.Windows.Forms.Label();
            this.ltCardNo = new System.Windows.Forms.Label();
            this.ltCertType = new System.Windows.Forms.Label();
            this.tCertType = new System.Windows.Forms.TextBox();
            this.lCertType = new System.Windows.Forms.Label();
            this.ltCertSerialNo = new System.Windows.Forms.Label();
            this.tCertSerialNo = new System.Windows.Forms.TextBox();
            this.lCertSerialNo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ltCertSeparator1
            // 
            this.ltCertSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ltCertSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ltCertSeparator1.Location = new System.Drawing.Point(15, 329);
            this.ltCertSeparator1.Name = "label1";
            this.ltCertSeparator1.Size = new System.Drawing.Size(486, 2);
            this.ltCertSeparator1.TabIndex = 43;
            // 
            // lCardSeparator1
            // 
            this.lCardSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lCardSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lCardSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lCardSeparator1.Location = new System.Drawing.Point(15, 28);
            this.lCardSeparator1.Name = "lSeparator1";
            this.lCardSeparator1.Size = new System.Drawing.Size(488, 2);
            this.lCardSeparator1.TabIndex = 42;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.Location = new System.Drawing.Point(426, 334);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 39;
            this.bCancel.Text = "&Anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bOk
            // 
            this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bOk.Location = new System.Drawing.Point(316, 334);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 38;
            this.bOk.Text = "&Ok";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // LTitle
            // 
            this.LTitle.AutoSize = true;
            this.LTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LTitle.Location = new System.Drawing.Point(12, 9);
            this.LTitle.Name = "LTitle";
            this.LTitle.Size = new System.Drawing.Size(111, 15);
            this.LTitle.TabIndex = 33;
            this.LTitle.Text = "Zapis certyfikatu";
            // 
            // bBrowse
            // 
            this.bBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bBrowse.Location = new System.Drawing.Point(291, 33);
            this.bBrowse.Name = "bBrowse";
            this.bBrowse.Size = new System.Drawing.Size(210, 23);
            this.bBrowse.TabIndex = 1;
            this.bBrowse.Text = "wybierz plik z certyfikatem";
            this.bBrowse.UseVisualStyleBackColor = true;
            this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
            // 
            // lCertData
            // 
            this.lCertData.AutoSize = true;
            this.lCertData.Location = new System.Drawing.Point(12, 54);
            this.lCertData.Name = "lCertData";
            this.lCertData.Size = new System.Drawing.Size(86, 13);
            this.lCertData.TabIndex = 45;
            this.lCertData.Text = "dane certyfikatu:";
            // 
            // lOwner
            // 
            this.lCertOwner.AutoSize = true;
            this.lCertOwner.Location = new System.Drawing.Point(25, 82);
            this.lCertOwner.Name = "lOwner";
            this.lCertOwner.Size = new System.Drawing.Size(57, 13);
            this.lCertOwner.TabIndex = 46;
            this.lCertOwner.Text = "właściciel:";
            // 
            // tOwner
            // 
            this.tCertOwner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertOwner.Enabled = false;
            this.tCertOwner.Location = new System.Drawing.Point(194, 79);
            this.tCertOwner.Name = "tOwner";
            this.tCertOwner.ReadOnly = true;
            this.tCertOwner.Size = new System.Drawing.Size(307, 20);
            this.tCertOwner.TabIndex = 2;
            // 
            // lIssuer
            // 
            this.lCertIssuer.AutoSize = true;
            this.lCertIssuer.Location = new System.Drawing.Point(25, 174);
            this.lCertIssuer.Name = "lIssuer";
            this.lCertIssuer.Size = new System.Drawing.Size(57, 13);
            this.lCertIssuer.TabIndex = 48;
            this.lCertIssuer.Text = "wystawca:";
            // 
            // tIssuer
            // 
            this.tCertIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertIssuer.Enabled = false;
            this.tCertIssuer.Location = new System.Drawing.Point(194, 171);
            this.tCertIssuer.Name = "tIssuer";
            this.tCertIssuer.ReadOnly = true;
            this.tCertIssuer.Size = new System.Drawing.Size(307, 20);
            this.tCertIssuer.TabIndex = 3;
            // 
            // lValidity
            // 
            this.lCertValidity.AutoSize = true;
            this.lCertValidity.Location = new System.Drawing.Point(25, 202);
            this.lCertValidity.Name = "lValidity";
            this.lCertValidity.Size = new System.Drawing.Size(83, 13);
            this.lCertValidity.TabIndex = 50;
            this.lCertValidity.Text = "okres ważności:";
            // 
            // tValidity
            // 
            this.tCertValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertValidity.Enabled = false;
            this.tCertValidity.Location = new System.Drawing.Point(194, 199);
            this.tCertValidity.Name = "tValidity";
            this.tCertValidity.ReadOnly = true;
            this.tCertValidity.Size = new System.Drawing.Size(307, 20);
            this.tCertValidity.TabIndex = 4;
            // 
            // lPublicKey
            // 
            this.lCertPublicKey.AutoSize = true;
            this.lCertPublicKey.Location = new System.Drawing.Point(25, 231);
            this.lCertPublicKey.Name = "lPublicKey";
            this.lCertPublicKey.Size = new System.Drawing.Size(82, 13);
            this.lCertPublicKey.TabIndex = 52;
            this.lCertPublicKey.Text = "klucz publiczny:";
            // 
            // tPublicKey
            // 
            this.tCertPublicKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertPublicKey.Enabled = false;
            this.tCertPublicKey.Location = new System.Drawing.Point(194, 228);
            this.tCertPublicKey.Name = "tPublicKey";
            this.tCertPublicKey.ReadOnly = true;
            this.tCertPublicKey.Size = new System.Drawing.Size(307, 20);
            this.tCertPublicKey.TabIndex = 5;
            // 
            // lCardNo
            // 
            this.lDestCardNo.AutoSize = true;
            this.lDestCardNo.Location = new System.Drawing.Point(12, 270);
            this.lDestCardNo.Name = "lCardNo";
            this.lDestCardNo.Size = new System.Drawing.Size(242, 13);
            this.lDestCardNo.TabIndex = 54;
            this.lDestCardNo.Text = "numer karty, na którą zostanie zapisany certyfikat:";
            // 
            // tCardNo
            // 
            this.tDestCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tDestCardNo.Enabled = false;
            this.tDestCardNo.Location = new System.Drawing.Point(194, 289);
            this.tDestCardNo.Name = "tCardNo";
            this.tDestCardNo.ReadOnly = true;
            this.tDestCardNo.Size = new System.Drawing.Size(307, 20);
            this.tDestCardNo.TabIndex = 6;
            // 
            // ofdBrowseCert
            // 
            this.ofdBrowseCert.Filter = "*.cer;*.crt;*.p7b;*.pem|*.cer;*.crt;*.p7b;*.pem";
            // 
            // ltOwner
            // 
            this.ltOwner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltOwner.Location = new System.Drawing.Point(200, 83);
            this.ltOwner.Name = "ltOwner";
            this.ltOwner.Size = new System.Drawing.Size(292, 13);
            this.ltOwner.TabIndex = 54;
            // 
            // ltIssuer
            // 
            this.ltIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltIssuer.Location = new System.Drawing.Point(200, 175);
            this.ltIssuer.Name = "ltIssuer";
            this.ltIssuer.Size = new System.Drawing.Size(292, 13);
            this.ltIssuer.TabIndex = 56;
            // 
            // ltValidity
            // 
            this.ltValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltValidity.Location = new System.Drawing.Point(200, 203);
            this.ltValidity.Name = "ltValidity";
            this.ltValidity.Size = new System.Drawing.Size(292, 13);
            this.ltValidity.TabIndex = 57;
            // 
            // ltPublicKey
            // 
            this.ltPublicKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltPublicKey.Location = new System.Drawing.Point(200, 232);
            this.ltPublicKey.Name = "ltPublicKey";
            this.ltPublicKey.Size = new System.Drawing.Size(292, 13);
            this.ltPublicKey.TabIndex = 58;
            // 
            // ltCardNo
            // 
            this.ltCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCardNo.Location = new System.Drawing.Point(203, 293);
            this.ltCardNo.Name = "ltCardNo";
            this.ltCardNo.Size = new System.Drawing.Size(289, 13);
            this.ltCardNo.TabIndex = 59;
            // 
            // ltCertType
            // 
            this.ltCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertType.Location = new System.Drawing.Point(200, 113);
            this.ltCertType.Name = "ltCertType";
            this.ltCertType.Size = new System.Drawing.Size(292, 13);
            this.ltCertType.TabIndex = 55;
            // 
            // tCertType
            // 
            this.tCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertType.Enabled = false;
            this.tCertType.Location = new System.Drawing.Point(194, 109);
            this.tCertType.Name = "tCertType";
            this.tCertType.ReadOnly = true;
            this.tCertType.Size = new System.Drawing.Size(307, 20);
            this.tCertType.TabIndex = 60;
            // 
            // lCertType
            // 
            this.lCertType.AutoSize = true;
            this.lCertType.Location = new System.Drawing.Point(25, 112);
            this.lCertType.Name = "lCertType";
            this.lCertType.Size = new System.Drawing.Size(76, 13);
            this.lCertType.TabIndex = 61;
            this.lCertType.Text = "typ certyfikatu:";
            // 
            // ltCertSerialNo
            // 
            this.ltCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertSerialNo.Location = new System.Drawing.Point(200, 144);
            this.ltCertSerialNo.Name = "ltCertSerialNo";
            this.ltCertSerialNo.Size = new System.Drawing.Size(292, 13);
            this.ltCertSerialNo.TabIndex = 62;
            // 
            // tCertSerialNo
            // 
            this.tCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertSerialNo.Enabled = false;
            this.tCertSerialNo.Location = new System.Drawing.Point(194, 140);
            this.tCertSerialNo.Name = "tCertSerialNo";
            this.tCertSerialNo.ReadOnly = true;
            this.tCertSerialNo.Size = new System.Drawing.Size(307, 20);
            this.tCertSerialNo.TabIndex = 63;
            // 
            // lCertSerialNo
            // 
            this.lCertSerialNo.AutoSize = true;
            this.lCertSerialNo.Location = new System.Drawing.Point(25, 143);
            this.lCertSerialNo.Name = "lCertSerialNo";
            this.lCertSerialNo.Size = new System.Drawing.Size(74, 13);
            this.lCertSerialNo.TabIndex = 64;
            this.lCertSerialNo.Text = "numer seryjny:";
            // 
            // StoreCertForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(513, 369);
            this.Controls.Add(this.ltCertSerialNo);
            this.Controls.Add(this.tCertSerialNo);
            this.Controls.Add(this.lCertSerialNo);
            this.Controls.Add(this.ltCertType);
            this.Controls.Add(this.tCertType);
            this.Controls.Add(this.lCertType);
            this.Controls.Add(this.ltCardNo);
            this.Controls.Add(this.ltPublicKey);
            this.Controls.Add(this.ltValidity);
            this.Controls.Add(this.ltIssuer);
            this.Controls.Add(this.ltOwner);
            this.Controls.Add(this.tDestCardNo);
            this.Controls.Add(this.lDestCardNo);
            this.Controls.Add(this.tCertPublicKey);
            this.Controls.Add(this.lCertPublicKey);
            this.Controls.Add(this.tCertValidity);
            this.Controls.Add(this.lCertValidity);
            this.Controls.Add(this.tCertIssuer);
            this.Controls.Add(this.lCertIssuer);
            this.Controls.Add(this.tCertOwner);
            this.Controls.Add(this.lCertOwner);
            this.Controls.Add(this.lCertData);
            this.Controls.Add(this.bBrowse);
            this.Controls.Add(this.ltCertSeparator1);
            this.Controls.Add(this.lCardSeparator1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.LTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StoreCertForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "StoreCertForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label ltCertSeparator1;
        private System.Windows.Forms.Label lCardSeparator1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Label LTitle;
        private System.Windows.Forms.Button bBrowse;
        private System.Windows.Forms.Label lCertData;
        private System.Windows.Forms.Label lCertOwner;
        private System.Windows.Forms.TextBox tCertOwner;
        private System.Windows.Forms.Label lCertIssuer;
        private System.Windows.Forms.TextBox tCertIssuer;
        private System.Windows.Forms.Label lCertValidity;
        private System.Windows.Forms.TextBox tCertValidity;
        private System.Windows.Forms.Label lCertPublicKey;
        private System.Windows.Forms.TextBox tCertPublicKey;
        private System.Windows.Forms.Label lDestCardNo;
        private System.Windows.Forms.TextBox tDestCardNo;
        private System.Windows.Forms.OpenFileDialog ofdBrowseCert;
        private System.Windows.Forms.Label ltOwner;
        private System.Windows.Forms.Label ltIssuer;
        private System.Windows.Forms.Label ltValidity;
        private System.Windows.Forms.Label ltPublicKey;
        private System.Windows.Forms.Label ltCardNo;
        private System.Windows.Forms.Label ltCertType;
        private System.Windows.Forms.TextBox tCertType;
        private System.Windows.Forms.Label lCertType;
        private System.Windows.Forms.Label ltCertSerialNo;
        private System.Windows.Forms.TextBox tCertSerialNo;
        private System.Windows.Forms.Label lCertSerialNo;

        #endregion
    }
}
