/*
 * Shows the certificates held on the cloud cards in CloudData as an owner-drawn list and lets the
 * user open or delete one from a right-click menu. fillData turns each card's certificates into
 * CertData records. It drops those that fail to parse, expired ones when that option is on, and
 * qualified seals when seals are hidden. After the seal checkbox is toggled, it also sends seal
 * registration changes to the CSP once. MeasureItem and DrawItem lay each record out as seven text
 * rows beside a column of captions, colouring the validity row by date. A delete dialog returning
 * OK rebuilds the list, and the form closes itself once the card data is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
namespace CloudService
{
  public class CertListForm : Form
  {

    /// <summary>
    /// Mirrors the persisted setting from Config; when true, fillData drops certificates whose
    /// NotAfter has already passed.
    /// </summary>
    private bool bHideExpiredCerts;         // ukrywanie certyfikatów po dacie "ważne do"
    /// <summary>
    /// Set only by the seal checkbox handler and cleared at the end of fillData, so the CSP
    /// register/unregister calls run only in the one rebuild that follows a toggle.
    /// </summary>
    private bool bHideSealsChanged = false; // ukrywanie pieczęci

    /// <summary>
    /// Padding below the seven text lines of each item; DrawItem insets the text 3 px top and
    /// bottom and draws its divider on the last pixel row.
    /// </summary>
    private int listBoxItemHeightExtraPixels = 8;

    #region kontrolki

    private System.ComponentModel.IContainer components;
    private ContextMenuStrip pmCertMenu;
    private ToolStripMenuItem tsShowCert;
    private ToolStripMenuItem tsDeleteCert;
    private ListBox lbCertList;
    private Button bClose;
    private Label lSeparator2;
    private Label lSeparator1;
    private Label lTitle;
    private Label lRightClickInfo;
    private System.Windows.Forms.CheckBox cbHideExpiredCerts;
    private CheckBox cbHideSeals;
    #endregion

    #region stałe

    /// <summary>
    /// One list entry: a single certificate taken from its SoftcardData, plus the card details read
    /// by DrawItem and the menu handlers; cardNr is the key for finding the card again through
    /// getSoftcardByNr.
    /// </summary>
    private sealed class CertData
    {
      public string cardNr;
      public string cardLabel;
      /// <summary>
      /// Compared with 'C' and 'Q' in pmCertMenu_Opening to decide whether the delete entry is
      /// offered.
      /// </summary>
      public char cardType;
      public string certPem;
      /// <summary>
      /// Status code from the card's certificatesStatus at the same index; passed to
      /// getCertValidity for the validity text and to DeleteCertForm.
      /// </summary>
      public int certStatus;
      public X509Certificate2 cert;
      /// <summary>
      /// True when the card needs a login and has no PIN attempts left (pin_count 0); shown as a
      /// suffix on the card row.
      /// </summary>
      public Boolean pinLocked;
      public int certType;
      public bool sadEnabled;
    }

    private ToolTip HideSealsToolTip;

    #endregion
    #region konstruktor

    public CertListForm()
    {
      InitializeComponent();
      // Mono scrolls this list in steps of ItemHeight, so it is set to the tallest item
      // (7 rows, see MeasureItem); otherwise only the first certificates can be reached.
      // MeasureItem still sets each item's own height.
      lbCertList.ItemHeight = lbCertList.Font.Height * 7 + listBoxItemHeightExtraPixels;
      // When the stored values are true, these Checked assignments fire the CheckedChanged
      // handlers wired in InitializeComponent, which store the setting and rebuild the list before
      // the explicit fillData below; for the seal box this also sets bHideSealsChanged, so that
      // rebuild sends unregister calls for the seal certificates.
      bHideExpiredCerts = Config.getHideExpiredCerts();
      cbHideExpiredCerts.Checked = bHideExpiredCerts;
      cbHideSeals.Checked = MainForm.optionHideSeals;
      HideSealsToolTip.SetToolTip(cbHideSeals, MainForm.texts.GetString("HideSealsToolTipTextL1", MainForm.ci) + "\r\n"
                                             + MainForm.texts.GetString("HideSealsToolTipTextL2", MainForm.ci) + "\r\n"
                                             + MainForm.texts.GetString("HideSealsToolTipTextL3", MainForm.ci) + "\r\n"
                                             + MainForm.texts.GetString("HideSealsToolTipTextL4", MainForm.ci));
      fillData();
      refreshUi();
      DialogResult = DialogResult.OK;
    }

    #endregion
    #region główne dane i odświeżenie UI

    // ------------ główne dane, dialog startowy i jego reakcja na kliki w menu --------------

    private void fillData()
    {
      // Clearing first also removes the placeholder strings added in InitializeComponent, so the
      // casts to CertData in the drawing and menu code hold.
      lbCertList.Items.Clear();
      List<CertData> items = new List<CertData>();
      if (CloudData.cloud_cards != null)
      {
        foreach (SoftcardData scd in CloudData.cloud_cards)
        {
          if (scd.certificates != null)
          {
            for (int i = 0; i < scd.certificates.Count; i++)
            {
              CertData cd = new CertData();
              cd.cardNr = scd.nr;
              cd.cardLabel = scd.userName;
              cd.cardType = scd.profileType;
              // Same PIN-locked test as tsDeleteCert_Click: the token flags require a login and no
              // PIN attempts remain.
              if (((scd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED) && scd.pin_count == 0)
              {
                cd.pinLocked = true;
              }
              else
              {
                cd.pinLocked = false;
              }
              cd.certPem = scd.certificates[i];
              cd.cert = CloudData.x509CertificatePem2Obj(scd.certificates[i]);
              // certificates and certificatesStatus are read as parallel lists indexed by i.
              cd.certStatus = scd.certificatesStatus[i];
              // When x509CertificatePem2Obj cannot turn the PEM into an object, cert is null; that
              // certificate is left out of the list and gets no CSP call.
              if (cd.cert != null)
              {
                // dekoduj rodzaj certyfikatu
                cd.certType = CloudData.getCertType(cd.cert);
                // udostępnij uwierzytelnianie SAD i tworzenie poświadczeń na jego podstawie gdy dostępne
                if (scd.infPubKey == null)
                  cd.sadEnabled = false;
                else
                  cd.sadEnabled = true;
                // Seal handling comes before the expiry filter, so an expired seal still gets its
                // CSP registration changed after a toggle. With seals hidden the certificate is
                // unregistered and skipped; with seals shown it is registered and then goes on
                // through the expiry check.
                if (cd.certType == CloudData.CERT_TYPE_QSEAL)
                {
                  if (MainForm.optionHideSeals)
                  {
                    if (bHideSealsChanged)
                    {
                      CloudData.cspUnregisterCertificate(scd.certificates[i]);
                    }
                    continue;
                  } else
                  {
                    if (bHideSealsChanged)
                    {
                      CloudData.cspRegisterCertificate(scd.certificates[i]);
                    }
                  }
                }
                // ukryj po dacie ważności
                if (bHideExpiredCerts)
                {
                  // NotAfter is in local time like DateTime.Now, so a certificate whose NotAfter
                  // passed one second ago is already hidden.
                  if (cd.cert.NotAfter.CompareTo(DateTime.Now) < 0)
                  {
                    continue;
                  }
                }
                items.Add(cd);
              }
            }
          }
        }
      }
      // Items appear in card order, then in certificate order within each card.
      lbCertList.Items.AddRange(items.ToArray());
      // Reset here so later rebuilds, such as after a delete or an expiry checkbox change, make no
      // further CSP calls.
      bHideSealsChanged = false;
      // With an empty list there is nothing for the menu to act on, so right-clicking shows no
      // menu.
      if (items.Count == 0)
      {
        lbCertList.ContextMenuStrip = null;
      }
      else
      {
        lbCertList.ContextMenuStrip = pmCertMenu;
      }
    }

    /// <summary>
    /// Sets the form and control captions from the MainForm resource texts in culture MainForm.ci;
    /// the menu entries get theirs when the menu opens.
    /// </summary>
    private void refreshUi()
    {
      Text = MainForm.texts.GetString("AppName", MainForm.ci);
      lTitle.Text = MainForm.texts.GetString("CertList", MainForm.ci);
      lRightClickInfo.Text = MainForm.texts.GetString("CertListRightClickInfoText", MainForm.ci);
      cbHideExpiredCerts.Text = MainForm.texts.GetString("HideExpiredCerts", MainForm.ci);
      cbHideSeals.Text = MainForm.texts.GetString("HideSeals", MainForm.ci);
      bClose.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
    }
    #endregion
    #region reakcje na kliki w ui

    private void bClose_Click(object sender, EventArgs e)
    {
      Close();
    }

    #endregion
    #region lista certyfikatów

    /// <summary>
    /// Selects the item under the pointer so the context menu acts on it; IndexFromPoint gives -1
    /// over empty space, which clears the selection and makes pmCertMenu_Opening cancel the menu.
    /// </summary>
    private void lbCertList_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right) return;

      lbCertList.SelectedIndex = this.lbCertList.IndexFromPoint(e.X, e.Y);
    }

    /// <summary>
    /// DrawItem lays text out against e.Bounds, which follows the list width, so all items are
    /// repainted once the resize ends.
    /// </summary>
    private void CertListForm_ResizeEnd(object sender, EventArgs e)
    {
      lbCertList.Refresh();
    }

    /// <summary>
    /// Draws one CertData as seven text rows. A column of captions sits on the left; on the right
    /// are the bold subject on row 1, type, serial and issuer on rows 2 to 4, and validity in its
    /// own colour on row 5. The public key is on row 6 and the card number on row 7. Each value
    /// string starts with newlines so it lines up with its caption.
    /// </summary>
    private void lbCertList_DrawItem(object sender, DrawItemEventArgs e)
    {
      e.DrawBackground();
      // A negative index has no item behind it, so only the background is painted.
      if (e.Index < 0) return;
      // Without card data the items can no longer be described, so the form closes instead of
      // drawing.
      if (CloudData.cloud_cards == null)
      {
        Close();
        return;
      }
      // Insets the text 4 px left and right and 3 px top and bottom; an item 7 × 15 + 8 = 113 px
      // tall leaves 107 px, seven 15 px rows plus 2.
      Rectangle rect = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 3, e.Bounds.Width - 8, e.Bounds.Height - 6);

      String detailsString = MainForm.texts.GetString("CertOwner", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CertType", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CertSerialNo", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CertIssuer", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CertValidity", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CertPublicKey", MainForm.ci) + "\n" +
                             MainForm.texts.GetString("CardNo", MainForm.ci);

      e.Graphics.DrawString(detailsString, e.Font, SystemBrushes.WindowText, rect);
      SizeF size = e.Graphics.MeasureString(detailsString, e.Font);

      // The value column starts 32 px right of the widest caption: captions measuring 120 px move
      // it from x+4 to x+156 and shrink its width by 152.
      rect.X += (int)size.Width + 32;
      rect.Width -= (int)size.Width + 32;

      Font certNameFont = new Font(e.Font, FontStyle.Bold);
      StringFormat noWrap = new StringFormat(StringFormatFlags.NoWrap);
      e.Graphics.DrawString(CloudData.getCertSubject(((CertData)lbCertList.Items[e.Index]).cert), certNameFont, SystemBrushes.WindowText, rect, noWrap);
      certNameFont.Dispose();

      // Starting with a newline leaves row 1 to the subject drawn above.
      detailsString = "\n";
      // A certType outside these six constants adds nothing, leaving the type row empty apart from
      // any SAD note.
      switch (((CertData)lbCertList.Items[e.Index]).certType)
      {
        case CloudData.CERT_TYPE_UNKNOWN:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeUnknown", MainForm.ci);
          break;
        case CloudData.CERT_TYPE_Q:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeQ", MainForm.ci);
          break;
        case CloudData.CERT_TYPE_NQ:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeNQ", MainForm.ci);
          break;
        case CloudData.CERT_TYPE_QSEAL:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeQSeal", MainForm.ci);
          break;
        case CloudData.CERT_TYPE_QNATURAL:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeQNatural", MainForm.ci);
          break;
        case CloudData.CERT_TYPE_NQCODE:
          detailsString = detailsString + MainForm.texts.GetString("CertTypeNQCode", MainForm.ci);
          break;
      }
      if (((CertData)lbCertList.Items[e.Index]).sadEnabled)
      {
        detailsString = detailsString + " " + MainForm.texts.GetString("CertSADSupported", MainForm.ci);
      }
      // The double newline after the issuer skips row 5, which is drawn separately in the validity
      // colour.
      detailsString = detailsString + "\n" +
                             CloudData.getCertSerialNo(((CertData)lbCertList.Items[e.Index]).cert, true) + "\n" +
                             CloudData.getCertIssuer(((CertData)lbCertList.Items[e.Index]).cert) + "\n\n" +
                             CloudData.getCertPublicKeyInfo(((CertData)lbCertList.Items[e.Index]).cert) + "\n" +
                             CloudData.getSoftcardByNr(((CertData)lbCertList.Items[e.Index]).cardNr).getCardNoUserFriendly();
      // cardLabel comes from the card's userName and is appended in brackets only when present.
      if (((CertData)lbCertList.Items[e.Index]).cardLabel != null)
      {
        detailsString = detailsString + " [" + ((CertData)lbCertList.Items[e.Index]).cardLabel + "]";
      }
      if (((CertData)lbCertList.Items[e.Index]).pinLocked)
      {
        detailsString = detailsString + " (" + MainForm.texts.GetString("CardsPinLocked", MainForm.ci) + ")";
      }
      e.Graphics.DrawString(detailsString, e.Font, SystemBrushes.WindowText, rect, noWrap);

      // Four newlines put the validity text on row 5, under its caption.
      detailsString = "\n\n\n\n" + CloudData.getCertValidity(((CertData)lbCertList.Items[e.Index]).certStatus, ((CertData)lbCertList.Items[e.Index]).cert);
      Brush validityBrush = getCertificateValidityBrush(((CertData)lbCertList.Items[e.Index]).cert);
      e.Graphics.DrawString(detailsString, e.Font, validityBrush, rect, noWrap);
      // Only the brushes made for a warning colour are the caller's; the stock one must stay.
      if (validityBrush != SystemBrushes.WindowText)
        validityBrush.Dispose();
      noWrap.Dispose();

      // The divider is drawn on the last pixel row of every item except the final one.
      if (e.Index < lbCertList.Items.Count - 1)
      {
        e.Graphics.DrawLine(SystemPens.ScrollBar, new Point(e.Bounds.X + 4, e.Bounds.Y + e.Bounds.Height - 1), new Point(e.Bounds.X + e.Bounds.Width - 8, e.Bounds.Y + e.Bounds.Height - 1));
      }
    }
    /// <summary>
    /// Picks the validity colour from the dates alone: red once NotAfter has passed, orange
    /// (255,100,0) while NotBefore is still ahead or fewer than 30 days remain, otherwise the stock
    /// WindowText brush. A certificate ending 10 days from now gets orange; one ending in 45 days
    /// gets the stock brush.
    /// </summary>
    private static Brush getCertificateValidityBrush(X509Certificate2 cert)
    {
      Brush result = SystemBrushes.WindowText;
      DateTime tmp = cert.NotAfter;
      if (tmp.CompareTo(DateTime.Now) < 0)
      {
        result = new SolidBrush(Color.Red);
      }
      else
      {
        tmp = cert.NotBefore;
        if (tmp.CompareTo(DateTime.Now) > 0)
        {
          result = new SolidBrush(Color.FromArgb(255, 100, 0));
        }
        else
        {
          tmp = cert.NotAfter;
          if (tmp.CompareTo(DateTime.Now.Add(new TimeSpan(30, 0, 0, 0))) < 0)
          {
            result = new SolidBrush(Color.FromArgb(255, 100, 0));
          }
        }
      }
      return result;
    }

    private void lbCertList_MeasureItem(object sender, MeasureItemEventArgs e)
    {
      // Gives every item the same height of seven font lines plus padding, e.g. 7 × 15 + 8 = 113
      // px; like DrawItem, it closes the form once the card data is gone.
      e.ItemHeight = lbCertList.Font.Height * 7 + listBoxItemHeightExtraPixels;
      if (CloudData.cloud_cards == null)
      {
        Close();
      }
    }

    #endregion
    #region opcje z menu
    // ------------ lista opcji w menu zarządzania listą certyfikatów --------------

    private void pmCertMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Nothing is selected, for example after a right click on empty space, so the menu is
      // suppressed.
      if (this.lbCertList.SelectedIndex == -1)
      { // still unknown
        e.Cancel = true;
        return;
      }
      this.tsShowCert.Text = MainForm.texts.GetString("ShowCertificate", MainForm.ci);
      this.tsDeleteCert.Text = MainForm.texts.GetString("CertDelete", MainForm.ci);
      // Delete is offered by default and withdrawn for card types 'C' and 'Q' when Config turns
      // their delete option off; other card types keep it.
      this.tsDeleteCert.Available = true;
      if (((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).cardType == 'C' && !Config.getUIShowCCertDelete())
      {
        this.tsDeleteCert.Available = false;
      }
      else if (((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).cardType == 'Q' && !Config.getUIShowQCertDelete())
      {
        this.tsDeleteCert.Available = false;
      }
    }

    private void tsShowCert_Click(object sender, EventArgs e)
    {
      if (this.lbCertList.SelectedIndex == -1) return;
      // Opens the certificate viewer with this window's handle as owner, titled with the CertData
      // text.
      CloudData.showCert(((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).cert, this.Handle, MainForm.texts.GetString("CertData", MainForm.ci));
    }

    private void lbCertList_DoubleClick(object sender, EventArgs e)
    {
      // A double click opens the same viewer as the menu entry, for the selected item.
      this.tsShowCert_Click(sender, e);
    }

    private void tsDeleteCert_Click(object sender, EventArgs e)
    {
      // The PIN state is read from the current SoftcardData, not from the CertData copy made at
      // the last rebuild.
      SoftcardData scd = CloudData.getSoftcardByNr(((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).cardNr);
      if (((scd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED) && scd.pin_count == 0)
      {
        MessageBox.Show(MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      DeleteCertForm dcf = new DeleteCertForm(((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).cardNr, ((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).certPem, ((CertData)lbCertList.Items[this.lbCertList.SelectedIndex]).certStatus);
      // currentDialog points at the delete dialog while it is shown and is set back to this form
      // afterwards, unless it has been cleared in the meantime.
      MainForm.mainFormDialog.currentDialog = dcf;
      DialogResult dr = dcf.ShowDialog(this);
      dcf.Dispose();
      switch (dr)
      {
        // OK means the certificate was deleted or the PIN state changed, so the list is rebuilt.
        case DialogResult.OK:
          fillData();
          refreshUi();
          goto default;
        // No from the delete dialog closes this list too.
        case DialogResult.No:
          Close();
          break;
        default:
          if (MainForm.mainFormDialog.currentDialog != null)
          {
            MainForm.mainFormDialog.currentDialog = this;
          }
          break;
      }
    }
    private void cbHideExpiredCerts_CheckedChanged(object sender, EventArgs e)
    {
      // Stores the choice in Config so the next CertListForm starts with it, then rebuilds;
      // captions don't change, so refreshUi isn't called.
      bHideExpiredCerts = cbHideExpiredCerts.Checked;
      Config.setHideExpiredCerts(bHideExpiredCerts);
      fillData();
    }

    private void cbHideSeals_CheckedChanged(object sender, EventArgs e)
    {
      // Changes the shared MainForm.optionHideSeals, logs the switch and rebuilds with
      // bHideSealsChanged set, so that fillData registers or unregisters each parseable seal
      // certificate with the CSP.
      MainForm.optionHideSeals = cbHideSeals.Checked;
      bHideSealsChanged = true;
      string opis = "Hiding seals ";
      if (MainForm.optionHideSeals)
      {
        opis = opis + "enabled";
      }
      else
      {
        opis = opis + "disabled";
      }
      MainForm.log.Log(true, opis, true);

      fillData();
    }

    #endregion
    #region kontrolki UI

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion
    #region InitializeComponent

    /// <summary>
    /// Builds the controls and wires every event handler of this form; the strings put into
    /// lbCertList here are placeholders that fillData clears.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertListForm));
      this.pmCertMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.tsShowCert = new System.Windows.Forms.ToolStripMenuItem();
      this.tsDeleteCert = new System.Windows.Forms.ToolStripMenuItem();
      this.lbCertList = new System.Windows.Forms.ListBox();
      this.bClose = new System.Windows.Forms.Button();
      this.lSeparator2 = new System.Windows.Forms.Label();
      this.lSeparator1 = new System.Windows.Forms.Label();
      this.lTitle = new System.Windows.Forms.Label();
      this.lRightClickInfo = new System.Windows.Forms.Label();
      this.cbHideExpiredCerts = new System.Windows.Forms.CheckBox();
      this.cbHideSeals = new System.Windows.Forms.CheckBox();
      this.HideSealsToolTip = new System.Windows.Forms.ToolTip(this.components);
      this.pmCertMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // pmCardMenu
      // 
      this.pmCertMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
      this.pmCertMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsShowCert,
            this.tsDeleteCert});
      this.pmCertMenu.Name = "pmCardMenu";
      this.pmCertMenu.Size = new System.Drawing.Size(210, 68);
      this.pmCertMenu.Opening += new System.ComponentModel.CancelEventHandler(this.pmCertMenu_Opening);
      // 
      // tsShowCert
      // 
      this.tsShowCert.Name = "tsShowCert";
      this.tsShowCert.Size = new System.Drawing.Size(209, 32);
      this.tsShowCert.Text = "pokaż certyfikat";
      this.tsShowCert.Click += new System.EventHandler(this.tsShowCert_Click);
      // 
      // tsDeleteCert
      // 
      this.tsDeleteCert.Name = "tsDeleteCert";
      this.tsDeleteCert.Size = new System.Drawing.Size(209, 32);
      this.tsDeleteCert.Text = "usuń certyfikat";
      this.tsDeleteCert.Click += new System.EventHandler(this.tsDeleteCert_Click);
      // 
      // lbCertList
      // 
      this.lbCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lbCertList.BackColor = System.Drawing.SystemColors.Control;
      this.lbCertList.ContextMenuStrip = this.pmCertMenu;
      this.lbCertList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.lbCertList.FormattingEnabled = true;
      this.lbCertList.Items.AddRange(new object[] {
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
      this.lbCertList.Location = new System.Drawing.Point(18, 62);
      this.lbCertList.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.lbCertList.Name = "lbCertList";
      this.lbCertList.Size = new System.Drawing.Size(846, 346);
      this.lbCertList.TabIndex = 8;
      this.lbCertList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbCertList_DrawItem);
      this.lbCertList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.lbCertList_MeasureItem);
      this.lbCertList.DoubleClick += new System.EventHandler(this.lbCertList_DoubleClick);
      this.lbCertList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbCertList_MouseDown);
      // 
      // bClose
      // 
      this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.bClose.Location = new System.Drawing.Point(753, 504);
      this.bClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.bClose.Name = "bClose";
      this.bClose.Size = new System.Drawing.Size(112, 35);
      this.bClose.TabIndex = 13;
      this.bClose.Text = "button1";
      this.bClose.UseVisualStyleBackColor = true;
      this.bClose.Click += new System.EventHandler(this.bClose_Click);
      // 
      // lSeparator2
      // 
      this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.lSeparator2.Location = new System.Drawing.Point(14, 447);
      this.lSeparator2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lSeparator2.Name = "lSeparator2";
      this.lSeparator2.Size = new System.Drawing.Size(852, 3);
      this.lSeparator2.TabIndex = 12;
      // 
      // lSeparator1
      // 
      this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.lSeparator1.Location = new System.Drawing.Point(18, 40);
      this.lSeparator1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lSeparator1.Name = "lSeparator1";
      this.lSeparator1.Size = new System.Drawing.Size(844, 3);
      this.lSeparator1.TabIndex = 11;
      // 
      // lTitle
      // 
      this.lTitle.AutoSize = true;
      this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.lTitle.Location = new System.Drawing.Point(18, 15);
      this.lTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lTitle.Name = "lTitle";
      this.lTitle.Size = new System.Drawing.Size(152, 20);
      this.lTitle.TabIndex = 10;
      this.lTitle.Text = "lista certyfikatów";
      // 
      // lRightClickInfo
      // 
      this.lRightClickInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lRightClickInfo.Location = new System.Drawing.Point(14, 413);
      this.lRightClickInfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lRightClickInfo.Name = "lRightClickInfo";
      this.lRightClickInfo.Size = new System.Drawing.Size(843, 20);
      this.lRightClickInfo.TabIndex = 9;
      this.lRightClickInfo.Text = "Kilknik prawy klawisz aby wyświetlić menu zarządzania kartą";
      // 
      // cbHideExpiredCerts
      // 
      this.cbHideExpiredCerts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cbHideExpiredCerts.AutoSize = true;
      this.cbHideExpiredCerts.Location = new System.Drawing.Point(18, 463);
      this.cbHideExpiredCerts.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.cbHideExpiredCerts.Name = "cbHideExpiredCerts";
      this.cbHideExpiredCerts.Size = new System.Drawing.Size(159, 24);
      this.cbHideExpiredCerts.TabIndex = 12;
      this.cbHideExpiredCerts.Text = "HideExpiredCerts";
      this.cbHideExpiredCerts.UseVisualStyleBackColor = true;
      this.cbHideExpiredCerts.CheckedChanged += new System.EventHandler(this.cbHideExpiredCerts_CheckedChanged);
      // 
      // cbHideSeals
      // 
      this.cbHideSeals.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cbHideSeals.AutoSize = true;
      this.cbHideSeals.Location = new System.Drawing.Point(18, 505);
      this.cbHideSeals.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.cbHideSeals.Name = "cbHideSeals";
      this.cbHideSeals.Size = new System.Drawing.Size(108, 24);
      this.cbHideSeals.TabIndex = 14;
      this.cbHideSeals.Text = "HideSeals";
      this.cbHideSeals.UseVisualStyleBackColor = true;
      this.cbHideSeals.CheckedChanged += new System.EventHandler(this.cbHideSeals_CheckedChanged);
      // 
      // CertListForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(884, 562);
      this.Controls.Add(this.cbHideSeals);
      this.Controls.Add(this.cbHideExpiredCerts);
      this.Controls.Add(this.lbCertList);
      this.Controls.Add(this.bClose);
      this.Controls.Add(this.lSeparator2);
      this.Controls.Add(this.lSeparator1);
      this.Controls.Add(this.lTitle);
      this.Controls.Add(this.lRightClickInfo);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(739, 354);
      this.Name = "CertListForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "CertList";
      this.ResizeEnd += new System.EventHandler(this.CertListForm_ResizeEnd);
      this.pmCertMenu.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

  }

}
