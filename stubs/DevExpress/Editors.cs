// Stand-in for DevExpress (not served by any registry): the XtraEditors controls the installer's pages use, each one the matching WinForms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl
    {
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
    }

    /// <summary>
    /// A text box whose value is also readable as EditValue.
    /// </summary>
    public class TextEdit : TextBox
    {
        private readonly RepositoryItemTextEdit properties;

        public TextEdit()
        {
            properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties
        {
            get { return properties; }
        }

        public object EditValue
        {
            get { return Text; }
            set { Text = value == null ? string.Empty : value.ToString(); }
        }
    }

    /// <summary>
    /// A picture box; EditValue takes an Image or the bytes of one.
    /// </summary>
    public class PictureEdit : PictureBox
    {
        private readonly RepositoryItemPictureEdit properties;

        public PictureEdit()
        {
            properties = new RepositoryItemPictureEdit(this);
        }

        public RepositoryItemPictureEdit Properties
        {
            get { return properties; }
        }

        public object EditValue
        {
            get { return Image; }
            set
            {
                var bytes = value as byte[];
                Image = bytes != null ? Image.FromStream(new MemoryStream(bytes)) : value as Image;
            }
        }
    }

    /// <summary>
    /// A progress bar from 0 to 100 whose position is EditValue.
    /// </summary>
    public class ProgressBarControl : ProgressBar
    {
        private readonly RepositoryItemProgressBar properties;

        public ProgressBarControl()
        {
            properties = new RepositoryItemProgressBar(this);
        }

        public RepositoryItemProgressBar Properties
        {
            get { return properties; }
        }

        public object EditValue
        {
            get { return Value; }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, Convert.ToInt32(value))); }
        }
    }

    /// <summary>
    /// A group box that can be initialised like the other editors.
    /// </summary>
    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// A panel holding one radio button per item, laid out top to bottom. EditValue is the value
    /// of the checked item, SelectedIndex its position.
    /// </summary>
    public class RadioGroup : Panel
    {
        private readonly RepositoryItemRadioGroup properties;
        private object editValue;

        public RadioGroup()
        {
            properties = new RepositoryItemRadioGroup(this);
            BorderStyle = BorderStyle.FixedSingle;
        }

        public RepositoryItemRadioGroup Properties
        {
            get { return properties; }
        }

        public object EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                SelectedIndex = properties.Items.IndexOfValue(value);
            }
        }

        public int SelectedIndex
        {
            get
            {
                for (var i = 0; i < Controls.Count; i++)
                {
                    if (((RadioButton) Controls[i]).Checked)
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                for (var i = 0; i < Controls.Count; i++)
                {
                    ((RadioButton) Controls[i]).Checked = i == value;
                }
            }
        }

        internal void ItemsChanged()
        {
            SuspendLayout();
            Controls.Clear();
            var height = properties.Items.Count == 0 ? 0 : Math.Max(20, ClientSize.Height / properties.Items.Count);
            for (var i = 0; i < properties.Items.Count; i++)
            {
                var item = properties.Items[i];
                var button = new RadioButton
                {
                    Text = item.Description,
                    Tag = item.Value,
                    Location = new Point(6, i * height),
                    Size = new Size(Math.Max(0, ClientSize.Width - 12), height)
                };
                button.CheckedChanged += (sender, e) =>
                {
                    if (((RadioButton) sender).Checked)
                    {
                        editValue = ((RadioButton) sender).Tag;
                    }
                };
                Controls.Add(button);
            }
            SelectedIndex = properties.Items.IndexOfValue(editValue);
            ResumeLayout(true);
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            if (properties != null)
            {
                ItemsChanged();
            }
        }
    }
}
