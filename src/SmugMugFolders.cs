/*
 * Browses the user's SmugMug folder tree in a list and returns the album picked as SelectedAlbum,
 * for SmugMugDialog to read. The caller sets AuthInfo and, optionally, SelectedNodeID. Load then
 * opens either the top node or the folder holding that node. Each ShowNode call refills _nodes and
 * redraws the list through ReloadFolder. The list items carry their SmugMugNode in Tag, and
 * double-click and OK read it from there. If loading the tree throws, a flat, title-sorted list of
 * the user's albums is shown instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace BackgroundSwitcher {
    public class SmugMugFolders : DialogBase {
        private IContainer components;
        private Button _cancel_button;
        private Button _ok_button;
        private ListView _folder_list;
        private ColumnHeader columnHeader1;
        private ImageList _image_list;
        /// <summary>
        /// Nodes of the folder on display; ReloadFolder rebuilds the list from this, in this order.
        /// </summary>
        private List<SmugMugNode> _nodes = new List<SmugMugNode>();
        public string SelectedNodeID { get; set; }
        public SmugMugAlbum SelectedAlbum { get; set; }
        public SmugMugOAuthInfo AuthInfo { get; set; }

        public SmugMugFolders() {
            InitializeComponent();
        }

        private void SmugMugFolders_Load(object sender, EventArgs e) {
            Icon = Images.MainAppIcon; // Save time - this is probably already loaded
            // The form can be enlarged but never made smaller than its designed size.
            MinimumSize = Size;
            Text = Resources.ChooseAlbumFromList;
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            // Images must be added in this order: ReloadFolder uses index 0 for folders and 1 for
            // everything else.
            _image_list.Images.Add(Images.dropboxfolder48); // Folder icon
            _image_list.Images.Add(Images.gallery); // Album icon
            _folder_list.SmallImageList = _image_list;
            _folder_list.LargeImageList = _image_list;
            Cursor = Cursors.WaitCursor;
            try {
                using (var smugmug = new SmugMug(AuthInfo, null)) {
                    var userinfo = smugmug.GetUserInfo("");
                    // The node id held in Third of the user info is treated as the top of the
                    // tree; if it cannot be reached, the throw sends control to PopulateAlbums.
                    smugmug.CheckNodeChildrenAccessible(userinfo.Third);
                    if (string.IsNullOrEmpty(SelectedNodeID)) {
                        ShowNode(userinfo.Third, true);
                    } else {
                        // GetParents is read with index 1 as the parent of the given node, so its
                        // folder is opened and the node can be highlighted below; with one entry
                        // or none, nothing is loaded.
                        var nodes = smugmug.GetParents(SelectedNodeID);
                        if (nodes.Count > 1) {
                            ShowNode(nodes[1].NodeID);
                        }
                    }
                }
            } catch (Exception) {
                // Some type of exception arose - fall back to the list of albums
                PopulateAlbums();
            } finally {
                Cursor = Cursors.Default;
            }
            // Highlights the preselected node if it is in the list, then clears SelectedNodeID so
            // it applies to this load only.
            if (!string.IsNullOrEmpty(SelectedNodeID)) {
                for (var i = 0; i < _folder_list.Items.Count; ++i) {
                    var item = _folder_list.Items[i];
                    var node = (SmugMugNode)item.Tag;
                    if (node.NodeID == SelectedNodeID) {
                        item.Selected = true;
                        _folder_list.EnsureVisible(i);
                        break;
                    }
                }
                SelectedNodeID = string.Empty;
            }
        }

        /// <summary>
        /// Every album becomes a leaf album node sorted by title in the current culture. Any
        /// failure is swallowed and the list is left as it was.
        /// </summary>
        private void PopulateAlbums() {
            try { // populate with albums not in folders
                var albums = new List<SmugMugNode>();
                using (var smugmug = new SmugMug(AuthInfo, null)) {
                    foreach (var album in smugmug.GetAlbums("")) { // default - their own
                        albums.Add(new SmugMugNode() {
                            AlbumKey = album.AlbumKey,
                            Title = album.Title,
                            NodeID = album.NodeID,
                            NodeType = SmugMugNodeType.Album,
                            HasChildren = false
                        });
                    }
                    albums.Sort((SmugMugNode a, SmugMugNode b) => {
                        return string.Compare(a.Title, b.Title, StringComparison.CurrentCulture);
                    });
                    _nodes.Clear();
                    _nodes.AddRange(albums);
                    ReloadFolder();
                }
            } catch (Exception) {
                // No action.
            }
        }

        private void ShowNode(string nodeID, bool show_error = true) {
            using (var smugmug = new SmugMug(AuthInfo, null)) {
                var nodes = new List<SmugMugNode>();
                var parents = smugmug.GetParents(nodeID);
                // Below the top level, a "..." entry carrying this node's own id leads back up;
                // double-click looks up that id's parent.
                if (parents.Count > 1) {
                    nodes.Add(new SmugMugNode() {
                        Title = "...",
                        NodeID = nodeID
                    });
                }
                nodes.AddRange(smugmug.GetChildren(nodeID));
                _nodes.Clear();
                _nodes.AddRange(nodes);
            }
            ReloadFolder();
        }

        /// <summary>
        /// Each call ends by resizing the single column to the list's width.
        /// </summary>
        private void ReloadFolder() {
            _folder_list.Items.Clear();
            foreach (var node in _nodes) {
                var item = new ListViewItem(node.Title, node.NodeType == SmugMugNodeType.Folder ? 0 : 1);
                item.Tag = node;
                _folder_list.Items.Add(item);
            }
            SmugMugFolders_Resize(null, null);
        }

        private void _folder_list_DoubleClick(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            try {
                if (_folder_list.SelectedItems.Count > 0) {
                    var node = (SmugMugNode)_folder_list.SelectedItems[0].Tag;
                    // The back entry is recognised by its title alone, compared without regard to
                    // case.
                    if (string.Compare(node.Title, "...", StringComparison.OrdinalIgnoreCase) == 0) {
                        using (var smugmug = new SmugMug(AuthInfo, null)) {
                            var nodes = smugmug.GetParents(node.NodeID);
                            if (nodes.Count > 1) {
                                ShowNode(nodes[1].NodeID, false);
                            }
                        }
                    } else if (node.NodeType == SmugMugNodeType.Folder) {
                        ShowNode(node.NodeID, true);
                    } else if (node.NodeType == SmugMugNodeType.Album) {
                        // Double-clicking an album acts like pressing OK on it.
                        _ok_button_Click(sender, e);
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// A folder or "..." selection is ignored and the dialog stays open, because the button has
        /// no DialogResult of its own.
        /// </summary>
        private void _ok_button_Click(object sender, EventArgs e) {
            if (_folder_list.SelectedItems.Count > 0) {
                var node = (SmugMugNode)_folder_list.SelectedItems[0].Tag;
                if (node.NodeType == SmugMugNodeType.Album) {
                    SelectedAlbum = new SmugMugAlbum() {
                        AlbumKey = node.AlbumKey,
                        NodeID = node.NodeID,
                        Title = node.Title
                    };
                    DialogResult = DialogResult.OK;
                }
            }
        }

        private void SmugMugFolders_Resize(object sender, EventArgs e) {
            // The OK button's height stands in for the scroll bar width: with the designed 403 px
            // list and 23 px button, the column gets 380 px. ReloadFolder calls this with null
            // arguments, which are not used.
            var scroll_width = _ok_button.Height;
            _folder_list.Columns[0].Width = _folder_list.Width - scroll_width;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            this._cancel_button = new Button();
            this._ok_button = new Button();
            this._folder_list = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this._image_list = new ImageList(this.components);
            this.SuspendLayout();
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._cancel_button.DialogResult = DialogResult.Cancel;
            this._cancel_button.FlatStyle = FlatStyle.System;
            this._cancel_button.Location = new Point(338, 265);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new Size(75, 23);
            this._cancel_button.TabIndex = 7;
            this._cancel_button.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._ok_button.FlatStyle = FlatStyle.System;
            this._ok_button.Location = new Point(260, 265);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new Size(75, 23);
            this._ok_button.TabIndex = 6;
            this._ok_button.Text = "###";
            this._ok_button.Click += new EventHandler(this._ok_button_Click);
            // 
            // _folder_list
            // 
            this._folder_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._folder_list.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
            this._folder_list.FullRowSelect = true;
            this._folder_list.HeaderStyle = ColumnHeaderStyle.None;
            this._folder_list.HideSelection = false;
            this._folder_list.Location = new Point(10, 12);
            this._folder_list.MultiSelect = false;
            this._folder_list.Name = "_folder_list";
            this._folder_list.Size = new Size(403, 246);
            this._folder_list.TabIndex = 5;
            this._folder_list.UseCompatibleStateImageBehavior = false;
            this._folder_list.View = View.Details;
            this._folder_list.DoubleClick += new EventHandler(this._folder_list_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 120;
            // 
            // _image_list
            // 
            this._image_list.ColorDepth = ColorDepth.Depth8Bit;
            this._image_list.ImageSize = new Size(48, 48);
            this._image_list.TransparentColor = Color.Transparent;
            // 
            // SmugMugFolders
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new Size(426, 300);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._folder_list);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Name = "SmugMugFolders";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.Text = "###";
            this.Load += new EventHandler(this.SmugMugFolders_Load);
            this.Resize += new EventHandler(this.SmugMugFolders_Resize);
            this.ResumeLayout(false);
        }
    }
}
