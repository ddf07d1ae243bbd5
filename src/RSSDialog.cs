/*
 * A modal dialog for entering one feed URL, testing it and confirming it. Both Test and OK fetch
 * the URL through an RSSFeed built from the connection settings' proxy. When the fetch throws
 * RSSException, ModifyFailedFeedToRetry may supply an alternate URL; that URL is tried once and,
 * if it succeeds, written back into the text box. URLs that pass Test go into _validated_urls, so
 * OK does not fetch them a second time. Set.URL changes only when OK finishes without an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BackgroundSwitcher {
  public class RSSDialog : DialogBase {
    private BackgroundSwitcherConnectionSettings _connection_settings;
    private IContainer components;
    private Button _ok_button;
    private Button _cancel_button;
    private GroupBox _group;
    private PictureBox _feed_icon;
    private Label _url_label;
    private TextBox _url_edit;
    private Button _test_button;
    private LinkLabel _description_link;
    private FlowLayoutPanel _flow_panel;
    private Panel panel1;
    private Panel panel2;
    /// <summary>
    /// Load copies Set.URL into the text box, and OK writes the confirmed URL back to Set.
    /// </summary>
    private RSSFeedSet _set = new RSSFeedSet();
    /// <summary>
    /// Matched exactly and case-sensitively by List.Contains, so changing only the letter case
    /// forces OK to fetch the URL again.
    /// </summary>
    private List<string> _validated_urls = new List<string>();

    public RSSDialog() {
      InitializeComponent();
    }

    public RSSFeedSet Set {
      get { return _set; }
      set { _set = value; }
    }

    /// <summary>
    /// Write-only, and read on every Test or OK fetch to build the proxy.
    /// </summary>
    public BackgroundSwitcherConnectionSettings ConnectionSettings {
      set { _connection_settings = value; }
    }

    protected override string TopicURL {
      get { return Help.FeedsDialog; }
    }

    private void RSSDialog_Load(object sender, EventArgs e) {
      if (Globals.UILanguage == "zh") {
        _test_button.Height += 3;
      }
      Text = Resources.RSSDialogTitle;
      SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
      SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
      SetTextAndTooltip(_url_label, Resources.URLLabel, null);
      SetTextAndTooltip(_description_link, Resources.FeedInstructionsLabel, null);
      SetTextAndTooltip(_url_edit, null, Resources.FeedTextBoxTooltip);
      SetTextAndTooltip(_test_button, Resources.Test, Resources.FeedURLTestButtonTooltip);
      // Each dimension is scaled for DPI and then capped at 256 pixels.
      _feed_icon.Size = new Size(Math.Min(256, Extensions.ScaleForDPI(_feed_icon.Size.Width)), Math.Min(256, Extensions.ScaleForDPI(_feed_icon.Size.Height)));
      _feed_icon.Image = Extensions.GetScaledImage(_feed_icon.Image);
      _test_button.Image = Extensions.GetScaledImage(_test_button.Image);
      _url_edit.Text = Set.URL;

      // The form was laid out for a 6-pixel font width, so a width of 9 gives scale 1.5 and a link
      // width of Math.Round(679.5), which is 680.
      float scale = AutoScaleDimensions.Width / 6f;
      if (scale > 1f) {
        _description_link.Width = Convert.ToInt32(Math.Round((double)(453f * scale)));
      }
      // The dialog grows by exactly as much as the label grew when its text wrapped.
      int original_height = _description_link.Height;
      DialogBase.ResizeLabelHeightToFitString(_description_link);
      Height += _description_link.Height - original_height;
      if (scale > 1f) {
        // At scale 1.5 this adds 60 pixels on Windows 10 and later, and 45 pixels otherwise.
        float extra_height = Globals.Windows10OrAbove ? 40f : 30f;
        Height += Convert.ToInt32(Math.Round((double)(extra_height * scale)));
      }
    }

    private static void ShowTestResult(int photo_count) {
      // The newline and the photo count are the format arguments for whichever message is chosen.
      string format = photo_count > 0 ? Resources.ValidFeedMessage : Resources.ValidFeedNoPhotosMessage;
      MessageBox.Show(string.Format(CultureInfo.CurrentCulture, format, Environment.NewLine, photo_count), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// Only RSSException leads to a retry; any other error, or an RSSException with no retry URL,
    /// goes to the outer catch and is shown to the user.
    /// </summary>
    private void _test_button_Click(object sender, EventArgs e) {
      Cursor = Cursors.WaitCursor;
      string url = _url_edit.Text;
      try {
        using (RSSFeed feed = new RSSFeed(WebConnection.GetCustomProxy(_connection_settings))) {
          feed.SuppressFeedCache = true;
          try {
            List<RSSPhoto> photos = feed.GetPhotosFromURL(url);
            ShowTestResult(photos.Count);
          } catch (RSSException) {
            string retry_url = ModifyFailedFeedToRetry(url);
            if (string.IsNullOrEmpty(retry_url)) {
              throw;
            }
            List<RSSPhoto> photos = feed.GetPhotosFromURL(retry_url);
            ShowTestResult(photos.Count);
            // The retried URL replaces the user's text, so the URL that actually worked is the one
            // recorded as validated.
            _url_edit.Text = retry_url;
            url = _url_edit.Text;
          }
          // Reaching this point means one of the fetches returned without error.
          if (!_validated_urls.Contains(url)) {
            _validated_urls.Add(url);
          }
        }
      } catch (Exception error) {
        MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FailedToValidateFeedMessage, Environment.NewLine, error.Message), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// The fetch is skipped when the exact text already passed Test; a rethrown RSSException lands
    /// in the catch below.
    /// </summary>
    private void _ok_button_Click(object sender, EventArgs e) {
      Cursor = Cursors.WaitCursor;
      string url = _url_edit.Text;
      try {
        if (!_validated_urls.Contains(url)) {
          using (RSSFeed feed = new RSSFeed(WebConnection.GetCustomProxy(_connection_settings))) {
            feed.SuppressFeedCache = true;
            try {
              feed.GetPhotosFromURL(url);
            } catch (RSSException) {
              string retry_url = ModifyFailedFeedToRetry(url);
              if (string.IsNullOrEmpty(retry_url)) {
                throw;
              }
              feed.GetPhotosFromURL(retry_url);
              _url_edit.Text = retry_url;
            }
          }
        }
      } catch (Exception error) {
        MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FailedToValidateFeedMessage, Environment.NewLine, error.Message), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        // None keeps the dialog open after a failed check.
        DialogResult = DialogResult.None;
        return;
      } finally {
        // This runs on the early return too, so the wait cursor never stays after a failure.
        Cursor = Cursors.Default;
      }
      // The text box is read here rather than url, so a successful retry URL is what gets saved.
      Set.URL = _url_edit.Text;
      DialogResult = DialogResult.OK;
    }

    private void _description_link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      DialogBase.LaunchURL(e.Link.LinkData.ToString());
    }

    private void _url_edit_DragEnter(object sender, DragEventArgs e) {
      e.Effect = DragDropEffects.None;
      if (e.Data.GetDataPresent(DataFormats.Text) && !Globals.Crashed) {
        string text = e.Data.GetData(DataFormats.Text).ToString();
        if (Regex.Match(text, @"^http[s]?:\/\/").Success) {
          e.Effect = DragDropEffects.Copy;
        }
      }
    }

    private void _url_edit_DragDrop(object sender, DragEventArgs e) {
      if (e.Data.GetDataPresent(DataFormats.Text)) {
        string text = e.Data.GetData(DataFormats.Text).ToString();
        // The scheme check is repeated here before the dropped text replaces the box's content.
        if (Regex.Match(text, @"^http[s]?:\/\/").Success) {
          _url_edit.Text = text;
        }
      }
    }

    private static string ModifyFailedFeedToRetry(string url) {
      if (Regex.Match(url, @"^http[s]?:\/\/(www\.)?ipernity\.com").Success) {
        return url + "&format=rss";
      }
      return string.Empty;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Load later overwrites the control texts set here with resource strings.
    /// </summary>
    private void InitializeComponent() {
      _ok_button = new Button();
      _cancel_button = new Button();
      _group = new GroupBox();
      _flow_panel = new FlowLayoutPanel();
      panel1 = new Panel();
      _description_link = new LinkLabel();
      _feed_icon = new PictureBox();
      panel2 = new Panel();
      _test_button = new Button();
      _url_edit = new TextBox();
      _url_label = new Label();
      _group.SuspendLayout();
      _flow_panel.SuspendLayout();
      panel1.SuspendLayout();
      ((ISupportInitialize)_feed_icon).BeginInit();
      panel2.SuspendLayout();
      SuspendLayout();
      // 
      // _ok_button
      // 
      _ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      // No DialogResult on OK: the handler sets it once the feed checks out (Mono would close at once).
      _ok_button.FlatStyle = FlatStyle.System;
      _ok_button.Location = new Point(363, 136);
      _ok_button.Name = "_ok_button";
      _ok_button.Size = new Size(75, 23);
      _ok_button.TabIndex = 40;
      _ok_button.Text = "###";
      _ok_button.Click += new EventHandler(_ok_button_Click);
      // 
      // _cancel_button
      // 
      _cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _cancel_button.DialogResult = DialogResult.Cancel;
      _cancel_button.FlatStyle = FlatStyle.System;
      _cancel_button.Location = new Point(441, 136);
      _cancel_button.Name = "_cancel_button";
      _cancel_button.Size = new Size(75, 23);
      _cancel_button.TabIndex = 41;
      _cancel_button.Text = "###";
      // 
      // _group
      // 
      _group.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _group.Controls.Add(_flow_panel);
      _group.Location = new Point(7, 5);
      _group.Name = "_group";
      _group.Size = new Size(506, 124);
      _group.TabIndex = 39;
      _group.TabStop = false;
      // 
      // _flow_panel
      // 
      _flow_panel.AutoSize = true;
      _flow_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _flow_panel.Controls.Add(panel1);
      _flow_panel.Controls.Add(panel2);
      _flow_panel.FlowDirection = FlowDirection.TopDown;
      _flow_panel.Location = new Point(4, 11);
      _flow_panel.Margin = new Padding(0);
      _flow_panel.Name = "_flow_panel";
      _flow_panel.Size = new Size(488, 105);
      _flow_panel.TabIndex = 42;
      _flow_panel.WrapContents = false;
      // 
      // panel1
      // 
      panel1.AutoSize = true;
      panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      panel1.Controls.Add(_description_link);
      panel1.Controls.Add(_feed_icon);
      panel1.Location = new Point(1, 1);
      panel1.Margin = new Padding(1, 1, 1, 4);
      panel1.Name = "panel1";
      panel1.Size = new Size(486, 44);
      panel1.TabIndex = 0;
      // 
      // _description_link
      // 
      _description_link.Location = new Point(3, 2);
      _description_link.Name = "_description_link";
      _description_link.Size = new Size(453, 42);
      _description_link.TabIndex = 42;
      _description_link.TabStop = true;
      _description_link.Text = "###";
      _description_link.LinkClicked += new LinkLabelLinkClickedEventHandler(_description_link_LinkClicked);
      // 
      // _feed_icon
      // 
      _feed_icon.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      _feed_icon.Image = Images.rssfeed;
      _feed_icon.Location = new Point(462, 3);
      _feed_icon.Name = "_feed_icon";
      _feed_icon.Size = new Size(24, 24);
      _feed_icon.SizeMode = PictureBoxSizeMode.AutoSize;
      _feed_icon.TabIndex = 0;
      _feed_icon.TabStop = false;
      // 
      // panel2
      // 
      panel2.AutoSize = true;
      panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      panel2.Controls.Add(_test_button);
      panel2.Controls.Add(_url_edit);
      panel2.Controls.Add(_url_label);
      panel2.Location = new Point(1, 50);
      panel2.Margin = new Padding(1);
      panel2.Name = "panel2";
      panel2.Size = new Size(486, 54);
      panel2.TabIndex = 43;
      // 
      // _test_button
      // 
      _test_button.Image = Images.tick;
      _test_button.Location = new Point(42, 28);
      _test_button.Name = "_test_button";
      _test_button.Size = new Size(75, 23);
      _test_button.TabIndex = 4;
      _test_button.Text = "###";
      _test_button.TextImageRelation = TextImageRelation.ImageBeforeText;
      _test_button.UseVisualStyleBackColor = true;
      _test_button.Click += new EventHandler(_test_button_Click);
      // 
      // _url_edit
      // 
      _url_edit.AllowDrop = true;
      _url_edit.Location = new Point(42, 3);
      _url_edit.Name = "_url_edit";
      _url_edit.Size = new Size(441, 20);
      _url_edit.TabIndex = 3;
      _url_edit.DragDrop += new DragEventHandler(_url_edit_DragDrop);
      _url_edit.DragEnter += new DragEventHandler(_url_edit_DragEnter);
      // 
      // _url_label
      // 
      _url_label.AutoSize = true;
      _url_label.Location = new Point(3, 5);
      _url_label.Name = "_url_label";
      _url_label.Size = new Size(28, 13);
      _url_label.TabIndex = 2;
      _url_label.Text = "###";
      // 
      // RSSDialog
      // 
      AcceptButton = _ok_button;
      AllowDrop = true;
      AutoScaleDimensions = new SizeF(6f, 13f);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = _cancel_button;
      ClientSize = new Size(523, 164);
      Controls.Add(_ok_button);
      Controls.Add(_cancel_button);
      Controls.Add(_group);
      Name = "RSSDialog";
      ShowInTaskbar = false;
      Text = "###";
      Load += new EventHandler(RSSDialog_Load);
      _group.ResumeLayout(false);
      _group.PerformLayout();
      _flow_panel.ResumeLayout(false);
      _flow_panel.PerformLayout();
      panel1.ResumeLayout(false);
      panel1.PerformLayout();
      ((ISupportInitialize)_feed_icon).EndInit();
      panel2.ResumeLayout(false);
      panel2.PerformLayout();
      ResumeLayout(false);
    }
  }
}
