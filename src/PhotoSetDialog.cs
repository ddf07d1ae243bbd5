using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Picks one album or collection from a list (GoogleAlbum, PexelsCollection,
    /// UnsplashCollection). Each item is shown by its ToString; SetId comes from its Id (AlbumID for
    /// Google albums) and SetTitle from its Title. The item whose id equals SetId on opening is
    /// selected; after OK, SetId and SetTitle are the chosen item's.
    /// </summary>
    public class PhotoSetDialog : DialogBase
    {
        private ArrayList _items;
        private ListBox _list = new ListBox();
        private Label _label = new Label();
        private Button _ok_button = new Button();
        private Button _cancel_button = new Button();

        public PhotoSetDialog(ArrayList items)
        {
            _items = items;
            InitializeComponent();
        }

        public string SetId { get; set; }
        public string SetTitle { get; set; }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = Resources.PhotoSetTitle;
            FormBorderStyle = FormBorderStyle.Sizable;
            ClientSize = new Size(360, 320);
            _label.SetBounds(8, 8, 344, 20);
            _list.SetBounds(8, 32, 344, 248);
            _list.IntegralHeight = false;
            _list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _ok_button.SetBounds(196, 288, 75, 23);
            _cancel_button.SetBounds(277, 288, 75, 23);
            _ok_button.Anchor = _cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancel_button.DialogResult = DialogResult.Cancel;
            _ok_button.Click += _ok_button_Click;
            _list.DoubleClick += _ok_button_Click;
            AcceptButton = _ok_button;
            CancelButton = _cancel_button;
            SetTextAndTooltip(_label, _items.Count > 0 ? Resources.ChooseCollection : Resources.NoCollectionsToChooseFrom, null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, Resources.PhotoSetOKButtonTooltip);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            foreach (object item in _items)
            {
                _list.Items.Add(item);
            }
            Controls.AddRange(new Control[] { _label, _list, _ok_button, _cancel_button });
            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            for (int i = 0; i < _items.Count; i++)
            {
                if (string.Equals(GetField(_items[i], "Id", "AlbumID"), SetId, StringComparison.OrdinalIgnoreCase))
                {
                    _list.SelectedIndex = i;
                }
            }
        }

        private void _ok_button_Click(object sender, EventArgs e)
        {
            if (_list.SelectedItem == null)
            {
                MessageBox.Show(Resources.SelectToProceedError, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SetId = GetField(_list.SelectedItem, "Id", "AlbumID");
            SetTitle = GetField(_list.SelectedItem, "Title") ?? _list.SelectedItem.ToString();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The first of the named public fields or properties the item has, as a string.
        /// </summary>
        private static string GetField(object item, params string[] names)
        {
            foreach (string name in names)
            {
                FieldInfo field = item.GetType().GetField(name);
                if (field != null)
                {
                    return Convert.ToString(field.GetValue(item));
                }
                PropertyInfo property = item.GetType().GetProperty(name);
                if (property != null)
                {
                    return Convert.ToString(property.GetValue(item, null));
                }
            }
            return null;
        }
    }
}
