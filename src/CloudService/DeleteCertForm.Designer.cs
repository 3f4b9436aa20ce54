namespace CloudService
{
    partial class DeleteCertForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteCertForm));
            this.tCardNo = new System.Windows.Forms.TextBox();
            this.lCardNo = new System.Windows.Forms.Label();
            this.tPublicKey = new System.Windows.Forms.TextBox();
            this.lPublicKey = new System.Windows.Forms.Label();
            this.tValidity = new System.Windows.Forms.TextBox();
            this.lValidity = new System.Windows.Forms.Label();
            this.tIssuer = new System.Windows.Forms.TextBox();
            this.lIssuer = new System.Windows.Forms.Label();
            this.tOwner = new System.Windows.Forms.TextBox();
            this.lOwner = new System.Windows.Forms.Label();
            this.lCertData = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.LTitle = new System.Windows.Forms.Label();
            this.pWarning = new System.Windows.Forms.PictureBox();
            this.lWarning = new System.Windows.Forms.Label();
            this.lPin = new System.Windows.Forms.Label();
            this.tPin = new System.Windows.Forms.TextBox();
            this.ltOwner = new System.Windows.Forms.Label();
            this.ltIssuer = new System.Windows.Forms.Label();
            this.ltValidity = new System.Windows.Forms.Label();
            this.ltPublicKey = new System.Windows.Forms.Label();
            this.ltCardNo = new System.Windows.Forms.Label();
            this.lPinLocked = new System.Windows.Forms.Label();
            this.ltCertType = new System.Windows.Forms.Label();
            this.tCertType = new System.Windows.Forms.TextBox();
            this.lCertType = new System.Windows.Forms.Label();
            this.ltCertSerialNo = new System.Windows.Forms.Label();
            this.tCertSerialNo = new System.Windows.Forms.TextBox();
            this.lCertSerialNo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // tCardNo
            // 
            this.tCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tCardNo.Enabled = false;
            this.tCardNo.Location = new System.Drawing.Point(193, 406);
            this.tCardNo.Name = "tCardNo";
            this.tCardNo.ReadOnly = true;
            this.tCardNo.Size = new System.Drawing.Size(322, 20);
            this.tCardNo.TabIndex = 60;
            // 
            // lCardNo
            // 
            this.lCardNo.AutoSize = true;
            this.lCardNo.Location = new System.Drawing.Point(24, 409);
            this.lCardNo.Name = "lCardNo";
            this.lCardNo.Size = new System.Drawing.Size(65, 13);
            this.lCardNo.TabIndex = 71;
            this.lCardNo.Text = "numer karty:";
            // 
            // tPublicKey
            // 
            this.tPublicKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tPublicKey.Enabled = false;
            this.tPublicKey.Location = new System.Drawing.Point(193, 375);
            this.tPublicKey.Name = "tPublicKey";
            this.tPublicKey.ReadOnly = true;
            this.tPublicKey.Size = new System.Drawing.Size(322, 20);
            this.tPublicKey.TabIndex = 59;
            // 
            // lPublicKey
            // 
            this.lPublicKey.AutoSize = true;
            this.lPublicKey.Location = new System.Drawing.Point(24, 378);
            this.lPublicKey.Name = "lPublicKey";
            this.lPublicKey.Size = new System.Drawing.Size(82, 13);
            this.lPublicKey.TabIndex = 70;
            this.lPublicKey.Text = "klucz publiczny:";
            // 
            // tValidity
            // 
            this.tValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tValidity.Enabled = false;
            this.tValidity.Location = new System.Drawing.Point(193, 346);
            this.tValidity.Name = "tValidity";
            this.tValidity.ReadOnly = true;
            this.tValidity.Size = new System.Drawing.Size(322, 20);
            this.tValidity.TabIndex = 58;
            // 
            // lValidity
            // 
            this.lValidity.AutoSize = true;
            this.lValidity.Location = new System.Drawing.Point(24, 349);
            this.lValidity.Name = "lValidity";
            this.lValidity.Size = new System.Drawing.Size(83, 13);
            this.lValidity.TabIndex = 69;
            this.lValidity.Text = "okres ważności:";
            // 
            // tIssuer
            // 
            this.tIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tIssuer.Enabled = false;
            this.tIssuer.Location = new System.Drawing.Point(193, 318);
            this.tIssuer.Name = "tIssuer";
            this.tIssuer.ReadOnly = true;
            this.tIssuer.Size = new System.Drawing.Size(322, 20);
            this.tIssuer.TabIndex = 57;
            // 
            // lIssuer
            // 
            this.lIssuer.AutoSize = true;
            this.lIssuer.Location = new System.Drawing.Point(24, 321);
            this.lIssuer.Name = "lIssuer";
            this.lIssuer.Size = new System.Drawing.Size(57, 13);
            this.lIssuer.TabIndex = 68;
            this.lIssuer.Text = "wystawca:";
            // 
            // tOwner
            // 
            this.tOwner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tOwner.Enabled = false;
            this.tOwner.Location = new System.Drawing.Point(193, 234);
            this.tOwner.Name = "tOwner";
            this.tOwner.ReadOnly = true;
            this.tOwner.Size = new System.Drawing.Size(322, 20);
            this.tOwner.TabIndex = 56;
            // 
            // lOwner
            // 
            this.lOwner.AutoSize = true;
            this.lOwner.Location = new System.Drawing.Point(24, 237);
            this.lOwner.Name = "lOwner";
            this.lOwner.Size = new System.Drawing.Size(57, 13);
            this.lOwner.TabIndex = 67;
            this.lOwner.Text = "właściciel:";
            // 
            // lCertData
            // 
            this.lCertData.AutoSize = true;
            this.lCertData.Location = new System.Drawing.Point(11, 209);
            this.lCertData.Name = "lCertData";
            this.lCertData.Size = new System.Drawing.Size(86, 13);
            this.lCertData.TabIndex = 66;
            this.lCertData.Text = "dane certyfikatu:";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(14, 491);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(501, 2);
            this.label1.TabIndex = 65;
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(15, 28);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(503, 2);
            this.lSeparator1.TabIndex = 64;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.Location = new System.Drawing.Point(440, 496);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 63;
            this.bCancel.Text = "&Anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bOk
            // 
            this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bOk.Location = new System.Drawing.Point(330, 496);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 62;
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
            this.LTitle.Size = new System.Drawing.Size(137, 15);
            this.LTitle.TabIndex = 61;
            this.LTitle.Text = "usuwanie certyfikatu";
            // 
            // pWarning
            // 
            this.pWarning.Image = global::CloudService.Properties.Resources.warning;
            this.pWarning.Location = new System.Drawing.Point(27, 63);
            this.pWarning.Name = "pWarning";
            this.pWarning.Size = new System.Drawing.Size(105, 92);
            this.pWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pWarning.TabIndex = 72;
            this.pWarning.TabStop = false;
            // 
            // lWarning
            // 
            this.lWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lWarning.ForeColor = System.Drawing.Color.Red;
            this.lWarning.Location = new System.Drawing.Point(163, 44);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(352, 143);
            this.lWarning.TabIndex = 73;
            this.lWarning.Text = "label2";
            this.lWarning.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lPin
            // 
            this.lPin.AutoSize = true;
            this.lPin.Location = new System.Drawing.Point(12, 446);
            this.lPin.Name = "lPin";
            this.lPin.Size = new System.Drawing.Size(24, 13);
            this.lPin.TabIndex = 74;
            this.lPin.Text = "pin:";
            // 
            // tPin
            // 
            this.tPin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tPin.Location = new System.Drawing.Point(193, 443);
            this.tPin.Name = "tPin";
            this.tPin.Size = new System.Drawing.Size(322, 20);
            this.tPin.TabIndex = 1;
            this.tPin.UseSystemPasswordChar = true;
            this.tPin.WordWrap = false;
            this.tPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPin_KeyPress);
            // 
            // ltOwner
            // 
            this.ltOwner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltOwner.Location = new System.Drawing.Point(198, 238);
            this.ltOwner.Name = "ltOwner";
            this.ltOwner.Size = new System.Drawing.Size(309, 13);
            this.ltOwner.TabIndex = 74;
            this.ltOwner.Text = "label2";
            // 
            // ltIssuer
            // 
            this.ltIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltIssuer.Location = new System.Drawing.Point(198, 322);
            this.ltIssuer.Name = "ltIssuer";
            this.ltIssuer.Size = new System.Drawing.Size(309, 13);
            this.ltIssuer.TabIndex = 76;
            this.ltIssuer.Text = "label2";
            // 
            // ltValidity
            // 
            this.ltValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltValidity.Location = new System.Drawing.Point(198, 350);
            this.ltValidity.Name = "ltValidity";
            this.ltValidity.Size = new System.Drawing.Size(309, 13);
            this.ltValidity.TabIndex = 77;
            this.ltValidity.Text = "label2";
            // 
            // ltPublicKey
            // 
            this.ltPublicKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltPublicKey.Location = new System.Drawing.Point(198, 379);
            this.ltPublicKey.Name = "ltPublicKey";
            this.ltPublicKey.Size = new System.Drawing.Size(309, 13);
            this.ltPublicKey.TabIndex = 78;
            this.ltPublicKey.Text = "label2";
            // 
            // ltCardNo
            // 
            this.ltCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCardNo.Location = new System.Drawing.Point(198, 410);
            this.ltCardNo.Name = "ltCardNo";
            this.ltCardNo.Size = new System.Drawing.Size(309, 13);
            this.ltCardNo.TabIndex = 79;
            this.ltCardNo.Text = "label2";
            // 
            // lPinLocked
            // 
            this.lPinLocked.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lPinLocked.AutoEllipsis = true;
            this.lPinLocked.ForeColor = System.Drawing.Color.Red;
            this.lPinLocked.Location = new System.Drawing.Point(193, 466);
            this.lPinLocked.Name = "lPinLocked";
            this.lPinLocked.Size = new System.Drawing.Size(322, 13);
            this.lPinLocked.TabIndex = 80;
            this.lPinLocked.Text = "label1";
            // 
            // ltCertType
            // 
            this.ltCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertType.Location = new System.Drawing.Point(198, 266);
            this.ltCertType.Name = "ltCertType";
            this.ltCertType.Size = new System.Drawing.Size(309, 13);
            this.ltCertType.TabIndex = 75;
            this.ltCertType.Text = "label2";
            // 
            // tCertType
            // 
            this.tCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertType.Enabled = false;
            this.tCertType.Location = new System.Drawing.Point(193, 262);
            this.tCertType.Name = "tCertType";
            this.tCertType.ReadOnly = true;
            this.tCertType.Size = new System.Drawing.Size(322, 20);
            this.tCertType.TabIndex = 81;
            // 
            // lCertType
            // 
            this.lCertType.AutoSize = true;
            this.lCertType.Location = new System.Drawing.Point(24, 265);
            this.lCertType.Name = "lCertType";
            this.lCertType.Size = new System.Drawing.Size(76, 13);
            this.lCertType.TabIndex = 82;
            this.lCertType.Text = "typ certyfikatu:";
            // 
            // ltCertSerialNo
            // 
            this.ltCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertSerialNo.Location = new System.Drawing.Point(198, 294);
            this.ltCertSerialNo.Name = "ltCertSerialNo";
            this.ltCertSerialNo.Size = new System.Drawing.Size(309, 13);
            this.ltCertSerialNo.TabIndex = 83;
            this.ltCertSerialNo.Text = "label2";
            // 
            // tCertSerialNo
            // 
            this.tCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertSerialNo.Enabled = false;
            this.tCertSerialNo.Location = new System.Drawing.Point(193, 290);
            this.tCertSerialNo.Name = "tCertSerialNo";
            this.tCertSerialNo.ReadOnly = true;
            this.tCertSerialNo.Size = new System.Drawing.Size(322, 20);
            this.tCertSerialNo.TabIndex = 84;
            // 
            // lCertSerialNo
            // 
            this.lCertSerialNo.AutoSize = true;
            this.lCertSerialNo.Location = new System.Drawing.Point(24, 293);
            this.lCertSerialNo.Name = "lCertSerialNo";
            this.lCertSerialNo.Size = new System.Drawing.Size(74, 13);
            this.lCertSerialNo.TabIndex = 85;
            this.lCertSerialNo.Text = "numer seryjny:";
            // 
            // DeleteCertForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(527, 529);
            this.Controls.Add(this.ltCertSerialNo);
            this.Controls.Add(this.tCertSerialNo);
            this.Controls.Add(this.lCertSerialNo);
            this.Controls.Add(this.ltCertType);
            this.Controls.Add(this.tCertType);
            this.Controls.Add(this.lCertType);
            this.Controls.Add(this.lPinLocked);
            this.Controls.Add(this.ltCardNo);
            this.Controls.Add(this.ltPublicKey);
            this.Controls.Add(this.ltValidity);
            this.Controls.Add(this.ltIssuer);
            this.Controls.Add(this.ltOwner);
            this.Controls.Add(this.tPin);
            this.Controls.Add(this.lPin);
            this.Controls.Add(this.lWarning);
            this.Controls.Add(this.pWarning);
            this.Controls.Add(this.tCardNo);
            this.Controls.Add(this.lCardNo);
            this.Controls.Add(this.tPublicKey);
            this.Controls.Add(this.lPublicKey);
            this.Controls.Add(this.tValidity);
            this.Controls.Add(this.lValidity);
            this.Controls.Add(this.tIssuer);
            this.Controls.Add(this.lIssuer);
            this.Controls.Add(this.tOwner);
            this.Controls.Add(this.lOwner);
            this.Controls.Add(this.lCertData);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.LTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteCertForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DeleteCertForm";
            ((System.ComponentModel.ISupportInitialize)(this.pWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox tCardNo;
        private System.Windows.Forms.Label lCardNo;
        private System.Windows.Forms.TextBox tPublicKey;
        private System.Windows.Forms.Label lPublicKey;
        private System.Windows.Forms.TextBox tValidity;
        private System.Windows.Forms.Label lValidity;
        private System.Windows.Forms.TextBox tIssuer;
        private System.Windows.Forms.Label lIssuer;
        private System.Windows.Forms.TextBox tOwner;
        private System.Windows.Forms.Label lOwner;
        private System.Windows.Forms.Label lCertData;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lSeparator1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Label LTitle;
        private System.Windows.Forms.PictureBox pWarning;
        private System.Windows.Forms.Label lWarning;
        private System.Windows.Forms.Label lPin;
        private System.Windows.Forms.TextBox tPin;
        private System.Windows.Forms.Label ltOwner;
        private System.Windows.Forms.Label ltIssuer;
        private System.Windows.Forms.Label ltValidity;
        private System.Windows.Forms.Label ltPublicKey;
        private System.Windows.Forms.Label ltCardNo;
        private System.Windows.Forms.Label lPinLocked;
        private System.Windows.Forms.Label ltCertType;
        private System.Windows.Forms.TextBox tCertType;
        private System.Windows.Forms.Label lCertType;
        private System.Windows.Forms.Label ltCertSerialNo;
        private System.Windows.Forms.TextBox tCertSerialNo;
        private System.Windows.Forms.Label lCertSerialNo;
    }
}
