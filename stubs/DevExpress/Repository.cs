// Stand-in for DevExpress (not served by any registry): the Properties objects of the editors, passing their settings on to the WinForms control.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        protected readonly Control Owner;

        public RepositoryItem(Control owner)
        {
            Owner = owner;
        }

        public void BeginInit()
        {
            Owner.SuspendLayout();
        }

        public void EndInit()
        {
            Owner.ResumeLayout(false);
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public RepositoryItemTextEdit(TextBox owner) : base(owner)
        {
        }

        public char PasswordChar
        {
            get { return ((TextBox) Owner).PasswordChar; }
            set { ((TextBox) Owner).PasswordChar = value; }
        }

        public bool UseSystemPasswordChar
        {
            get { return ((TextBox) Owner).UseSystemPasswordChar; }
            set { ((TextBox) Owner).UseSystemPasswordChar = value; }
        }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        private BorderStyles borderStyle;
        private PictureSizeMode sizeMode;

        public RepositoryItemPictureEdit(PictureBox owner) : base(owner)
        {
            BorderStyle = BorderStyles.Default;
        }

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                ((PictureBox) Owner).BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public PictureSizeMode SizeMode
        {
            get { return sizeMode; }
            set
            {
                sizeMode = value;
                ((PictureBox) Owner).SizeMode = value == PictureSizeMode.Zoom ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.Normal;
            }
        }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        public RepositoryItemProgressBar(ProgressBar owner) : base(owner)
        {
        }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        private readonly RadioGroupItemCollection items;
        private BorderStyles borderStyle;

        public RepositoryItemRadioGroup(RadioGroup owner) : base(owner)
        {
            items = new RadioGroupItemCollection(owner);
        }

        public RadioGroupItemCollection Items
        {
            get { return items; }
        }

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                ((Panel) Owner).BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }
    }

    /// <summary>
    /// Tells its radio group to rebuild its buttons whenever the items change.
    /// </summary>
    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        private readonly RadioGroup owner;

        public RadioGroupItemCollection(RadioGroup owner)
        {
            this.owner = owner;
        }

        public void AddRange(RadioGroupItem[] newItems)
        {
            foreach (var item in newItems)
            {
                Items.Add(item);
            }
            owner.ItemsChanged();
        }

        public int IndexOfValue(object value)
        {
            for (var i = 0; i < Count; i++)
            {
                if (Equals(this[i].Value, value))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void InsertItem(int index, RadioGroupItem item)
        {
            base.InsertItem(index, item);
            owner.ItemsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner.ItemsChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.ItemsChanged();
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum PictureSizeMode
    {
        Clip,
        Zoom
    }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; set; }
        public string Description { get; set; }
    }
}
