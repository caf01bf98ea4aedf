/*
 * Maps tEigenschaftWertPict rows and turns those belonging to one Eigenschaftswert into
 * ArtikelBild entries. AddImages reads the matching rows over the wawi connection and builds one
 * ArtikelBild per row. It asks UStorage on the unicorn connection for each image URL and takes the
 * change time from the textual dMod column when that parses. A failed URL lookup or date parse is
 * logged as a warning and leaves that field unset, and the loop goes on.
 */
using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.Table;

public sealed class TEigenschaftWertPict : WawiTable
{
    public TEigenschaftWertPict() : base(typeof(Columns))
    {
    }
    
    public override string TableName => "tEigenschaftWertPict";

    
    public int EigenschaftWert { get => GetInt32((int) Columns.EigenschaftWert);
        set => this[(int) Columns.EigenschaftWert] = value;
    }

    public string Path {
        get => (string) this[(int) Columns.Path];
        set => this[(int) Columns.Path] = value;
    }

    public string Type {
        get => (string) this[(int) Columns.Type];
        set => this[(int) Columns.Type] = value;
    }

    /// <summary>
    /// Size is an int read through GetInt32 and is also passed on to UStorage.GetUrl in AddImages.
    /// </summary>
    public int Size { get => GetInt32((int) Columns.Size);
        set => this[(int) Columns.Size] = value;
    }

    public string DelInet {
        get => (string) this[(int) Columns.DelInet];
        set => this[(int) Columns.DelInet] = value;
    }

    public string
        Inet {
        get => (string) this[(int) Columns.Inet];
        set => this[(int) Columns.Inet] = value;
    }

    /// <summary>
    /// dMod is held as a string, not a DateTime; AddImages parses it itself.
    /// </summary>
    public string Mod {
        get => (string) this[(int) Columns.Mod];
        set => this[(int) Columns.Mod] = value;
    }
    protected override void RegisterColumns()
    {
        RegisterColumn((int) Columns.ID, "kEigenschaftWertPict");
        RegisterColumn((int) Columns.EigenschaftWert, "kEigenschaftWert");
        RegisterColumn((int) Columns.Path, "cPath");
        RegisterColumn((int) Columns.Type, "cType");
        RegisterColumn((int) Columns.Size, "size");
        RegisterColumn((int) Columns.DelInet, "cDelInet");
        RegisterColumn((int) Columns.Inet, "cInet");
        RegisterColumn((int) Columns.Mod, "dMod");
    }

    public enum Columns
    {
        ID,
        EigenschaftWert,
        Path,
        Type,
        Size,
        DelInet,
        Inet,
        Mod
    }

    /// <summary>
    /// Appends to eigenschaftswert.ArtikelBilder without checking existing entries, so two calls
    /// for the same value add each image twice.
    /// </summary>
    public static void AddImages(DatabaseConnector unicorn, DatabaseConnector wawi, EigenschaftBase eigenschaftBase, Eigenschaftswert eigenschaftswert)
    {
        // One timestamp is taken before the loop, so every image built in this call shares the
        // same TimeStamp.
        var now = DateTime.Now;
        // The extra SQL fragment keeps only rows whose pict data is at most 2.5 MiB: 2.5 × 1024 ×
        // 1024 = 2,621,440 bytes, so a 3,000,000-byte picture is left out.
        var imgs = wawi.Select<TEigenschaftWertPict>().Where(Columns.EigenschaftWert, "=", eigenschaftswert.WawiId,
            " AND (Datalength (pict) / (1024.0 * 1024.0)) <= 2.5").Execute();

        foreach (var img in imgs)
        {
            // WawiId takes the picture row's Id, and Beschreibung joins the property name and
            // value as "Name: Wert".
            var artikelBild = new ArtikelBild
            {
                WawiId = img.Id,
                Beschreibung = $"{eigenschaftBase.Name}: {eigenschaftswert.Wert}",
                TimeStamp = now,
                AutoVisible = true,
                LastCheck = img.TimeStamp,
                Size = img.Size,
                Source = ArtikelBildSource.Affiliate,
                FromEigenschaftWertPicT = true
            };
            
            try
            {
                // A failed URL lookup leaves Url at its initial value, and the image is still
                // added below.
                artikelBild.Url = UStorage.GetUrl(unicorn, artikelBild.WawiId, artikelBild.Size);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            try
            {
                // A null or unparsable dMod leaves LastChange unset; TryParse returns false rather
                // than throwing.
                if (img.Mod != null && DateTime.TryParse(img.Mod, out var modDateTime))
                {
                    artikelBild.LastChange = modDateTime;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            eigenschaftswert.ArtikelBilder.Add(artikelBild);
        }
    }
}
