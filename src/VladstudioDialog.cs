/*
 * Lets the user pick a Vladstudio keyword filter for a picture set once a usable keycode is
 * confirmed. On load it checks the keycode with the service. If there is none or the check fails,
 * it asks through AuthorisationDialog and closes as cancelled when nothing is supplied. It then
 * fills the keyword list according to whether the account is premium. The OK handler turns the
 * selection into a new VladPictureSet exposed through PictureSet. Settings, ConnectionSettings and
 * VladKeycode should be set before showing it, because the service calls and the authorisation
 * prompt use them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;


namespace BackgroundSwitcher
{
	public partial class VladstudioDialog
		: DialogBase
	{
		/// <summary>
		/// Replaced rather than edited when OK is pressed, so a caller holding the old object sees
		/// no change.
		/// </summary>
		private VladPictureSet _profile = new VladPictureSet();
		private BackgroundSwitcherSettings _settings;
		private BackgroundSwitcherConnectionSettings _connection_settings;

		public VladstudioDialog()
		{
			InitializeComponent();
		}

		public VladPictureSet PictureSet
		{
			get
			{
				return _profile;
			}
			set
			{
				_profile = value;
			}
		}

		public BackgroundSwitcherSettings Settings
		{
			set
			{
				_settings = value;
			}
		}

		public BackgroundSwitcherConnectionSettings ConnectionSettings
		{
			set
			{
				_connection_settings = value;
			}
		}

		public String VladKeycode
		{
			get;
			set;
		}

		public bool VladPremium
		{
			get;
			set;
		}

		override protected string TopicURL
		{
			get
			{
				return Help.VladstudioDialog;
			}
		}

		//  =============================================
		private void VladstudioDialog_Load(object sender, EventArgs e)
		{
			bool has_vlad_keycode = false;

			// An empty keycode skips the check. A VladException from GetUserInfo marks the keycode
			// unusable, leaving has_vlad_keycode false so the user is prompted.
			if (!string.IsNullOrEmpty(VladKeycode))
			{
				Cursor = Cursors.WaitCursor;

				try
				{
					using (Vladstudio vlad = new Vladstudio(VladKeycode, WebConnection.GetCustomProxy(_connection_settings)))
					{
						VladUser user_info = vlad.GetUserInfo();
						VladPremium = user_info.IsPremium;
						has_vlad_keycode = true;
					}
				}
				catch (VladException)
				{
				}

				Cursor = Cursors.Default;
			}

			if (!has_vlad_keycode)
			{
				// We don't have a keycode, so ask the user for one.
				AuthorisationDialog ad = new AuthorisationDialog();
				ad.Settings = _settings;
				ad.ConnectionSettings = _connection_settings;
				ad.Mode = AuthorisationDialog.ActiveMode.Vlad;

				// Only an OK result with a non-empty keycode is accepted; a blank keycode counts
				// as giving up.
				if (ad.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(ad.VladKeycode))
				{
					VladKeycode = ad.VladKeycode;
					VladPremium = ad.VladPremium;
				}
				else
				{
					// They gave us nothing so throw in the towel...
					DialogResult = DialogResult.Cancel;
					return;
				}
			}

			Text = Resources.VladDialogTitle;
			SetTextAndTooltip(_account_label, Resources.AccountType, null);
			SetTextAndTooltip(_group_box, Resources.FilterWallpapersBelow, null);
			SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
			SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
			SetTextAndTooltip(_keyword_label, Resources.Keyword, null);
			SetTextAndTooltip(_upgrade_button, Resources.Upgrade, null);
			SetTextAndTooltip(_link, Resources.GoToX.FormatQuick(Vladstudio.Source), null);
			// The URL is stored as the link's data and read back in _link_LinkClicked.
			_link.Links.Add(0, _link.Text.Length, URLsAndKeys.VladstudioURL);

			// Runs only after the keycode is settled, since it queries the service with
			// VladKeycode.
			PopulateKeywordAndCategoryLists();

			if (!string.IsNullOrEmpty(_profile.Keyword.KeyWord))
			{
				// Restores the set's saved keyword, matched against the list items by equality. An
				// empty keyword keeps the first entry selected.
				_keyword_combo.SelectedItem = _profile.Keyword;
			}

			CenterToParent();
		}

		//  =============================================
		private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LaunchURL(e.Link.LinkData.ToString());
		}

		//  =============================================
		private void PopulateKeywordAndCategoryLists()
		{
			// Index 0 is always a placeholder entry, either free wallpapers or all keywords, which
			// GetKeyword turns into an empty VladKeyword. Real keywords start at index 1.
			_keyword_combo.Items.Clear();

			// We will populate the combo box with keywords (filters on content)
			// This requires a premium account

			try
			{
				using (Vladstudio vlad = new Vladstudio(VladKeycode, WebConnection.GetCustomProxy(_connection_settings)))
				{
					VladUser user_info = vlad.GetUserInfo();

					if (!user_info.IsPremium)
					{
						_keyword_combo.Items.Add(Resources.FreeWallpapers);
						_upgrade_button.Visible = true;
						// Refresh is hidden in both branches; only the upgrade button makes it
						// visible.
						_refresh_button.Visible = false;
						_type_label.Text = Resources.Free;
					}
					else
					{
						_upgrade_button.Visible = false;
						_refresh_button.Visible = false;
						_type_label.Text = Resources.Premium;
						List<VladKeyword> keywords = vlad.GetKeywords();

						_keyword_combo.Items.Add(Resources.AllKeywords);

						foreach (VladKeyword keyword in keywords)
						{
							_keyword_combo.Items.Add(keyword);
						}
					}

					_keyword_combo.SelectedIndex = 0;
				}

				_keyword_panel.Enabled = true;
				_ok_button.Enabled = true;
			}
			catch (VladException vlad_e)
			{
				// On failure the keyword panel and OK are disabled, leaving Cancel as the way out,
				// and the service message is shown.
				_keyword_panel.Enabled = false;
				_ok_button.Enabled = false;
				_upgrade_button.Visible = false;
				_refresh_button.Visible = false;

				MessageBox.Show(vlad_e.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		//  =============================================
		private void _ok_button_Click(object sender, EventArgs e)
		{
			VladPictureSet new_profile = new VladPictureSet();
			// Only Enabled and the chosen keyword carry over; every other field is what a fresh
			// VladPictureSet starts with.
			new_profile.Enabled = _profile.Enabled;
			new_profile.Keyword = GetKeyword();
			_profile = new_profile;
			DialogResult = DialogResult.OK;
		}

		//  =============================================
		private VladKeyword GetKeyword()
		{
			// Index 0 maps to an empty keyword, meaning no filter. For a free account it is the
			// only choice.
			if (_keyword_combo.SelectedIndex == 0)
			{
				return new VladKeyword();
			}
			else
			{
				return _keyword_combo.SelectedItem as VladKeyword;
			}
		}

		//  =============================================
		private void _upgrade_button_Click(object sender, EventArgs e)
		{
			// Reveals refresh so the account can be queried again after the purchase page is
			// opened.
			_refresh_button.Visible = true;
			// The keycode is inserted into the purchase URL template using invariant formatting.
			LaunchURL(string.Format(CultureInfo.InvariantCulture, URLsAndKeys.VladBuyURL, VladKeycode));
		}

		//  =============================================
		private void _refresh_button_Click(object sender, EventArgs e)
		{
			try
			{
				using (Vladstudio vlad = new Vladstudio(VladKeycode, WebConnection.GetCustomProxy(_connection_settings)))
				{
					VladUser user_info = vlad.GetUserInfo();
					// Updates VladPremium, then rebuilds the list, which queries the account again
					// and hides refresh.
					VladPremium = user_info.IsPremium;

					PopulateKeywordAndCategoryLists();
				}
			}
			catch (VladException vlad_e)
			{
				MessageBox.Show(vlad_e.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}
	}
}
