/*
 * Drives SettingsDialog2, its add dialogs and FieldEditor by setting control values and clicking
 * buttons, reaching private fields and one private method by reflection. Run starts a timer before
 * ShowDialog, so the steps run inside the modal loop, one every 150 ms. Click posts the click so a
 * step that opens a dialog returns first, and Top lets the next step reach that dialog. The tests
 * check that OK keeps changes while Cancel leaves the given settings alone, that FieldEditor
 * refuses text that does not convert, and that a picture list reaches the settings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// The settings window driven through its own controls. Its dialogs are modal, so each step
    /// runs on a timer tick inside their message loops; a click that opens a dialog is posted.
    /// </summary>
    [Collection("WinForms")]
    public class SettingsDialogTests
    {
        static readonly string Photos = Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "webstandin", "photos");

        internal static T Get<T>(object form, string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null, and
            // the call then throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        internal static Form Top
        {
            // Takes the last entry of Application.OpenForms, which the steps treat as the dialog
            // opened most recently.
            get { return Application.OpenForms[Application.OpenForms.Count - 1]; }
        }

        internal static void Click(Button button)
        {
            // Calling PerformClick directly on a button that opens a modal dialog would block the
            // tick handler before next++, and the following ticks would run the same step again;
            // posting it lets the handler finish first.
            button.FindForm().BeginInvoke((Action)button.PerformClick);
        }

        /// <summary>The editor row labelled label, in the editor on control.</summary>
        static Control Row(Control control, string label)
        {
            // Searches depth first; inside a FieldEditor, the control right after the Label with
            // the wanted text is that row's editor. Gives null if no row matches.
            foreach (Control child in control.Controls)
            {
                if (child is FieldEditor)
                    for (int i = 0; i < child.Controls.Count; i++)
                        if (child.Controls[i].Text == label && child.Controls[i] is Label)
                            return child.Controls[i + 1];
                Control row = Row(child, label);
                if (row != null)
                    return row;
            }
            return null;
        }

        /// <summary>Shows dlg modally and runs one step a tick; forms still open after them are closed.</summary>
        internal static DialogResult Run(Form dlg, params Action[] steps)
        {
            // Each tick runs the step at next and then advances it. Once the steps are done, ticks
            // wait until next exceeds steps.Length + 30, then close the top form on each tick:
            // with 6 steps, the ticks from next = 37 on, about 4.6 s later, end any dialog a step
            // left open.
            int next = 0;
            using (Timer timer = new Timer { Interval = 150 })
            {
                timer.Tick += (sender, e) =>
                {
                    if (next < steps.Length)
                        steps[next]();
                    else if (next > steps.Length + 30)
                        Top.Close();
                    next++;
                };
                timer.Start();
                // Returns the dialog's result once it closes; the timer is disposed only after
                // that.
                return dlg.ShowDialog();
            }
        }

        /// <summary>
        /// The first pass accepts the add dialog with no folder; the second fills in Folder before
        /// accepting. The interval combo is then set to the item "Minutes5", and the dialog ends
        /// through OK or Cancel as ok says.
        /// </summary>
        static DialogResult AddWatchFolderAndInterval(SettingsDialog2 dlg, bool ok)
        {
            Action add = () =>
            {
                // The test expects the source at index 1 to produce a watch folder.
                Get<ComboBox>(dlg, "_source_combo").SelectedIndex = 1;
                Click(Get<Button>(dlg, "_add_button"));
            };
            return Run(dlg,
                add,
                () => Click((Button)Top.AcceptButton),      // no folder: nothing is kept
                add,
                () => { Row(Top, "Folder").Text = Photos; Click((Button)Top.AcceptButton); },
                () => ((ComboBox)Row(dlg, "Switching interval")).SelectedItem = "Minutes5",
                () => Click(Get<Button>(dlg, ok ? "_ok_button" : "_cancel_button")));
        }

        [Fact]
        public void OkKeepsAnAddedWatchFolderAndIntervalWhileCancelDropsThem()
        {
            BackgroundSwitcherSettings given = TestEnvironment.FreshSettings();
            using (SettingsDialog2 dlg = new SettingsDialog2 { Settings = given })
            {
                Assert.Equal(DialogResult.Cancel, AddWatchFolderAndInterval(dlg, false));
                // After Cancel the dialog still holds the very object it was given, and that
                // object keeps no folder and its default interval of Hours1.
                Assert.Same(given, dlg.Settings);
                Assert.Empty(given.watch_folders);
                Assert.Equal(SwitchingInterval.Hours1, given.switching_interval);
            }
            using (SettingsDialog2 dlg = new SettingsDialog2 { Settings = given })
            {
                Assert.Equal(DialogResult.OK, AddWatchFolderAndInterval(dlg, true));
                WatchFolder folder = Assert.Single(dlg.Settings.watch_folders);
                Assert.Equal(Photos, folder.Folder);
                Assert.True(folder.Enabled);
                Assert.Equal(SwitchingInterval.Minutes5, dlg.Settings.switching_interval);
                // After OK, dlg.Settings holds the folder while given still has none, so OK hands
                // back another object rather than editing the one it was given.
                Assert.Empty(given.watch_folders);
            }
        }

        [Fact]
        public void FieldEditorRefusesTextThatDoesNotConvertAndLeavesUntouchedFieldsAlone()
        {
            NoDrawZone zone = new NoDrawZone { Width = 100 };
            using (Form form = new Form())
            {
                form.Controls.Add(new FieldEditor(zone) { Dock = DockStyle.Fill });
                form.Show();
                Row(form, "Width").Text = "wide";
                Row(form, "Height").Text = "50";
                // Another dialog changes a field meanwhile (as Flickr's tags dialog does).
                zone.X = 7;
                // Validating every child makes the editor convert the typed texts: "wide" is not a
                // number, so Width stays 100 and its text returns to "100"; "50" is written to
                // Height; X, changed behind the editor, stays 7.
                form.ValidateChildren(ValidationConstraints.None);
                Assert.Equal(100, zone.Width);
                Assert.Equal("100", Row(form, "Width").Text);
                Assert.Equal(50, zone.Height);
                Assert.Equal(7, zone.X);
            }
        }

        [Fact]
        public void PictureListDialogsListIsWrittenIntoTheSettings()
        {
            using (SettingsDialog2 dlg = new SettingsDialog2 { Settings = TestEnvironment.FreshSettings() })
            {
                Assert.Equal(DialogResult.OK, Run(dlg,
                    () => Click(Get<Button>(dlg, "_add_button")),
                    () =>
                    {
                        PictureListDialog list = (PictureListDialog)Top;
                        Get<TextBox>(list, "_picture_list_name_edit").Text = "Holiday";
                        // Calls the private folder search directly with the photos folder, so no
                        // folder browser opens.
                        typeof(PictureListDialog).GetMethod("SearchFolderForPictures", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { Photos });
                        Click(Get<Button>(list, "_ok_button"));
                    },
                    () => Click(Get<Button>(dlg, "_ok_button"))));
                PicturesList added = Assert.Single(dlg.Settings.picture_lists);
                Assert.Equal("Holiday", added.Name);
                // Every .jpg in the folder must have been added to the list.
                Assert.Equal(Directory.GetFiles(Photos, "*.jpg").Length, added.pictures.Count);
                // The new list appears first in the sets list, already checked.
                Assert.True(Get<CheckedListBox>(dlg, "_sets_list").GetItemChecked(0));
            }
        }
    }
}
