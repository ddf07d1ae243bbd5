using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The settings dialog's one generic editor: a row for each public instance field of a simple
    /// type (bool, number, string, enum, DateTime, Color, Font, and List&lt;string&gt; as lines) of
    /// the object it is given. Edits go straight into that object, so callers hand it a copy. Text
    /// is converted with the field type's TypeConverter when its changed box is validated; text
    /// that does not convert is refused, the box shows the field's value again and the field keeps it.
    /// </summary>
    public class FieldEditor : Panel
    {
        private object _target;

        public FieldEditor(object target, params string[] hidden_fields)
        {
            _target = target;
            AutoScroll = true;

            List<Label> labels = new List<Label>();
            List<Control> editors = new List<Control>();
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (Array.IndexOf(hidden_fields, field.Name) < 0 && IsEditable(field.FieldType))
                {
                    labels.Add(new Label { Text = ReadableName(field.Name), AutoSize = true });
                    editors.Add(CreateEditor(field));
                }
            }

            // Labels in one column as wide as the widest; editors fill the rest of the width.
            int label_width = 0;
            foreach (Label label in labels)
            {
                label_width = Math.Max(label_width, label.PreferredWidth);
            }
            int y = 4;
            for (int i = 0; i < labels.Count; i++)
            {
                labels[i].Location = new Point(4, y + 3);
                editors[i].Location = new Point(label_width + 12, y);
                editors[i].Width = 120;
                Controls.Add(labels[i]);
                Controls.Add(editors[i]);
                y += Math.Max(labels[i].PreferredHeight, editors[i].Height) + 4;
            }
        }

        /// <summary>
        /// The editors take the width that the labels and the vertical scroll bar leave.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            foreach (Control control in Controls)
            {
                if (!(control is Label))
                {
                    control.Width = Math.Max(120, ClientSize.Width - control.Left - 8 - SystemInformation.VerticalScrollBarWidth);
                }
            }
        }

        private static bool IsEditable(Type type)
        {
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Color) ||
                type == typeof(Font) || type == typeof(List<string>);
        }

        /// <summary>
        /// "switching_interval" gives "Switching interval", "SearchTerms" gives "Search terms".
        /// </summary>
        private static string ReadableName(string name)
        {
            string words = Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ").Replace('_', ' ').Trim().ToLower(CultureInfo.CurrentCulture);
            return words.Length == 0 ? name : char.ToUpper(words[0], CultureInfo.CurrentCulture) + words.Substring(1);
        }

        private Control CreateEditor(FieldInfo field)
        {
            Type type = field.FieldType;
            if (type == typeof(bool))
            {
                CheckBox check = new CheckBox { Checked = (bool)field.GetValue(_target), Height = 20 };
                check.CheckedChanged += (sender, e) => field.SetValue(_target, check.Checked);
                return check;
            }
            if (type.IsEnum && !type.IsDefined(typeof(FlagsAttribute), false))
            {
                ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(Enum.GetNames(type));
                combo.SelectedItem = field.GetValue(_target).ToString();
                combo.SelectedIndexChanged += (sender, e) => field.SetValue(_target, Enum.Parse(type, (string)combo.SelectedItem));
                return combo;
            }

            TextBox box = new TextBox { Text = GetText(field), UseSystemPasswordChar = field.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 };
            if (type == typeof(List<string>))
            {
                box.Multiline = true;
                box.AcceptsReturn = true;
                box.ScrollBars = ScrollBars.Vertical;
                box.Height = 60;
            }
            // The box remembers the text it last showed: one the user left alone writes nothing,
            // so a field that another dialog changed meanwhile (Flickr's tags) keeps that value.
            box.Tag = box.Text;
            box.Validating += (sender, e) =>
            {
                if (box.Text != (string)box.Tag)
                {
                    SetText(field, box.Text);
                }
                box.Text = GetText(field);
                box.Tag = box.Text;
            };
            return box;
        }

        private string GetText(FieldInfo field)
        {
            object value = field.GetValue(_target);
            if (value == null)
            {
                return string.Empty;
            }
            if (value is List<string> lines)
            {
                return string.Join(Environment.NewLine, lines.ToArray());
            }
            return TypeDescriptor.GetConverter(field.FieldType).ConvertToString(null, CultureInfo.CurrentCulture, value);
        }

        /// <summary>
        /// Unchanged text leaves the field alone (a null string stays null, a Font stays the same
        /// object). Text that does not convert is refused and the field keeps its value.
        /// </summary>
        private void SetText(FieldInfo field, string text)
        {
            if (text == GetText(field))
            {
                return;
            }

            object value;
            if (field.FieldType == typeof(List<string>))
            {
                value = new List<string>(text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else if (field.FieldType == typeof(string))
            {
                value = text;
            }
            else
            {
                try
                {
                    value = TypeDescriptor.GetConverter(field.FieldType).ConvertFromString(null, CultureInfo.CurrentCulture, text);
                }
                catch (Exception)
                {
                    // Converters wrap their FormatException in a plain Exception.
                    return;
                }
                if (value == null)
                {
                    return;
                }
            }
            field.SetValue(_target, value);
        }
    }
}
