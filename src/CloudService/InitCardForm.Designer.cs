namespace CloudService
{
    partial class InitCardForm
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
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitCardForm));
          this.LTitle = new System.Windows.Forms.Label();
          this.lPinLenInfo = new System.Windows.Forms.Label();
          this.lPuk = new System.Windows.Forms.Label();
          this.tPuk = new System.Windows.Forms.TextBox();
          this.lPukConf = new System.Windows.Forms.Label();
          this.tPukConf = new System.Windows.Forms.TextBox();
          this.lPin = new System.Windows.Forms.Label();
          this.tPin = new System.Windows.Forms.TextBox();
          this.lPinConf = new System.Windows.Forms.Label();
          this.tPinConf = new System.Windows.Forms.TextBox();
          this.bOk = new System.Windows.Forms.Button();
          this.bCancel = new System.Windows.Forms.Button();
          this.lCardNo = new System.Windows.Forms.Label();
          this.cbCardList = new System.Windows.Forms.ComboBox();
          this.lSeparator1 = new System.Windows.Forms.Label();
          this.label1 = new System.Windows.Forms.Label();
          this.SuspendLayout();
          // 
          // LTitle
          // 
          this.LTitle.AutoSize = true;
          this.LTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
          this.LTitle.Location = new System.Drawing.Point(13, 8);
          this.LTitle.Name = "LTitle";
          this.LTitle.Size = new System.Drawing.Size(118, 15);
          this.LTitle.TabIndex = 0;
          this.LTitle.Text = "Inicjalizacja karty";
          // 
          // lPinLenInfo
          // 
          this.lPinLenInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.lPinLenInfo.Location = new System.Drawing.Point(128, 105);
          this.lPinLenInfo.Name = "lPinLenInfo";
          this.lPinLenInfo.Size = new System.Drawing.Size(299, 13);
          this.lPinLenInfo.TabIndex = 1;
          this.lPinLenInfo.Text = "Nowy PIN i PUK muszą mieć od 6 do 16 znaków";
          // 
          // lPuk
          // 
          this.lPuk.AutoSize = true;
          this.lPuk.Location = new System.Drawing.Point(12, 124);
          this.lPuk.Name = "lPuk";
          this.lPuk.Size = new System.Drawing.Size(62, 13);
          this.lPuk.TabIndex = 2;
          this.lPuk.Text = "Nowy PUK:";
          // 
          // tPuk
          // 
          this.tPuk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.tPuk.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.tPuk.Location = new System.Drawing.Point(131, 121);
          this.tPuk.Name = "tPuk";
          this.tPuk.Size = new System.Drawing.Size(297, 20);
          this.tPuk.TabIndex = 3;
          this.tPuk.UseSystemPasswordChar = true;
          this.tPuk.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPuk_KeyPress);
          // 
          // lPukConf
          // 
          this.lPukConf.AutoSize = true;
          this.lPukConf.Location = new System.Drawing.Point(12, 150);
          this.lPukConf.Name = "lPukConf";
          this.lPukConf.Size = new System.Drawing.Size(109, 13);
          this.lPukConf.TabIndex = 4;
          this.lPukConf.Text = "Potwierdź nowy PUK:";
          // 
          // tPukConf
          // 
          this.tPukConf.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.tPukConf.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.tPukConf.Location = new System.Drawing.Point(131, 147);
          this.tPukConf.Name = "tPukConf";
          this.tPukConf.Size = new System.Drawing.Size(297, 20);
          this.tPukConf.TabIndex = 5;
          this.tPukConf.UseSystemPasswordChar = true;
          this.tPukConf.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPukConf_KeyPress);
          // 
          // lPin
          // 
          this.lPin.AutoSize = true;
          this.lPin.Location = new System.Drawing.Point(12, 187);
          this.lPin.Name = "lPin";
          this.lPin.Size = new System.Drawing.Size(58, 13);
          this.lPin.TabIndex = 6;
          this.lPin.Text = "Nowy PIN:";
          // 
          // tPin
          // 
          this.tPin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.tPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.tPin.Location = new System.Drawing.Point(131, 184);
          this.tPin.Name = "tPin";
          this.tPin.Size = new System.Drawing.Size(297, 20);
          this.tPin.TabIndex = 7;
          this.tPin.UseSystemPasswordChar = true;
          this.tPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPin_KeyPress);
          // 
          // lPinConf
          // 
          this.lPinConf.AutoSize = true;
          this.lPinConf.Location = new System.Drawing.Point(12, 213);
          this.lPinConf.Name = "lPinConf";
          this.lPinConf.Size = new System.Drawing.Size(105, 13);
          this.lPinConf.TabIndex = 8;
          this.lPinConf.Text = "Potwierdź nowy PIN:";
          // 
          // tPinConf
          // 
          this.tPinConf.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.tPinConf.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.tPinConf.Location = new System.Drawing.Point(131, 210);
          this.tPinConf.Name = "tPinConf";
          this.tPinConf.Size = new System.Drawing.Size(297, 20);
          this.tPinConf.TabIndex = 9;
          this.tPinConf.UseSystemPasswordChar = true;
          this.tPinConf.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPinConf_KeyPress);
          // 
          // bOk
          // 
          this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.bOk.Location = new System.Drawing.Point(242, 247);
          this.bOk.Name = "bOk";
          this.bOk.Size = new System.Drawing.Size(75, 23);
          this.bOk.TabIndex = 10;
          this.bOk.Text = "&Ok";
          this.bOk.UseVisualStyleBackColor = true;
          this.bOk.Click += new System.EventHandler(this.bOk_Click);
          // 
          // bCancel
          // 
          this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.bCancel.Location = new System.Drawing.Point(352, 247);
          this.bCancel.Name = "bCancel";
          this.bCancel.Size = new System.Drawing.Size(75, 23);
          this.bCancel.TabIndex = 11;
          this.bCancel.Text = "&Anuluj";
          this.bCancel.UseVisualStyleBackColor = true;
          this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
          // 
          // lCardNo
          // 
          this.lCardNo.AutoSize = true;
          this.lCardNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
          this.lCardNo.Location = new System.Drawing.Point(14, 42);
          this.lCardNo.Name = "lCardNo";
          this.lCardNo.Size = new System.Drawing.Size(41, 15);
          this.lCardNo.TabIndex = 12;
          this.lCardNo.Text = "label1";
          // 
          // cbCardList
          // 
          this.cbCardList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.cbCardList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
          this.cbCardList.FormattingEnabled = true;
          this.cbCardList.Location = new System.Drawing.Point(17, 71);
          this.cbCardList.Name = "cbCardList";
          this.cbCardList.Size = new System.Drawing.Size(410, 21);
          this.cbCardList.TabIndex = 2;
          this.cbCardList.SelectedIndexChanged += new System.EventHandler(this.cbCardList_SelectedIndexChanged);
          // 
          // lSeparator1
          // 
          this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
          this.lSeparator1.Location = new System.Drawing.Point(16, 32);
          this.lSeparator1.Name = "lSeparator1";
          this.lSeparator1.Size = new System.Drawing.Size(413, 2);
          this.lSeparator1.TabIndex = 13;
          // 
          // label1
          // 
          this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
          this.label1.Location = new System.Drawing.Point(16, 242);
          this.label1.Name = "label1";
          this.label1.Size = new System.Drawing.Size(413, 2);
          this.label1.TabIndex = 14;
          // 
          // InitCardForm
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(446, 284);
          this.Controls.Add(this.label1);
          this.Controls.Add(this.lSeparator1);
          this.Controls.Add(this.cbCardList);
          this.Controls.Add(this.lCardNo);
          this.Controls.Add(this.bCancel);
          this.Controls.Add(this.bOk);
          this.Controls.Add(this.tPinConf);
          this.Controls.Add(this.lPinConf);
          this.Controls.Add(this.tPin);
          this.Controls.Add(this.lPin);
          this.Controls.Add(this.tPukConf);
          this.Controls.Add(this.lPukConf);
          this.Controls.Add(this.tPuk);
          this.Controls.Add(this.lPuk);
          this.Controls.Add(this.lPinLenInfo);
          this.Controls.Add(this.LTitle);
          this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
          this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
          this.MaximizeBox = false;
          this.MinimizeBox = false;
          this.Name = "InitCardForm";
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
          this.Text = "CloudCard Connector";
          this.Shown += new System.EventHandler(this.initCardForm_Shown);
          this.ResumeLayout(false);
          this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label LTitle;
        private System.Windows.Forms.Label lPinLenInfo;
        private System.Windows.Forms.Label lPuk;
        private System.Windows.Forms.TextBox tPuk;
        private System.Windows.Forms.Label lPukConf;
        private System.Windows.Forms.TextBox tPukConf;
        private System.Windows.Forms.Label lPin;
        private System.Windows.Forms.TextBox tPin;
        private System.Windows.Forms.Label lPinConf;
        private System.Windows.Forms.TextBox tPinConf;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lCardNo;
        private System.Windows.Forms.ComboBox cbCardList;
        private System.Windows.Forms.Label lSeparator1;
        private System.Windows.Forms.Label label1;
    }
}
