/*
 * Maps a row of the ebay_de_categories table onto typed properties. Each row carries its parent id
 * and level, so the rows form a tree. The tree position is read as long and int, the name as a
 * string, and the per-category settings as byte columns. Reads and writes go through base
 * WawiTable slots numbered by the nested Columns enum. RegisterColumns binds those slots to
 * database names that here match the property names, without a type prefix.
 */
namespace Draderel.Wawi.JTL.Table;

public sealed class TEbayDeCategories : WawiTable
{
    public TEbayDeCategories() : base(typeof(Columns))
    {
    }

    public override string TableName => "ebay_de_categories";

    /// <summary>
    /// CategoryParentId is read as a long like the id column, while CategoryLevel below is read as
    /// an int.
    /// </summary>
    public long CategoryParentId { get => GetInt64((int) Columns.CategoryParentId);
        set => this[(int) Columns.CategoryParentId] = value;
    }

    public int CategoryLevel { get => GetInt32((int) Columns.CategoryLevel);
        set => this[(int) Columns.CategoryLevel] = value;
    }

    public string CategoryName {
        get => (string) this[(int) Columns.CategoryName];
        set => this[(int) Columns.CategoryName] = value;
    }

    /// <summary>
    /// The flag columns are read as byte through GetByte; nothing in this class limits them to 0
    /// and 1, so callers get the stored number.
    /// </summary>
    public byte B2BVATEnabled { get => GetByte((int) Columns.B2BVATEnabled);
        set => this[(int) Columns.B2BVATEnabled] = value;
    }

    public byte IntlAutosFixedCat { get => GetByte((int) Columns.IntlAutosFixedCat);
        set => this[(int) Columns.IntlAutosFixedCat] = value;
    }

    public byte LeafCategory { get => GetByte((int) Columns.LeafCategory);
        set => this[(int) Columns.LeafCategory] = value;
    }

    public byte ORPA { get => GetByte((int) Columns.ORPA);
        set => this[(int) Columns.ORPA] = value;
    }

    public byte ORRA { get => GetByte((int) Columns.ORRA);
        set => this[(int) Columns.ORRA] = value;
    }

    public byte LSD { get => GetByte((int) Columns.LSD);
        set => this[(int) Columns.LSD] = value;
    }

    public byte VariationsEnabled { get => GetByte((int) Columns.VariationsEnabled);
        set => this[(int) Columns.VariationsEnabled] = value;
    }

    public byte ConditionEnabled { get => GetByte((int) Columns.ConditionEnabled);
        set => this[(int) Columns.ConditionEnabled] = value;
    }

    /// <summary>
    /// ConditionValues is kept as one raw string; this class does no parsing into separate values.
    /// </summary>
    public string ConditionValues {
        get => (string) this[(int) Columns.ConditionValues];
        set => this[(int) Columns.ConditionValues] = value;
    }

    public byte ItemSpecificsEnabled { get => GetByte((int) Columns.ItemSpecificsEnabled);
        set => this[(int) Columns.ItemSpecificsEnabled] = value;
    }

    public byte AttributeConversionEnabled { get => GetByte((int) Columns.AttributeConversionEnabled);
        set => this[(int) Columns.AttributeConversionEnabled] = value;
    }

    protected override void RegisterColumns()
    {
        // The key column is CategoryId, bound to the ID slot, so the inherited Id holds the
        // category number itself.
        RegisterColumn((int) Columns.ID, "CategoryId");
        RegisterColumn((int) Columns.CategoryParentId, "CategoryParentId");
        RegisterColumn((int) Columns.CategoryLevel, "CategoryLevel");
        RegisterColumn((int) Columns.CategoryName, "CategoryName");
        RegisterColumn((int) Columns.B2BVATEnabled, "B2BVATEnabled");
        RegisterColumn((int) Columns.IntlAutosFixedCat, "IntlAutosFixedCat");
        RegisterColumn((int) Columns.LeafCategory, "LeafCategory");
        RegisterColumn((int) Columns.ORPA, "ORPA");
        RegisterColumn((int) Columns.ORRA, "ORRA");
        RegisterColumn((int) Columns.LSD, "LSD");
        RegisterColumn((int) Columns.VariationsEnabled, "VariationsEnabled");
        RegisterColumn((int) Columns.ConditionEnabled, "ConditionEnabled");
        RegisterColumn((int) Columns.ConditionValues, "ConditionValues");
        RegisterColumn((int) Columns.ItemSpecificsEnabled, "ItemSpecificsEnabled");
        RegisterColumn((int) Columns.AttributeConversionEnabled, "AttributeConversionEnabled");
    }

    /// <summary>
    /// Members follow the registration order one to one, from ID = 0 through
    /// AttributeConversionEnabled = 14.
    /// </summary>
    public enum Columns
    {
        ID,
        CategoryParentId,
        CategoryLevel,
        CategoryName,
        B2BVATEnabled,
        IntlAutosFixedCat,
        LeafCategory,
        ORPA,
        ORRA,
        LSD,
        VariationsEnabled,
        ConditionEnabled,
        ConditionValues,
        ItemSpecificsEnabled,
        AttributeConversionEnabled
    }
}
