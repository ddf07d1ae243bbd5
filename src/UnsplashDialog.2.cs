/*
 * Edits one Unsplash photo set in a dialog. On Load, the set's SearchType is mapped onto the
 * source combo and, for user sources, onto the sort combo. UpdatePanels then shows only the rows
 * that fit those two indexes and shrinks the form to match. On OK, the input is checked, which
 * includes a live lookup of the typed user name, and PhotoSet is rebuilt from the combo indexes.
 * Every Unsplash request goes through a proxy built from the settings passed to
 * ConnectionSettings. CurrentCollection carries the picked collection between the picker and OK,
 * and _loading stops UpdatePanels from clearing that collection while Load restores it.
 */
namespace BackgroundSwitcher;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

/// <summary>
///     Picture set configuration dialog.
/// </summary>
public class UnsplashDialog : DialogBase
{
    /// <summary>
    ///     Container for designer generated stuff.
    /// </summary>
    private IContainer components;

    /// <summary>
    ///     Homepage link.
    /// </summary>
    private LinkLabel _link;

    private Button _ok_button;
    private Button _cancel_button;
    private GroupBox _group_box;
    private FlowLayoutPanel _flow_panel;
    private Panel _source_panel;
    private ComboBox _source_combo;
    private Label _source_label;
    private Panel _search_panel;
    private Label _search_label;
    private TextBox _search_text;
    private Panel _sort_panel;
    /// <summary>
    /// Positions follow the add order in the Load handler: 0 fresh, 1 popular, 2 favourites, 3
    /// collection. The Load mapping, the OK handler, validation and UpdatePanels all compare
    /// against these numbers, so reordering the items breaks all four.
    /// </summary>
    private ComboBox _sort_combo;
    private Label _show_label;
    private Panel _user_panel;
    private Label _user_label;
    private TextBox _user_text;
    private Button _user_check_button;
    private Panel _collection_panel;
    private Button _collection_button;
    private TextBox _collection_edit;

    /// <summary>
    ///     Settings copy of the connection info.
    /// </summary>
    private BackgroundSwitcherConnectionSettings _connection_settings;

    /// <summary>
    ///     Unstretached size of the dialog.
    /// </summary>
    private Size _original_size;

    /// <summary>
    ///     This dialog's settings.
    /// </summary>
    private UnsplashPhotoSet _photoset = new();

    /// <summary>
    ///     Settings copy of the picture sets.
    /// </summary>
    private BackgroundSwitcherSettings _settings;

    /// <summary>
    ///     Track when we're loading.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Current collection selected
    /// </summary>
    private UnsplashCollection CurrentCollection = new();


    /// <summary>
    ///     Initializes a new instance of the <see cref="UnsplashDialog" /> class.
    /// </summary>
    public UnsplashDialog()
    {
        // Builds the controls and wires their handlers, including Load. The visible texts are set
        // in the Load handler, not here.
        this.InitializeComponent();
    }

    /// <summary>
    ///     Gets or sets the photo set.
    /// </summary>
    /// <value>
    ///     The photo set.
    /// </value>
    public UnsplashPhotoSet PhotoSet
    {
        // The OK handler replaces this instance with a new one, so a caller must read PhotoSet
        // back after OK rather than keep the object it passed in.
        get => this._photoset;
        set => this._photoset = value;
    }

    /// <summary>
    ///     Copy of the connection settings.
    /// </summary>
    /// <value>
    ///     The connection settings.
    /// </value>
    public BackgroundSwitcherConnectionSettings ConnectionSettings
    {
        // Feeds WebConnection.GetCustomProxy for every Unsplash request this dialog makes: user
        // check, validation and the collection list.
        set => this._connection_settings = value;
    }

    /// <summary>
    ///     Copy of the app settings.
    /// </summary>
    /// <value>
    ///     The settings.
    /// </value>
    public BackgroundSwitcherSettings Settings
    {
        set => this._settings = value;
    }

    /// <summary>
    ///     Gets the help URL.
    /// </summary>
    /// <value>
    ///     The help URL.
    /// </value>
    protected override string TopicURL => Help.UnsplashDialog;


    /// <summary>
    ///     Handles the Load event of the UnsplashDialog control.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void UnsplashDialog_Load(object sender, EventArgs e)
    {
        // Setting combo indexes below raises SelectedIndexChanged and so runs UpdatePanels. While
        // this flag is true, those calls keep the collection being restored instead of clearing
        // it.
        this._loading = true;
        // Must be captured before any SelectedIndex is set, because the handlers call
        // UpdatePanels, which subtracts hidden panel heights from this baseline. Working from a
        // fixed baseline also keeps repeated calls from shrinking the form again and again.
        this._original_size = this.Size;

        // Populate the search type combo boxes.
        this._source_combo.Items.Add(string.Format(Resources.NewestXPhotos, Unsplash.MaxPhotos));
        this._source_combo.Items.Add(Resources.PopularPhotos);
        this._source_combo.Items.Add(Resources.FlickrUserModeText);
        this._source_combo.Items.Add(Resources.ModePerson);

        this._sort_combo.Items.Add(Resources.FreshPhotos);
        this._sort_combo.Items.Add(Resources.PopularPhotos);
        this._sort_combo.Items.Add(Resources.FlickrUserModeFavourites);
        this._sort_combo.Items.Add(Resources.ChooseCollection);

        // Gives the sort combo a valid index even for sources that never use it, so the OK
        // handler's nested switch always finds a case when source index 3 is chosen.
        this._sort_combo.SelectedIndex = 0;

        // Setup the labels.
        this.Text = Resources.AddEditXPhotos.FormatQuick(Unsplash.Source);
        this.SetTextAndTooltip(this._source_label, Resources.ChooseFrom);
        this.SetTextAndTooltip(this._search_label, Resources.ModeLabel);
        this.SetTextAndTooltip(this._user_label, Resources.UserNameLabel);
        this.SetTextAndTooltip(this._show_label, Resources.ModeLabel);
        this.SetTextAndTooltip(this._ok_button, Resources.OKButtonText);
        this.SetTextAndTooltip(this._cancel_button, Resources.Cancel);
        this.SetTextAndTooltip(this._search_label, Resources.SearchTerms);

        this.SetTextAndTooltip(this._link, Resources.GoToX.FormatQuick("unsplash.com"), Resources.HomepageLinkTooltip);

        this._user_check_button.Image = Images.tick.GetScaledImage();

        // Shift some stuff if the language is weird.
        var language = Globals.UILanguage;
        // For these two UI languages, every input control moves 40 pixels right, and the form and
        // the user panel grow 40 pixels wider. The other panels keep their designer width.
        if (language == "hu" || language == "uk")
        {
            this._source_combo.Left += 40;
            this._search_text.Left += 40;
            this._user_text.Left += 40;
            this._user_check_button.Left += 40;
            this._sort_combo.Left += 40;

            this.Width += 40;
            this._user_panel.Width += 40;
        }

        // Add the link.
        this._link.Links.Add(0, this._link.Text.Length, URLsAndKeys.UnsplashUrl);

        // Setup the lists.
        switch (this.PhotoSet.SearchType)
        {
            // Source indexes 0 to 2 map one to one. The four user search types all share source
            // index 3 and differ only by sort index 0 to 3.
            case UnsplashSource.Newest:
                this._source_combo.SelectedIndex = 0;
                break;

            case UnsplashSource.Popular:
                this._source_combo.SelectedIndex = 1;
                break;

            case UnsplashSource.SearchTerms:
                this._source_combo.SelectedIndex = 2;
                this._search_text.Text = this.PhotoSet.SearchTerms;
                break;

            case UnsplashSource.UserNewest:
                this._source_combo.SelectedIndex = 3;
                this._user_text.Text = this.PhotoSet.UserName;
                this._sort_combo.SelectedIndex = 0;
                break;

            case UnsplashSource.UserPopular:
                this._source_combo.SelectedIndex = 3;
                this._user_text.Text = this.PhotoSet.UserName;
                this._sort_combo.SelectedIndex = 1;
                break;

            case UnsplashSource.UserLikes:
                this._source_combo.SelectedIndex = 3;
                this._user_text.Text = this.PhotoSet.UserName;
                this._sort_combo.SelectedIndex = 2;
                break;

            case UnsplashSource.UserCollection:
                this._source_combo.SelectedIndex = 3;
                this._user_text.Text = this.PhotoSet.UserName;
                // The stored collection is kept even when it is not set. Its title only reaches
                // the read-only box when IsSet is true.
                this.CurrentCollection = this.PhotoSet.FeaturedCollection;

                if (this.PhotoSet.FeaturedCollection.IsSet)
                {
                    this._collection_edit.Text = this.PhotoSet.FeaturedCollection.Title;
                }

                this._sort_combo.SelectedIndex = 3;

                break;
                
            // Any other type, including FeaturedCollection, has no entry of its own here and opens
            // as newest photos.
            default:
                this._source_combo.SelectedIndex = 0;
                break;
        }

        // Show and hide stuff.
        this.UpdatePanels();

        // Done loading now.
        this._loading = false;
        // Runs after UpdatePanels has fixed the height, so the centred position uses the final
        // size.
        this.CenterToParent();
    }

    /// <summary>
    ///     Handles the Click event of the OK button.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _ok_button_Click(object sender, EventArgs e)
    {
        // Can we close now?
        if (this.ValidateUserInput())
        {
            // Setup our set.
            var enabled = this.PhotoSet.Enabled;
            // A fresh set is built so that no field from the old search type survives, such as old
            // search terms after a switch to popular. Enabled is the only value carried over.
            this.PhotoSet = new UnsplashPhotoSet();
            this.PhotoSet.Enabled = enabled;

            switch (this._source_combo.SelectedIndex)
            {
                // Newest.
                case 0:
                    this.PhotoSet.SearchType = UnsplashSource.Newest;
                    break;

                // Most Humoungous.
                case 1:
                    this.PhotoSet.SearchType = UnsplashSource.Popular;
                    break;

                // Search.
                case 2:
                    this.PhotoSet.SearchType = UnsplashSource.SearchTerms;
                    this.PhotoSet.SearchTerms = this._search_text.Text;
                    break;

                // User.
                case 3:
                    // Sort index 3 is the only branch that stores CurrentCollection. The other
                    // user modes leave FeaturedCollection at the new set's default.
                    switch (this._sort_combo.SelectedIndex)
                    {
                        // Newest.
                        case 0:
                            this.PhotoSet.SearchType = UnsplashSource.UserNewest;
                            break;

                        // Most humoungous.
                        case 1:
                            this.PhotoSet.SearchType = UnsplashSource.UserPopular;
                            break;

                        // Faves.
                        case 2:
                            this.PhotoSet.SearchType = UnsplashSource.UserLikes;
                            break;

                        // Album.
                        case 3:
                            this.PhotoSet.SearchType = UnsplashSource.UserCollection;
                            this.PhotoSet.FeaturedCollection = this.CurrentCollection;
                            break;
                    }

                    // The typed user name is stored for every sort mode under source index 3.
                    this.PhotoSet.UserName = this._user_text.Text;
                    break;
            }

            // The OK button already has DialogResult.OK from the designer. Setting None in the
            // failure branch is what keeps the form open after the message box.
            this.DialogResult = DialogResult.OK;
        }
        else
        {
            this.DialogResult = DialogResult.None;
        }
    }

    /// <summary>
    ///     Validates the user input.
    /// </summary>
    /// <returns>True if they entered sensible data, false if not.</returns>
    private bool ValidateUserInput()
    {
        // Each failing check overwrites this value, so only the last failing check's message is
        // shown. The user name lookup comes after the empty-name check and can replace that
        // message with its own.
        var error_message = string.Empty;

        // Don't allow no search.
        if (this._search_panel.Visible && string.IsNullOrEmpty(this._search_text.Text))
        {
            error_message = Resources.EnterSearchTermsMessage;
        }

        // Don't allow not filled out user name fields.
        if (this._user_panel.Visible)
        {
            if (string.IsNullOrEmpty(this._user_text.Text))
            {
                error_message = Resources.EnterUserNameToChoosePhotos;
            }

            // Runs synchronously on OK with the typed name. Any exception, not only Unsplash ones,
            // fails validation and shows that exception's message.
            try
            {
                using Unsplash uns = new(WebConnection.GetCustomProxy(this._connection_settings));
                _ = uns.GetUsersNewestPhotos(this._user_text.Text);
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
            }
        }
 
        // No surfing off into the corners, now.
        if (!this.CurrentCollection.IsSet)
        {
            // A collection is required when the user source is paired with sort index 3 or when
            // the source index is 4. In all other cases an unset CurrentCollection is allowed.
            if (((this._source_combo.SelectedIndex == 3) && (this._sort_combo.SelectedIndex == 3)) ||
                (this._source_combo.SelectedIndex == 4))
            {
                error_message = Resources.ChooseAlbumFromList;
            }
        }

        // Any errors to show?
        if (string.IsNullOrEmpty(error_message))
        {
            return true;
        }

        MessageBox.Show(error_message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return false;
    }

    /// <summary>
    ///     Handles the LinkClicked event of the Link control.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) =>
        LaunchURL(e.Link.LinkData.ToString());

    /// <summary>
    ///     Handles the SelectedIndexChanged event of the _source_combo control.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _source_combo_SelectedIndexChanged(object sender, EventArgs e) => this.UpdatePanels();

    /// <summary>
    ///     Update the panels on the form.
    /// </summary>
    private void UpdatePanels()
    {
        // Remove the album when the user is selecting another source.
        if (!this._loading)
        {
            // Once loading is over, any source or sort change drops the picked collection and
            // blanks its box, so a collection picked for one user or mode is never saved with
            // another.
            this._collection_edit.Text = string.Empty;
            this.CurrentCollection = new UnsplashCollection();
        }

        // Hide and show what we need to, primarily the search combo index.
        this._search_panel.Visible = this._source_combo.SelectedIndex == 2;
        this._sort_panel.Visible = (this._source_combo.SelectedIndex == 3);
        this._user_panel.Visible = (this._source_combo.SelectedIndex == 3);
        // The collection row shows for source index 4, or for the user source with sort index 3.
        // Validation and the collection button treat these same two cases as collection modes.
        this._collection_panel.Visible = (this._source_combo.SelectedIndex == 4)
                                         || ((this._source_combo.SelectedIndex == 3) &&
                                             (this._sort_combo.SelectedIndex == 3));

        // Recalculate the size of the dialog.
        int height = this._original_size.Height;
        // The panels sit in a top-down flow layout, so hiding one moves the rows below it up. The
        // form then loses exactly that panel's height. With the designer's 26-pixel panels, newest
        // photos hides four rows and removes 104 pixels, while a user collection hides only the
        // search row and removes 26.
        if (!this._search_panel.Visible)
        {
            height -= this._search_panel.Height;
        }

        if (!this._sort_panel.Visible)
        {
            height -= this._sort_panel.Height;
        }

        if (!this._user_panel.Visible)
        {
            height -= this._user_panel.Height;
        }

        if (!this._collection_panel.Visible)
        {
            height -= this._collection_panel.Height;
        }

        this.Height = height;
    }

    /// <summary>
    ///     Click of the check user name button.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _user_check_button_Click(object sender, EventArgs e)
    {
        // Change cursor, we don't know how long this will take.
        this.Cursor = Cursors.WaitCursor;

        // Grab out the user name.
        string user_name = this._user_text.Text;

        // Check this user name.
        try
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(user_name))
            {
                // Throwing here sends an empty name down the same catch path as a failed lookup,
                // so both show the same error format.
                throw new UnsplashException(Resources.EnterUserNameToChoosePhotos);
            }

            // Hit it.
            using (Unsplash uns = new(WebConnection.GetCustomProxy(this._connection_settings)))
            {
                // The photos are discarded. The test only cares whether the lookup throws.
                _ = uns.GetUsersNewestPhotos(user_name);
            }

            MessageBox.Show(Resources.TestSuccessful,
                Resources.ApplicationTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }
        catch (Exception ex)
        {
            // Any exception becomes this error box. The wait cursor is reset after the catch, so
            // it is restored on both paths.
            MessageBox.Show(string.Format(Resources.FlickrError, ex.Message),
                Resources.ApplicationTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }

        // Switch cursor back.
        this.Cursor = Cursors.Default;
    }

    /// <summary>
    ///     Select an album for this photo set.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _collection_button_Click(object sender, EventArgs e)
    {
        try
        {
            // Find the photosets.
            List<UnsplashCollection> collections = new();

            using (Unsplash uns = new(WebConnection.GetCustomProxy(this._connection_settings)))
            {
                // With the user source, that user's collections are listed, and an empty name
                // stops the fetch. Any other source lists the featured collections.
                if (this._source_combo.SelectedIndex == 3)
                {
                    if (string.IsNullOrEmpty(this._user_text.Text))
                    {
                        throw new UnsplashException(Resources.InvalidUserCredentials);
                    }

                    collections.AddRange(uns.GetUserCollections(this._user_text.Text));
                }
                else
                {
                    collections.AddRange(uns.GetFeaturedCollections());
                }
            }

            // Let them pick one.
            using PhotoSetDialog dlg = new(new ArrayList(collections))
            {
                SetId = this.CurrentCollection.Id,
                SetTitle = this.CurrentCollection.Title,
                Text = Resources.PickAnAlbum
            };

            // The picker opens with the current collection's id and title preselected. On OK, the
            // returned SetId is matched case-insensitively against the fetched list. First throws
            // if nothing matches, and the catch below reports that without changing
            // CurrentCollection.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Update this instance.
                this.CurrentCollection = collections.Where(set => string.Compare(set.Id, dlg.SetId, StringComparison.InvariantCultureIgnoreCase) == 0).First();

                this._collection_edit.Text = this.CurrentCollection.ToString();
            }
        }
        catch (Exception ex)
        {
            // Covers both fetch and pick failures. The earlier collection and its box stay as they
            // were.
            MessageBox.Show(string.Format(Resources.FlickrError, ex.Message),
                Resources.ApplicationTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Change some stuff.
    /// </summary>
    /// <param name="sender">Standard.</param>
    /// <param name="e">Standard.</param>
    private void _sort_combo_SelectedIndexChanged(object sender, EventArgs e) => this.UpdatePanels();

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // Only runs the container's cleanup on an explicit dispose and when a container exists.
        // The base call follows in every case.
        if (disposing && this.components is not null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Lays out the five rows (source, search, user, sort, collection) inside a top-down
    /// FlowLayoutPanel. The OK and Cancel buttons are the form's accept and cancel buttons and
    /// carry their own DialogResult values. Both combos are drop-down lists, so their index always
    /// refers to one of the added items.
    /// </summary>
    private void InitializeComponent()
    {
            this._link = new System.Windows.Forms.LinkLabel();
            this._ok_button = new System.Windows.Forms.Button();
            this._cancel_button = new System.Windows.Forms.Button();
            this._group_box = new System.Windows.Forms.GroupBox();
            this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
            this._source_panel = new System.Windows.Forms.Panel();
            this._source_combo = new System.Windows.Forms.ComboBox();
            this._source_label = new System.Windows.Forms.Label();
            this._search_panel = new System.Windows.Forms.Panel();
            this._search_label = new System.Windows.Forms.Label();
            this._search_text = new System.Windows.Forms.TextBox();
            this._user_panel = new System.Windows.Forms.Panel();
            this._user_check_button = new System.Windows.Forms.Button();
            this._user_label = new System.Windows.Forms.Label();
            this._user_text = new System.Windows.Forms.TextBox();
            this._sort_panel = new System.Windows.Forms.Panel();
            this._sort_combo = new System.Windows.Forms.ComboBox();
            this._show_label = new System.Windows.Forms.Label();
            this._collection_panel = new System.Windows.Forms.Panel();
            this._collection_button = new System.Windows.Forms.Button();
            this._collection_edit = new System.Windows.Forms.TextBox();
            this._group_box.SuspendLayout();
            this._flow_panel.SuspendLayout();
            this._source_panel.SuspendLayout();
            this._search_panel.SuspendLayout();
            this._user_panel.SuspendLayout();
            this._sort_panel.SuspendLayout();
            this._collection_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _link
            // 
            this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._link.AutoSize = true;
            this._link.Location = new System.Drawing.Point(11, 185);
            this._link.Name = "_link";
            this._link.Size = new System.Drawing.Size(28, 13);
            this._link.TabIndex = 4;
            this._link.TabStop = true;
            this._link.Text = "###";
            this._link.VisitedLinkColor = System.Drawing.Color.Blue;
            this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(254, 182);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 6;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(332, 182);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 7;
            this._cancel_button.Text = "###";
            // 
            // _group_box
            // 
            this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._group_box.Controls.Add(this._flow_panel);
            this._group_box.Location = new System.Drawing.Point(8, 5);
            this._group_box.Name = "_group_box";
            this._group_box.Size = new System.Drawing.Size(398, 169);
            this._group_box.TabIndex = 5;
            this._group_box.TabStop = false;
            // 
            // _flow_panel
            // 
            this._flow_panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._flow_panel.AutoSize = true;
            this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._flow_panel.Controls.Add(this._source_panel);
            this._flow_panel.Controls.Add(this._search_panel);
            this._flow_panel.Controls.Add(this._user_panel);
            this._flow_panel.Controls.Add(this._sort_panel);
            this._flow_panel.Controls.Add(this._collection_panel);
            this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._flow_panel.Location = new System.Drawing.Point(2, 19);
            this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
            this._flow_panel.Name = "_flow_panel";
            this._flow_panel.Size = new System.Drawing.Size(393, 140);
            this._flow_panel.TabIndex = 0;
            // 
            // _source_panel
            // 
            this._source_panel.Controls.Add(this._source_combo);
            this._source_panel.Controls.Add(this._source_label);
            this._source_panel.Location = new System.Drawing.Point(1, 1);
            this._source_panel.Margin = new System.Windows.Forms.Padding(1);
            this._source_panel.Name = "_source_panel";
            this._source_panel.Size = new System.Drawing.Size(391, 26);
            this._source_panel.TabIndex = 0;
            // 
            // _source_combo
            // 
            this._source_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._source_combo.FormattingEnabled = true;
            this._source_combo.Location = new System.Drawing.Point(95, 2);
            this._source_combo.Name = "_source_combo";
            this._source_combo.Size = new System.Drawing.Size(241, 21);
            this._source_combo.TabIndex = 0;
            this._source_combo.SelectedIndexChanged += new System.EventHandler(this._source_combo_SelectedIndexChanged);
            // 
            // _source_label
            // 
            this._source_label.AutoSize = true;
            this._source_label.Location = new System.Drawing.Point(6, 5);
            this._source_label.Name = "_source_label";
            this._source_label.Size = new System.Drawing.Size(28, 13);
            this._source_label.TabIndex = 8;
            this._source_label.Text = "###";
            // 
            // _search_panel
            // 
            this._search_panel.Controls.Add(this._search_label);
            this._search_panel.Controls.Add(this._search_text);
            this._search_panel.Location = new System.Drawing.Point(1, 29);
            this._search_panel.Margin = new System.Windows.Forms.Padding(1);
            this._search_panel.Name = "_search_panel";
            this._search_panel.Size = new System.Drawing.Size(391, 26);
            this._search_panel.TabIndex = 1;
            // 
            // _search_label
            // 
            this._search_label.AutoSize = true;
            this._search_label.Location = new System.Drawing.Point(6, 5);
            this._search_label.Name = "_search_label";
            this._search_label.Size = new System.Drawing.Size(28, 13);
            this._search_label.TabIndex = 10;
            this._search_label.Text = "###";
            // 
            // _search_text
            // 
            this._search_text.Location = new System.Drawing.Point(95, 2);
            this._search_text.Name = "_search_text";
            this._search_text.Size = new System.Drawing.Size(241, 20);
            this._search_text.TabIndex = 9;
            // 
            // _user_panel
            // 
            this._user_panel.Controls.Add(this._user_check_button);
            this._user_panel.Controls.Add(this._user_label);
            this._user_panel.Controls.Add(this._user_text);
            this._user_panel.Location = new System.Drawing.Point(1, 57);
            this._user_panel.Margin = new System.Windows.Forms.Padding(1);
            this._user_panel.Name = "_user_panel";
            this._user_panel.Size = new System.Drawing.Size(391, 26);
            this._user_panel.TabIndex = 11;
            // 
            // _user_check_button
            // 
            this._user_check_button.Location = new System.Drawing.Point(340, 1);
            this._user_check_button.Name = "_user_check_button";
            this._user_check_button.Size = new System.Drawing.Size(24, 22);
            this._user_check_button.TabIndex = 11;
            this._user_check_button.UseVisualStyleBackColor = true;
            this._user_check_button.Click += new System.EventHandler(this._user_check_button_Click);
            // 
            // _user_label
            // 
            this._user_label.AutoSize = true;
            this._user_label.Location = new System.Drawing.Point(6, 5);
            this._user_label.Name = "_user_label";
            this._user_label.Size = new System.Drawing.Size(28, 13);
            this._user_label.TabIndex = 10;
            this._user_label.Text = "###";
            // 
            // _user_text
            // 
            this._user_text.Location = new System.Drawing.Point(95, 2);
            this._user_text.Name = "_user_text";
            this._user_text.Size = new System.Drawing.Size(241, 20);
            this._user_text.TabIndex = 9;
            // 
            // _sort_panel
            // 
            this._sort_panel.Controls.Add(this._sort_combo);
            this._sort_panel.Controls.Add(this._show_label);
            this._sort_panel.Location = new System.Drawing.Point(1, 85);
            this._sort_panel.Margin = new System.Windows.Forms.Padding(1);
            this._sort_panel.Name = "_sort_panel";
            this._sort_panel.Size = new System.Drawing.Size(391, 26);
            this._sort_panel.TabIndex = 9;
            // 
            // _sort_combo
            // 
            this._sort_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._sort_combo.FormattingEnabled = true;
            this._sort_combo.Location = new System.Drawing.Point(95, 2);
            this._sort_combo.Name = "_sort_combo";
            this._sort_combo.Size = new System.Drawing.Size(159, 21);
            this._sort_combo.TabIndex = 0;
            this._sort_combo.SelectedIndexChanged += new System.EventHandler(this._sort_combo_SelectedIndexChanged);
            // 
            // _show_label
            // 
            this._show_label.AutoSize = true;
            this._show_label.Location = new System.Drawing.Point(6, 5);
            this._show_label.Name = "_show_label";
            this._show_label.Size = new System.Drawing.Size(28, 13);
            this._show_label.TabIndex = 8;
            this._show_label.Text = "###";
            // 
            // _collection_panel
            // 
            this._collection_panel.Controls.Add(this._collection_button);
            this._collection_panel.Controls.Add(this._collection_edit);
            this._collection_panel.Location = new System.Drawing.Point(1, 113);
            this._collection_panel.Margin = new System.Windows.Forms.Padding(1);
            this._collection_panel.Name = "_collection_panel";
            this._collection_panel.Size = new System.Drawing.Size(391, 26);
            this._collection_panel.TabIndex = 8;
            // 
            // _collection_button
            // 
            this._collection_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._collection_button.Location = new System.Drawing.Point(340, 1);
            this._collection_button.Name = "_collection_button";
            this._collection_button.Size = new System.Drawing.Size(24, 22);
            this._collection_button.TabIndex = 12;
            this._collection_button.Text = "...";
            this._collection_button.Click += new System.EventHandler(this._collection_button_Click);
            // 
            // _collection_edit
            // 
            this._collection_edit.Location = new System.Drawing.Point(95, 2);
            this._collection_edit.Name = "_collection_edit";
            this._collection_edit.ReadOnly = true;
            this._collection_edit.Size = new System.Drawing.Size(241, 20);
            this._collection_edit.TabIndex = 11;
            // 
            // UnsplashDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(415, 210);
            this.Controls.Add(this._link);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._group_box);
            this.Name = "UnsplashDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new System.EventHandler(this.UnsplashDialog_Load);
            this._group_box.ResumeLayout(false);
            this._group_box.PerformLayout();
            this._flow_panel.ResumeLayout(false);
            this._source_panel.ResumeLayout(false);
            this._source_panel.PerformLayout();
            this._search_panel.ResumeLayout(false);
            this._search_panel.PerformLayout();
            this._user_panel.ResumeLayout(false);
            this._user_panel.PerformLayout();
            this._sort_panel.ResumeLayout(false);
            this._sort_panel.PerformLayout();
            this._collection_panel.ResumeLayout(false);
            this._collection_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
    }
    #endregion
}
