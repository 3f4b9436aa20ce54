namespace CloudService
{
    partial class GeneratePKCS10Form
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneratePKCS10Form));
            this.lTitle = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lCardNo = new System.Windows.Forms.Label();
            this.cbCardList = new System.Windows.Forms.ComboBox();
            this.lCommonName = new System.Windows.Forms.Label();
            this.tCommonName = new System.Windows.Forms.TextBox();
            this.lOrganization = new System.Windows.Forms.Label();
            this.tOrganization = new System.Windows.Forms.TextBox();
            this.lCountry = new System.Windows.Forms.Label();
            this.tCountry = new System.Windows.Forms.TextBox();
            this.lEmail = new System.Windows.Forms.Label();
            this.tEmail = new System.Windows.Forms.TextBox();
            this.lFile = new System.Windows.Forms.Label();
            this.tFile = new System.Windows.Forms.TextBox();
            this.bBrowse = new System.Windows.Forms.Button();
            this.lPin = new System.Windows.Forms.Label();
            this.tPin = new System.Windows.Forms.TextBox();
            this.lPinLocked = new System.Windows.Forms.Label();
            this.lCardMemoryFull = new System.Windows.Forms.Label();
            this.lFieldRequired = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.sfdSaveReq = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lTitle.Location = new System.Drawing.Point(12, 9);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(60, 13);
            this.lTitle.TabIndex = 0;
            // 
            // lSeparator1
            // 
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(13, 31);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(435, 2);
            this.lSeparator1.TabIndex = 1;
            // 
            // lCardNo
            // 
            this.lCardNo.AutoSize = true;
            this.lCardNo.Location = new System.Drawing.Point(11, 46);
            this.lCardNo.Name = "lCardNo";
            this.lCardNo.Size = new System.Drawing.Size(60, 13);
            this.lCardNo.TabIndex = 2;
            // 
            // cbCardList
            // 
            this.cbCardList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCardList.Location = new System.Drawing.Point(155, 43);
            this.cbCardList.Name = "cbCardList";
            this.cbCardList.Size = new System.Drawing.Size(293, 21);
            this.cbCardList.TabIndex = 3;
            this.cbCardList.SelectedIndexChanged += new System.EventHandler(this.cbCardList_SelectedIndexChanged);
            // 
            // lCommonName
            // 
            this.lCommonName.AutoSize = true;
            this.lCommonName.Location = new System.Drawing.Point(11, 76);
            this.lCommonName.Name = "lCommonName";
            this.lCommonName.Size = new System.Drawing.Size(60, 13);
            this.lCommonName.TabIndex = 4;
            // 
            // tCommonName
            // 
            this.tCommonName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tCommonName.Location = new System.Drawing.Point(155, 73);
            this.tCommonName.Name = "tCommonName";
            this.tCommonName.Size = new System.Drawing.Size(293, 20);
            this.tCommonName.TabIndex = 5;
            // 
            // lOrganization
            // 
            this.lOrganization.AutoSize = true;
            this.lOrganization.Location = new System.Drawing.Point(11, 102);
            this.lOrganization.Name = "lOrganization";
            this.lOrganization.Size = new System.Drawing.Size(60, 13);
            this.lOrganization.TabIndex = 6;
            // 
            // tOrganization
            // 
            this.tOrganization.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tOrganization.Location = new System.Drawing.Point(155, 99);
            this.tOrganization.Name = "tOrganization";
            this.tOrganization.Size = new System.Drawing.Size(293, 20);
            this.tOrganization.TabIndex = 7;
            // 
            // lCountry
            // 
            this.lCountry.AutoSize = true;
            this.lCountry.Location = new System.Drawing.Point(11, 128);
            this.lCountry.Name = "lCountry";
            this.lCountry.Size = new System.Drawing.Size(60, 13);
            this.lCountry.TabIndex = 8;
            // 
            // tCountry
            // 
            this.tCountry.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tCountry.MaxLength = 2;
            this.tCountry.Location = new System.Drawing.Point(155, 125);
            this.tCountry.Name = "tCountry";
            this.tCountry.Size = new System.Drawing.Size(40, 20);
            this.tCountry.TabIndex = 9;
            // 
            // lEmail
            // 
            this.lEmail.AutoSize = true;
            this.lEmail.Location = new System.Drawing.Point(11, 154);
            this.lEmail.Name = "lEmail";
            this.lEmail.Size = new System.Drawing.Size(60, 13);
            this.lEmail.TabIndex = 10;
            // 
            // tEmail
            // 
            this.tEmail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tEmail.Location = new System.Drawing.Point(155, 151);
            this.tEmail.Name = "tEmail";
            this.tEmail.Size = new System.Drawing.Size(293, 20);
            this.tEmail.TabIndex = 11;
            // 
            // lFile
            // 
            this.lFile.AutoSize = true;
            this.lFile.Location = new System.Drawing.Point(11, 180);
            this.lFile.Name = "lFile";
            this.lFile.Size = new System.Drawing.Size(60, 13);
            this.lFile.TabIndex = 12;
            // 
            // tFile
            // 
            this.tFile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tFile.Location = new System.Drawing.Point(155, 177);
            this.tFile.Name = "tFile";
            this.tFile.Size = new System.Drawing.Size(212, 20);
            this.tFile.TabIndex = 13;
            // 
            // bBrowse
            // 
            this.bBrowse.Location = new System.Drawing.Point(373, 176);
            this.bBrowse.Name = "bBrowse";
            this.bBrowse.Size = new System.Drawing.Size(75, 23);
            this.bBrowse.TabIndex = 14;
            this.bBrowse.UseVisualStyleBackColor = true;
            this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
            // 
            // lPin
            // 
            this.lPin.AutoSize = true;
            this.lPin.Location = new System.Drawing.Point(11, 206);
            this.lPin.Name = "lPin";
            this.lPin.Size = new System.Drawing.Size(60, 13);
            this.lPin.TabIndex = 15;
            // 
            // tPin
            // 
            this.tPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tPin.UseSystemPasswordChar = true;
            this.tPin.Location = new System.Drawing.Point(155, 203);
            this.tPin.Name = "tPin";
            this.tPin.Size = new System.Drawing.Size(293, 20);
            this.tPin.TabIndex = 16;
            this.tPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPin_KeyPress);
            // 
            // lPinLocked
            // 
            this.lPinLocked.Location = new System.Drawing.Point(153, 226);
            this.lPinLocked.Name = "lPinLocked";
            this.lPinLocked.Size = new System.Drawing.Size(295, 13);
            this.lPinLocked.TabIndex = 17;
            // 
            // lCardMemoryFull
            // 
            this.lCardMemoryFull.ForeColor = System.Drawing.Color.Red;
            this.lCardMemoryFull.Location = new System.Drawing.Point(11, 244);
            this.lCardMemoryFull.Name = "lCardMemoryFull";
            this.lCardMemoryFull.Size = new System.Drawing.Size(437, 13);
            this.lCardMemoryFull.TabIndex = 18;
            // 
            // lFieldRequired
            // 
            this.lFieldRequired.AutoSize = true;
            this.lFieldRequired.Location = new System.Drawing.Point(11, 262);
            this.lFieldRequired.Name = "lFieldRequired";
            this.lFieldRequired.Size = new System.Drawing.Size(60, 13);
            this.lFieldRequired.TabIndex = 19;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(13, 282);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(435, 2);
            this.label1.TabIndex = 20;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(260, 289);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 21;
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(372, 289);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 22;
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // sfdSaveReq
            // 
            this.sfdSaveReq.DefaultExt = "pem";
            this.sfdSaveReq.Filter = "*.pem|*.pem|*.csr|*.csr";
            // 
            // GeneratePKCS10Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(461, 324);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lCardNo);
            this.Controls.Add(this.cbCardList);
            this.Controls.Add(this.lCommonName);
            this.Controls.Add(this.tCommonName);
            this.Controls.Add(this.lOrganization);
            this.Controls.Add(this.tOrganization);
            this.Controls.Add(this.lCountry);
            this.Controls.Add(this.tCountry);
            this.Controls.Add(this.lEmail);
            this.Controls.Add(this.tEmail);
            this.Controls.Add(this.lFile);
            this.Controls.Add(this.tFile);
            this.Controls.Add(this.bBrowse);
            this.Controls.Add(this.lPin);
            this.Controls.Add(this.tPin);
            this.Controls.Add(this.lPinLocked);
            this.Controls.Add(this.lCardMemoryFull);
            this.Controls.Add(this.lFieldRequired);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GeneratePKCS10Form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GeneratePKCS10Form";
            this.Shown += new System.EventHandler(this.GeneratePKCS10Form_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lSeparator1;
        private System.Windows.Forms.Label lCardNo;
        private System.Windows.Forms.ComboBox cbCardList;
        private System.Windows.Forms.Label lCommonName;
        private System.Windows.Forms.TextBox tCommonName;
        private System.Windows.Forms.Label lOrganization;
        private System.Windows.Forms.TextBox tOrganization;
        private System.Windows.Forms.Label lCountry;
        private System.Windows.Forms.TextBox tCountry;
        private System.Windows.Forms.Label lEmail;
        private System.Windows.Forms.TextBox tEmail;
        private System.Windows.Forms.Label lFile;
        private System.Windows.Forms.TextBox tFile;
        private System.Windows.Forms.Button bBrowse;
        private System.Windows.Forms.Label lPin;
        private System.Windows.Forms.TextBox tPin;
        private System.Windows.Forms.Label lPinLocked;
        private System.Windows.Forms.Label lCardMemoryFull;
        private System.Windows.Forms.Label lFieldRequired;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.SaveFileDialog sfdSaveReq;
    }
}
