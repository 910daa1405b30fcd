/*
 * Shows a borderless, always-on-top consent window and applies the user's accept or decline choice
 * off the UI thread. The constructor builds the controls, swaps in translated texts from the
 * form's resources for the current UI language, prepends an extra sentence when
 * RegistryManager.IsNUC is true, and then fits font sizes to the final texts, so that order
 * matters. A button click disables both buttons and hands a bool to the consentSetter worker,
 * which calls Program.AcceptConsent or Program.DeclineConsent. On completion the dialog either
 * shows the error and re-enables the buttons or exits the application. A details panel slides in
 * and out on two timers, and the low bits of the GUID can choose between alternate layouts.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.ComponentModel;

using Intel.DCA.Config;

namespace DCAConsent
{
    public class ConsentDialog : Form
    {

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        /// <summary>
        /// Windows sends WM_NCHITTEST to ask which part of the window lies under the cursor;
        /// answering HT_CAPTION makes that point act like a title bar.
        /// </summary>
        private const int WM_NCHITTEST = 0x84;
        private const int HT_CLIENT = 0x1;
        private const int HT_CAPTION = 0x2;

        private PrivateFontCollection fonts = new PrivateFontCollection();

        /// <summary>
        /// Hex string whose last character supplies the bits that ComputeCategory reads.
        /// </summary>
        public string GUID;
        public SvcLogger logger;

        /// <summary>
        /// Reads or creates the GUID in the registry, uses the shared Program logger and passes
        /// false, so the buttons get the yes/no texts instead of accept/decline.
        /// </summary>
        public ConsentDialog() : this(RegistryManager.GetOrSetGUID(true), Program.Logger, false) { }

        public ConsentDialog(string GUID, SvcLogger logger, bool showAcceptDecline = true)
        {
            this.GUID = GUID;
            this.logger = logger;
            InitializeComponent();
            InitializeConsentSetter();
            // Translation runs before the NUC sentence is prepended and before fonts are fitted,
            // because both of those work on the final texts.
            ApplyTranslations(showAcceptDecline);
            AddNUCSentence();
            ApplyAutoFont();
            // Set after ApplyTranslations, so it replaces any translated text the form itself
            // received.
            Text = System.Windows.Forms.Application.ProductName;
            intelLogo.Select();
        }

        private void AddNUCSentence()
        {
            // nucSentence is a hidden RichTextBox that only holds this text; it sits in
            // consentPanel, so it has already been translated. A consent text T becomes the
            // sentence, a blank line, then T.
            if (RegistryManager.IsNUC())
            {
                consentBox.Text = nucSentence.Text + "\n\n" + consentBox.Text;
            }
        }

        private void ToggleButtonsEnabled()
        {
            // Flips instead of setting, so it relies on both buttons being enabled beforehand; the
            // completion handler sets them back to enabled explicitly.
            acceptButton.Enabled = !acceptButton.Enabled;
            declineButton.Enabled = !declineButton.Enabled;
        }


        private void InitializeConsentSetter()
        {
            consentSetter.DoWork += new DoWorkEventHandler(consentSetter_DoWork);
            consentSetter.RunWorkerCompleted += new
                RunWorkerCompletedEventHandler(consentSetter_RunWorkerCompleted);
        }

        private void consentSetter_DoWork(object sender,
            DoWorkEventArgs e)
        {
            // Runs on the worker thread. The argument is the bool from the click handler: true
            // accepts and false declines. An exception thrown here reaches RunWorkerCompleted as
            // e.Error.
            if ((bool)e.Argument) e.Result = Program.AcceptConsent();
            else e.Result = Program.DeclineConsent();
        }

        private void consentSetter_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. An exception from the worker is shown, the buttons are enabled
            // again and the dialog stays open; otherwise the application exits.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                acceptButton.Enabled = true;
                declineButton.Enabled = true;
            }
            else
            {
                acceptButton.Enabled = true;
                declineButton.Enabled = true;
                System.Windows.Forms.Application.Exit();
            }
        }

        private float CalculateTextHeight(RichTextBox rtb)
        {
            // Zero-based index of the last line times the line height, plus 1.5 lines, 1 pixel and
            // the vertical margin. With font height 16, last line index 9 and margin 6, this gives
            // 24 + 144 + 1 + 6 = 175.
            return (int)(1.5 * rtb.Font.Height) + rtb.GetLineFromCharIndex(rtb.Text.Length + 1) * rtb.Font.Height + 1 + rtb.Margin.Vertical;
        }

        private void UpdateFontSize(RichTextBox rtb, float minFontSize = 0)
        {
            int rtbHeight = rtb.ClientRectangle.Height - rtb.Padding.Top - rtb.Padding.Bottom;
            float textHeight = CalculateTextHeight(rtb);
            // Refits only when the estimate overflows the box or fills less than 70% of it. For a
            // box of 140, an estimate of 90 (below 98) makes the font grow.
            if (textHeight > 0 && (textHeight > rtbHeight || textHeight < rtbHeight * 0.7f))
            {
                // Scales in proportion: 9 pt in a box of 140 with an estimate of 175 gives 9 * 140
                // / 175 = 7.2 pt.
                float fontSize = rtb.Font.Size * rtbHeight / textHeight;
                // Below the minimum the font is not shrunk further; the vertical scroll bar is
                // switched on instead, so the text scrolls at its current size.
                if (fontSize < minFontSize)
                {
                    rtb.ScrollBars = RichTextBoxScrollBars.Vertical;
                    fontSize = minFontSize;
                }
                else
                {
                    rtb.Font = new Font(rtb.Font.FontFamily, fontSize, GraphicsUnit.Point);
                    // Then 0.1 pt steps down, re-estimating each time, until the text no longer
                    // overflows the box.
                    for (; textHeight > rtbHeight; textHeight = CalculateTextHeight(rtb))
                    {
                        fontSize -= (float)0.1;
                        rtb.Font = new Font(rtb.Font.FontFamily, fontSize, GraphicsUnit.Point);
                    }
                }
            }
            // Logged on every call, whether or not the size changed.
            logger.Log(SvcLogger.LogLevel.INFO, rtb.Name + " fonts are adjusted to " + rtb.Font.Size);
        }

        private void ApplyAutoFont()
        {
            // expandedConsentBox may fall back to a scroll bar below 7 pt. consentBox uses a
            // minimum of 0, so it is always rescaled when its text is out of range.
            UpdateFontSize(expandedConsentBox, 7); // adjust font size and turn on scroll bar if needed
            UpdateFontSize(consentBox); // adjust font size
        }

         private string hexToBin(string letter)
        {
                // Accepts only digits and lowercase a to f. Any other character, including an
                // uppercase hex letter, is logged and throws.
                switch(letter)
                {
                    case "0": return "0000";
                    case "1": return "0001";
                    case "2": return "0010";
                    case "3": return "0011";
                    case "4": return "0100";
                    case "5": return "0101";
                    case "6": return "0110";
                    case "7": return "0111";
                    case "8": return "1000";
                    case "9": return "1001";
                    case "a": return "1010";
                    case "b": return "1011";
                    case "c": return "1100";
                    case "d": return "1101";
                    case "e": return "1110";
                    case "f": return "1111";
                    default:
                        logger.Log(SvcLogger.LogLevel.ERROR, "Invalid GUID char during computing category.");
                        throw new Exception("Invalid hex char");
            }
        }

        private int ComputeCategory(int bitToUse)
        {
            // bitToUse counts from the least significant bit of the last character.
            if (bitToUse > GUID.Length * 4 - 1) throw new IndexOutOfRangeException("Not enough bits in GUID");
            // For bits 0 and 1, (bitToUse + 1) / 4 is 0, so both read the last character. For a
            // GUID ending in 6, which maps to "0110", bit 0 reads index 3 and gives 0, and bit 1
            // reads index 2 and gives 1.
            int charToUse = GUID.Length - 1 - (bitToUse + 1) / 4;

            // Converts the bit number into a position in the four-character string, where index 0
            // is the most significant bit.
            bitToUse = 3 - (bitToUse % 4);

            string charInHex = GUID.Substring(charToUse, 1);
            return Convert.ToInt32(hexToBin(charInHex).Substring(bitToUse, 1));
        }

        private void MakeABTests()
        {
            // Each test reads its own GUID bit, so the two choices are independent and a GUID
            // selects one of four layouts.
            ABTest0();     //ConsentBox and Pic
            ABTest1();     //declineButton and acceptButton

        }

        private void ABTest0()
        {


            // A bit 0 of 1 applies the changed layout; 0 keeps the designer layout.
            int category_0 = ComputeCategory(0);
            switch (category_0)
            {
                case 1: ATest0(); break;
                default: BTest0(); break;
            }
        }

        //move the consentBox to testPic, and remove the testPic(Test Group)
        private void ATest0()
        {
            // The box takes the picture's place and widens by the picture's width less both
            // vertical margins. A box 300 wide with a picture 100 wide and margins of 6 each
            // becomes 300 + 100 - 6 - 6 = 388.
            consentBox.Location = testPic.Location;
            int beforeChange = consentBox.Size.Width;
            int picSize = testPic.Size.Width;
            int consentBoxMargin = consentBox.Margin.Vertical;


            consentBox.Size = new Size(consentBox.Size.Width + testPic.Size.Width - consentBox.Margin.Vertical - testPic.Margin.Vertical, consentBox.Size.Height);
            // Removing the picture from the panel takes it out of the layout without disposing it.
            consentPanel.Controls.Remove(testPic);
        }

        private void BTest0()
        {
        
        }

        private void ABTest1()
        {
            // Bit 1 decides whether the accept and decline buttons trade places.
            int category_1 = ComputeCategory(1);
            switch (category_1)
            {
                case 1: ATest1(); break;
                default: BTest1(); break;
            }
        }

        //declineButton and acceptButton
        private void ATest1()
        {
            Point tempPoition = acceptButton.Location;
            acceptButton.Location = declineButton.Location;
            declineButton.Location = tempPoition;
        }

        //no change between Button
        private void BTest1()
        {
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Default processing runs first and its result is then overridden, so dragging
            // anywhere on the form's own surface moves the borderless window.
            base.WndProc(ref m);
            if (m.Msg == WM_NCHITTEST)
                m.Result = (IntPtr)HT_CAPTION;
        }


        private void declineButtonClick(object sender, EventArgs e)
        {
            // Disabling both buttons first prevents a second click from calling RunWorkerAsync
            // while the worker is busy, which BackgroundWorker rejects with an exception.
            ToggleButtonsEnabled();
            consentSetter.RunWorkerAsync(false); // Don't block UI.
        }





        /// <summary>
        /// Same path as decline, with true as the worker argument.
        /// </summary>
        private void acceptButtonClick(object sender, EventArgs e)
        {
            ToggleButtonsEnabled();
            consentSetter.RunWorkerAsync(true); // Don't block UI.
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each 20 ms tick moves the panel 20 pixels left. From X = 500 it reaches 0 after 25
            // ticks, and the next tick stops the timer.
            if (detailPanel.Location.X < 20)
                timer1.Stop();
            else
                detailPanel.Location = new Point(detailPanel.Location.X - 20, detailPanel.Location.Y);
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Moves the panel 20 pixels right per tick until X reaches the form width minus 20,
            // leaving it at the right edge of the form.
            if (!(detailPanel.Location.X < this.Size.Width - 20))
                timer2.Stop();
            else
                detailPanel.Location = new Point(detailPanel.Location.X + 20, detailPanel.Location.Y);
        }

        /// <summary>
        /// hideDetailsLink handler; starts the slide back to the right.
        /// </summary>
        private void linkLabel8_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            timer2.Start();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the fixed FAQ address through the shell, which hands it to the default
            // browser.
            System.Diagnostics.ProcessStartInfo sinfo = new System.Diagnostics.ProcessStartInfo("https://support.example/topics/faqs.html#ipip");
            System.Diagnostics.Process.Start(sinfo);
        }



        /// <summary>
        /// seeDetailsLink handler; starts the leftward slide of the details panel.
        /// </summary>
        private void linkLabel5_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            timer1.Start();
        }

        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Shared by both rich text boxes; the clicked link text goes to the shell unchanged.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // components owns the two timers, so they are disposed together with the form.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private string GetLanguageCode()
        {
            string languageCode = "en";
            try {
                CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                while (culture.Parent.Name != "" && culture.Parent.Name != "zh" && culture.Parent.Name != "pt") culture = culture.Parent;
                languageCode = culture.Name;
                logger.Log(SvcLogger.LogLevel.WARNING, "Identified language: " + languageCode);
            } catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.WARNING, "Couldn't identify language: " + e.Message);
            }
            // English uses the default resource names; any other language becomes a suffix such as
            // ".de".
            if (languageCode == "en") return "";
            else return "." + languageCode;
        }

        private void ApplyTranslations(bool showAcceptDecline = true)
        {
            // Reads the same resources that InitializeComponent applied, but looks up keys for the
            // current language.
            ResourceManager resourceManager = new ComponentResourceManager(typeof(ConsentDialog));
            Queue<Control> controlQueue = new Queue<Control>();
            controlQueue.Enqueue(this);
            Control control;
            string languageCode = GetLanguageCode();
            // Breadth-first walk over the form and every nested control, so children inside the
            // panels are reached too.
            while (controlQueue.Count != 0)
            {
                control = controlQueue.Dequeue();
                foreach (Control child in control.Controls) controlQueue.Enqueue(child);

                string key;

                if (control.Name == "acceptButton" || control.Name == "declineButton")
                    key = VaryingButtonKey(control.Name, showAcceptDecline, languageCode);
                else key = control.Name + ".Text" + languageCode;

                // A missing key returns null and the designer text stays. With ".de", for example,
                // headerLabel is looked up as "headerLabel.Text.de".
                string translation = resourceManager.GetString(key);
                if (translation != null) control.Text = translation;
            }
            if (!languageCode.Equals("") && !languageCode.Equals("en")) logger.Log(SvcLogger.LogLevel.INFO, "Translated ICIP GUI to " + languageCode);
        }

        private string VaryingButtonKey(string name, bool showAcceptDecline = false, string languageCode = "")
        {
            // Other controls keep the plain key. For the two buttons, showAcceptDecline false
            // switches to the yesButton and noButton keys, so declineButton is looked up as
            // "noButton.Text.de".
            string key = name + ".Text" + languageCode;
            if (name == "acceptButton") if (showAcceptDecline) key = "acceptButton.Text" + languageCode; else key = "yesButton.Text" + languageCode;
            else if (name == "declineButton")  if (showAcceptDecline) key = "declineButton.Text" + languageCode; else key = "noButton.Text" + languageCode;
            return key;
        }

        // Required method for Designer support.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsentDialog));
            this.acceptButton = new System.Windows.Forms.Button();
            this.declineButton = new System.Windows.Forms.Button();
            this.headerLabel = new System.Windows.Forms.Label();
            this.consentBox = new System.Windows.Forms.RichTextBox();
            this.nucSentence = new System.Windows.Forms.RichTextBox();
            this.consentPanel = new System.Windows.Forms.Panel();
            this.seeDetailsLink = new System.Windows.Forms.LinkLabel();
            this.testPic = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.intelLogo = new System.Windows.Forms.PictureBox();
            this.hideDetailsLink = new System.Windows.Forms.LinkLabel();
            this.detailPanel = new System.Windows.Forms.Panel();
            this.expandedConsentBox = new System.Windows.Forms.RichTextBox();
            this.learnMoreLink = new System.Windows.Forms.LinkLabel();
            this.consentSetter = new System.ComponentModel.BackgroundWorker();
            this.consentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.testPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.intelLogo)).BeginInit();
            this.detailPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // acceptButton
            // 
            resources.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButtonClick);
            // 
            // declineButton
            // 
            resources.ApplyResources(this.declineButton, "declineButton");
            this.declineButton.Name = "declineButton";
            this.declineButton.UseVisualStyleBackColor = true;
            this.declineButton.Click += new System.EventHandler(this.declineButtonClick);
            // 
            // headerLabel
            // 
            resources.ApplyResources(this.headerLabel, "headerLabel");
            this.headerLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.headerLabel.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.headerLabel.Name = "headerLabel";
            // 
            // consentBox
            // 
            resources.ApplyResources(this.consentBox, "consentBox");
            this.consentBox.BackColor = System.Drawing.Color.White;
            this.consentBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.consentBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.consentBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(60)))), ((int)(((byte)(113)))));
            this.consentBox.Name = "consentBox";
            this.consentBox.ReadOnly = true;
            this.consentBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // nucSentence
            // 
            resources.ApplyResources(this.nucSentence, "nucSentence");
            this.nucSentence.Name = "nucSentence";
            this.nucSentence.ReadOnly = true;
            this.nucSentence.Visible = false;
            // 
            // consentPanel
            // 
            resources.ApplyResources(this.consentPanel, "consentPanel");
            this.consentPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.consentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.consentPanel.Controls.Add(this.seeDetailsLink);
            this.consentPanel.Controls.Add(this.consentBox);
            this.consentPanel.Controls.Add(this.nucSentence);
            this.consentPanel.Controls.Add(this.testPic);
            this.consentPanel.Name = "consentPanel";
            // 
            // seeDetailsLink
            // 
            resources.ApplyResources(this.seeDetailsLink, "seeDetailsLink");
            this.seeDetailsLink.Name = "seeDetailsLink";
            this.seeDetailsLink.TabStop = true;
            this.seeDetailsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel5_LinkClicked);
            // 
            // testPic
            // 
            resources.ApplyResources(this.testPic, "testPic");
            this.testPic.Image = global::DCAConsent.Properties.Resources.install;
            this.testPic.Name = "testPic";
            this.testPic.TabStop = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 20;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 20;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // intelLogo
            // 
            resources.ApplyResources(this.intelLogo, "intelLogo");
            this.intelLogo.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.intelLogo.Image = global::DCAConsent.Properties.Resources.logo;
            this.intelLogo.Name = "intelLogo";
            this.intelLogo.TabStop = false;
            // 
            // hideDetailsLink
            // 
            resources.ApplyResources(this.hideDetailsLink, "hideDetailsLink");
            this.hideDetailsLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.hideDetailsLink.LinkColor = System.Drawing.Color.White;
            this.hideDetailsLink.Name = "hideDetailsLink";
            this.hideDetailsLink.TabStop = true;
            this.hideDetailsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel8_LinkClicked);
            // 
            // detailPanel
            // 
            resources.ApplyResources(this.detailPanel, "detailPanel");
            this.detailPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(60)))), ((int)(((byte)(113)))));
            this.detailPanel.Controls.Add(this.expandedConsentBox);
            this.detailPanel.Controls.Add(this.hideDetailsLink);
            this.detailPanel.Name = "detailPanel";
            // 
            // expandedConsentBox
            // 
            resources.ApplyResources(this.expandedConsentBox, "expandedConsentBox");
            this.expandedConsentBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(60)))), ((int)(((byte)(113)))));
            this.expandedConsentBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.expandedConsentBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.expandedConsentBox.ForeColor = System.Drawing.Color.White;
            this.expandedConsentBox.Name = "expandedConsentBox";
            this.expandedConsentBox.ReadOnly = true;
            this.expandedConsentBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // learnMoreLink
            // 
            resources.ApplyResources(this.learnMoreLink, "learnMoreLink");
            this.learnMoreLink.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.learnMoreLink.Name = "learnMoreLink";
            this.learnMoreLink.TabStop = true;
            this.learnMoreLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            //
            // consentSetter
            //
            this.consentSetter.WorkerReportsProgress = true;
            // 
            // ConsentDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DCAConsent.Properties.Resources.border;
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.learnMoreLink);
            this.Controls.Add(this.declineButton);
            this.Controls.Add(this.intelLogo);
            this.Controls.Add(this.acceptButton);
            this.Controls.Add(this.detailPanel);
            this.Controls.Add(this.consentPanel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ConsentDialog";
            this.TopMost = true;
            this.consentPanel.ResumeLayout(false);
            this.consentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.testPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.intelLogo)).EndInit();
            this.detailPanel.ResumeLayout(false);
            this.detailPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Declaration
        private System.Windows.Forms.PictureBox intelLogo;
        /// <summary>
        /// Removed from consentPanel by ATest0.
        /// </summary>
        private System.Windows.Forms.PictureBox testPic;
        private System.Windows.Forms.Button declineButton;
        private System.Windows.Forms.Button acceptButton;
        private System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.RichTextBox consentBox;
        /// <summary>
        /// Hidden; only its text is used, by AddNUCSentence.
        /// </summary>
        private System.Windows.Forms.RichTextBox nucSentence;
        private System.Windows.Forms.Panel consentPanel;
        /// <summary>
        /// Slides detailPanel to the left.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Slides detailPanel back to the right.
        /// </summary>
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.LinkLabel seeDetailsLink;
        private System.Windows.Forms.LinkLabel hideDetailsLink;
        private System.Windows.Forms.Panel detailPanel;
        private System.Windows.Forms.RichTextBox expandedConsentBox;
        private System.Windows.Forms.LinkLabel learnMoreLink;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Runs the registry and service changes while the UI thread keeps responding.
        /// </summary>
        private System.ComponentModel.BackgroundWorker consentSetter;
    }
}
