// Stand-in for DevExpress (not served by any registry): the XtraLayout items, plain components that hold the properties the installer's designer code sets.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Right { get; }
        public int Top { get; }
        public int Bottom { get; }
    }
}

namespace DevExpress.XtraLayout
{
    public class BaseLayoutItem : Component, ISupportInitialize
    {
        private readonly AppearanceObject appearanceItemCaption = new AppearanceObject();

        public bool AllowHotTrack { get; set; }

        public AppearanceObject AppearanceItemCaption
        {
            get { return appearanceItemCaption; }
        }

        public string CustomizationFormText { get; set; }
        public Point Location { get; set; }
        public string Name { get; set; }
        public Utils.Padding Padding { get; set; }
        public Size Size { get; set; }
        public string Text { get; set; }
        public Size TextSize { get; set; }
        public bool TextVisible { get; set; } = true;
        public bool IsInitializing { get; private set; }

        public void BeginInit()
        {
            IsInitializing = true;
        }

        public void EndInit()
        {
            IsInitializing = false;
        }
    }

    public class SimpleLabelItem : BaseLayoutItem
    {
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public ContentAlignment ControlAlignment { get; set; }
        public Locations TextLocation { get; set; }
        public int TextToControlDistance { get; set; }
        public bool TrimClientAreaToControl { get; set; }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        private readonly LayoutItemCollection items = new LayoutItemCollection();

        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; } = true;

        public LayoutItemCollection Items
        {
            get { return items; }
        }
    }

    public class LayoutItemCollection : Collection<BaseLayoutItem>
    {
        public void AddRange(BaseLayoutItem[] newItems)
        {
            foreach (var item in newItems)
            {
                Add(item);
            }
        }
    }
}
