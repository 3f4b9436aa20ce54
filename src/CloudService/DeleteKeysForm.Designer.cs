namespace CloudService {
    partial class DeleteKeysForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteKeysForm));
            this.lNoKeysToDelete = new System.Windows.Forms.Label();
            this.cbCardList = new System.Windows.Forms.ComboBox();
            this.lCardNo = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.lWarning = new System.Windows.Forms.Label();
            this.pWarning = new System.Windows.Forms.PictureBox();
            this.lKeysCountText = new System.Windows.Forms.Label();
            this.tPin = new System.Windows.Forms.TextBox();
            this.lPin = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.lPinLocked = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // lNoKeysToDelete
            // 
            this.lNoKeysToDelete.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lNoKeysToDelete.AutoEllipsis = true;
            this.lNoKeysToDelete.ForeColor = System.Drawing.Color.Red;
            this.lNoKeysToDelete.Location = new System.Drawing.Point(9, 91);
            this.lNoKeysToDelete.Name = "lNoKeysToDelete";
            this.lNoKeysToDelete.Size = new System.Drawing.Size(437, 13);
            this.lNoKeysToDelete.TabIndex = 34;
            this.lNoKeysToDelete.Text = "label1";
            // 
            // cbCardList
            // 
            this.cbCardList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCardList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCardList.FormattingEnabled = true;
            this.cbCardList.Location = new System.Drawing.Point(13, 67);
            this.cbCardList.Name = "cbCardList";
            this.cbCardList.Size = new System.Drawing.Size(438, 21);
            this.cbCardList.TabIndex = 30;
            this.cbCardList.SelectedIndexChanged += new System.EventHandler(this.cbCardList_SelectedIndexChanged);
            // 
            // lCardNo
            // 
            this.lCardNo.AutoSize = true;
            this.lCardNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lCardNo.Location = new System.Drawing.Point(10, 38);
            this.lCardNo.Name = "lCardNo";
            this.lCardNo.Size = new System.Drawing.Size(41, 15);
            this.lCardNo.TabIndex = 33;
            this.lCardNo.Text = "label1";
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(13, 31);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(435, 2);
            this.lSeparator1.TabIndex = 32;
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lTitle.Location = new System.Drawing.Point(12, 9);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(211, 13);
            this.lTitle.TabIndex = 31;
            this.lTitle.Text = "usuwanie zgłoszeń certyfikacyjnych";
            // 
            // lWarning
            // 
            this.lWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lWarning.ForeColor = System.Drawing.Color.Red;
            this.lWarning.Location = new System.Drawing.Point(124, 117);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(327, 92);
            this.lWarning.TabIndex = 75;
            this.lWarning.Text = "label2";
            this.lWarning.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pWarning
            // 
            this.pWarning.Image = global::CloudService.Properties.Resources.warning;
            this.pWarning.Location = new System.Drawing.Point(12, 117);
            this.pWarning.Name = "pWarning";
            this.pWarning.Size = new System.Drawing.Size(105, 92);
            this.pWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pWarning.TabIndex = 74;
            this.pWarning.TabStop = false;
            // 
            // lKeysCountText
            // 
            this.lKeysCountText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lKeysCountText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lKeysCountText.Location = new System.Drawing.Point(10, 222);
            this.lKeysCountText.Name = "lKeysCountText";
            this.lKeysCountText.Size = new System.Drawing.Size(437, 13);
            this.lKeysCountText.TabIndex = 76;
            this.lKeysCountText.Text = "label1";
            // 
            // tPin
            // 
            this.tPin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tPin.Location = new System.Drawing.Point(135, 251);
            this.tPin.Name = "tPin";
            this.tPin.Size = new System.Drawing.Size(313, 20);
            this.tPin.TabIndex = 77;
            this.tPin.UseSystemPasswordChar = true;
            this.tPin.WordWrap = false;
            this.tPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPin_KeyPress);
            // 
            // lPin
            // 
            this.lPin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lPin.AutoSize = true;
            this.lPin.Location = new System.Drawing.Point(11, 254);
            this.lPin.Name = "lPin";
            this.lPin.Size = new System.Drawing.Size(24, 13);
            this.lPin.TabIndex = 81;
            this.lPin.Text = "pin:";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(13, 302);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(437, 2);
            this.label1.TabIndex = 80;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.Location = new System.Drawing.Point(372, 307);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 79;
            this.bCancel.Text = "Anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bOk
            // 
            this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOk.Location = new System.Drawing.Point(260, 307);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 78;
            this.bOk.Text = "Ok";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // lPinLocked
            // 
            this.lPinLocked.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lPinLocked.AutoEllipsis = true;
            this.lPinLocked.ForeColor = System.Drawing.Color.Red;
            this.lPinLocked.Location = new System.Drawing.Point(133, 274);
            this.lPinLocked.Name = "lPinLocked";
            this.lPinLocked.Size = new System.Drawing.Size(315, 13);
            this.lPinLocked.TabIndex = 82;
            this.lPinLocked.Text = "label1";
            // 
            // DeleteKeysForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(461, 342);
            this.Controls.Add(this.lPinLocked);
            this.Controls.Add(this.tPin);
            this.Controls.Add(this.lPin);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.lKeysCountText);
            this.Controls.Add(this.lWarning);
            this.Controls.Add(this.pWarning);
            this.Controls.Add(this.lNoKeysToDelete);
            this.Controls.Add(this.cbCardList);
            this.Controls.Add(this.lCardNo);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteKeysForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DeleteKeysForm";
            this.Shown += new System.EventHandler(this.DeleteKeysForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lNoKeysToDelete;
        private System.Windows.Forms.ComboBox cbCardList;
        private System.Windows.Forms.Label lCardNo;
        private System.Windows.Forms.Label lSeparator1;
        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lWarning;
        private System.Windows.Forms.PictureBox pWarning;
        private System.Windows.Forms.Label lKeysCountText;
        private System.Windows.Forms.TextBox tPin;
        private System.Windows.Forms.Label lPin;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Label lPinLocked;
    }
}
