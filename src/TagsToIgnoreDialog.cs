/*
 * A dialog for editing a text of tags and an "ignore untagged" flag. The caller sets the public
 * fields TagsToIgnore and IgnoreUntagged before showing it. Load copies them into the controls,
 * and the OK handler copies the controls back. Cancel leaves the fields as they were.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace BackgroundSwitcher
  {
  public partial class TagsToIgnoreDialog : DialogBase
    {
    public TagsToIgnoreDialog()
      {
      this.InitializeComponent();
      }

    protected override string TopicURL
      {
      get { return Help.FlickrTagsToIgnoreDialog; }
      }

    private void TagsToIgnoreDialog_Load(object sender, EventArgs e)
      {
      // The designer puts placeholder text on each control, and these calls replace it with
      // resource strings at load time.
      this.SetTextAndTooltip(this, Resources.TagsToIgnoreTitle, null);
      this.SetTextAndTooltip(_group_box, Resources.TagsToIgnoreHeaderText, null);
      this.SetTextAndTooltip(_ok_button, Resources.OKButtonText, Resources.TagsToIgnoreOKButtonTooltip);
      this.SetTextAndTooltip(_cancel_button, Resources.Cancel, Resources.TagsToIgnoreCancelButtonTooltip);
      // The description resource is a format string, and Environment.NewLine is supplied as its
      // {0}.
      this.SetTextAndTooltip(_description_label, String.Format(CultureInfo.CurrentCulture, Resources.FlickrTagDescription, Environment.NewLine), null);
      this.SetTextAndTooltip(_ignore_untagged_checkbox, Resources.TagsToIgnoreIgnoreUntaggedCheckText, Resources.TagsToIgnoreIgnoreUntaggedCheckTooltip);

      _tags_edit.Text = TagsToIgnore;
      _ignore_untagged_checkbox.Checked = IgnoreUntagged;

      // Some UI languages need more room: "pl", "uk" and "pt" add 20 pixels of height, and "sv"
      // adds 75 of width. Any other code keeps the designer size.
      switch (Globals.UILanguage)
        {
        case "pl":
        case "uk":
        case "pt":
          this.Height += 20;
          break;

        case "sv":
          this.Width += 75;
          break;
        }

      // Centring comes after the resize so the dialog is centred at its final size.
      this.CenterToParent();
      }

    private void _ok_button_Click(object sender, EventArgs e)
      {
      // Only OK writes the fields back, so a cancelled dialog returns the values it was given.
      TagsToIgnore = _tags_edit.Text;
      IgnoreUntagged = _ignore_untagged_checkbox.Checked;
      this.DialogResult = DialogResult.OK;
      }

    public string TagsToIgnore;
    public bool IgnoreUntagged;
    }
  }
