/*
 * Connects a shop to a marketplace implementation that is supplied as an external assembly and
 * found at start-up by MEF composition in a Plugins folder under the environment path. OnCreate
 * loads the shop settings into the shared re field. LoadPlugin then picks the exported IPlugin
 * whose name matches the configured plugin name, passes it the licence key and stored variables,
 * writes the plugin's own variables back into the settings and checks its licence. If no match is
 * found, or its version differs from the binary held in the database, that binary is written to
 * disk and discovery runs once more. After loading, the article, category and shipping calls are
 * forwarded unchanged to the plugin, while order retrieval also maps ordered articles and variants
 * onto local records.
 */
using Draderel.Common.Exceptions;
using Draderel.Common.Exceptions.Local;
using Draderel.Common.Logging;
using Draderel.Common.Settings.Access;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Text;
using System.IO;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using static Draderel.Common.Settings.ShopSettings;
using Draderel.Marketplace;
using Draderel.Utils;

namespace Draderel.Marketplace.Api.Lokal
{
  public class ApiLokalConnector : BatchMarketplaceConnector
  {

    /// <summary>
    /// Set only by LoadPlugin. Every forwarding member below dereferences it, so OnCreate must have
    /// completed first.
    /// </summary>
    private IPlugin plugin;

    /// <summary>
    /// Limits the database-to-disk rewrite to one per OnCreate. The recursive LoadPlugin call sees
    /// it as true, so it either settles on what is on disk or throws instead of recursing again.
    /// </summary>
    private bool binaryStored;

    public ApiLokalConnector(UShop shop) : base(shop, "ApiLocal") { }

    public override void OnCreate()
    {
      base.OnCreate();

      // Settings must be loaded before LoadPlugin, which reads the plugin name, publisher, licence
      // key and variables from re.Access.
      re = SettingsConnector.LoadSettings(unicorn, Shop, false);

      string path = Path.Combine(UnicornEnvironment.EnvironmentPath, "Plugins");
      Log.Info($"Look for plugins in {path}");

      if (!Directory.Exists(path))
      {
        // Creating the folder lets GetDirectories and DirectoryCatalog in LoadPlugin run against
        // an empty folder on a fresh install rather than fail on a missing path.
        Directory.CreateDirectory(path);
      }

      // Reset on every OnCreate, so a later re-creation may rewrite the stored assembly again.
      binaryStored = false;
      // Returns with plugin set or throws PluginNotFoundException or LicenceException, so the loop
      // below never sees a null plugin.
      LoadPlugin(path);

      foreach (Features feature in this.plugin.SupportedFeatures)
      {
        base.AddFeature(feature);
      }
    }

    private void StoreBinary(string path, byte[] binaryBytes)
    {
      try
      {
        string folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
          Directory.CreateDirectory(folder);
        }
        // FileMode.Create truncates an existing file, so an older assembly at the same path is
        // replaced in full.
        var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        fs.Write(binaryBytes, 0, binaryBytes.Length);
        fs.Close();
        Log.Info("Stored plugin assembly from database to local filesystem");
      }
      catch (Exception exc)
      {
        Log.Warning("Could not store plugin assembly from database to local filesystem: ",exc.Message);
        Log.Warning(exc);
      }
    }

    private void LoadPlugin(string pathPlugin)
    {
      // Cleared so that a recursive reload starts with no plugin selected and the null check below
      // reflects only this pass.
      this.plugin = null;

      Plugin pluginConfig = new Plugin();

      AggregateCatalog catalog = new AggregateCatalog();

      DirectoryInfo path = new DirectoryInfo(pathPlugin);

      DirectoryInfo[] subdirs = path.GetDirectories();

      List<DirectoryInfo> directoryInfos = new List<DirectoryInfo> { path };
      directoryInfos.AddRange(subdirs);

      // The catalog covers the plugin folder, its subfolders and their subfolders. This reaches
      // the publisher/name.dll path used by StoreBinary.
      foreach (DirectoryInfo directoryInfo in directoryInfos)
      {
        catalog.Catalogs.Add(new DirectoryCatalog(directoryInfo.FullName, "*.dll"));

        foreach (DirectoryInfo info in directoryInfo.GetDirectories())
        {
          catalog.Catalogs.Add(new DirectoryCatalog(info.FullName, "*.dll"));
        }
      }

      try
      {
        CompositionContainer compositionContainer = new CompositionContainer(catalog);
        compositionContainer.ComposeParts(pluginConfig);
      }
      catch (CompositionException compositionException)
      {
        Draderel.Common.Logging.Log.Warning(compositionException.ToString());
      }

      if (pluginConfig.Plugins != null)
      {
        // The loop does not stop at the first match. If several exports share the configured name,
        // each goes through setup and the licence check, and the last one stays in plugin.
        foreach (IPlugin p in pluginConfig.Plugins)
        {
          if (p.Name.Equals(re.Access.To<ApiLokalAccess>().Pluginname))
          {
            this.plugin = p;
            Log.Info($"Plugin geladen: {this.plugin.Name}, Version {this.plugin.Version}, Author {this.plugin.Author}");
            var binary = UBinariesShop.LoadBinary(unicorn, Shop, "ApiLocalPluginDll");
            // When the database holds a binary whose version differs from the loaded plugin, the
            // file is rewritten once and discovery starts again from scratch, so the licence check
            // below runs only for the reloaded plugin.
            if (binary != null && !binaryStored && !this.plugin.Version.Equals(binary.Version))
            {
              Log.Info("Local plugin assembly version differences from db plugin binary, try to update local assembly now");
              binaryStored = true;
              StoreBinary(Path.Combine(pathPlugin, re.Access.To<ApiLokalAccess>().Herausgeber, re.Access.To<ApiLokalAccess>().Pluginname + ".dll"), binary.BinaryBytes);              
              LoadPlugin(pathPlugin);
              return;
            }
            // The plugin receives the licence key and every stored variable value under its stored
            // key, including the type and dropdown markers added below.
            Access flag = new Access();

            flag.LicenceKey = re.Access.To<ApiLokalAccess>().LicenceKey;

            foreach (var setting in re.Access.To<ApiLokalAccess>().Variables)
            {
              Var var = new Var();
              var.Value = setting.Value;
              flag.Variables.Add(setting.Key, var);
            }

            this.plugin.SetAccess(flag);

            // Publisher and version are taken from the loaded plugin and saved, so a later
            // StoreBinary writes into a folder named after the plugin's actual author.
            re.Access.To<ApiLokalAccess>().Herausgeber = this.plugin.Author;
            re.Access.To<ApiLokalAccess>().Version = this.plugin.Version;

            foreach (KeyValuePair<string, Var> pair in this.plugin.GetAccessFlags().Variables)
            {
              // Encodes name, GUI type and dropdown choices into the key, for example name Mode of
              // type Dropdown with values A and B gives "Mode|$uni2$TYPEFOLLOWS|Dropdown" followed
              // by "A|$uni2$DROPDOWNVALUE|B|$uni2$DROPDOWNVALUE|".
              string key = $"{pair.Key}|$uni2$TYPEFOLLOWS|{pair.Value.Type}";
              string value = pair.Value.Value;

              if (pair.Value.Type == GUIType.Dropdown)
              {
                foreach (string dropdown in pair.Value.DropdownValues)
                {
                  key += $"{dropdown}|$uni2$DROPDOWNVALUE|";
                }
              }

              // Only keys not yet present are added, so values already stored for a key keep
              // priority over the plugin's defaults. A changed type or dropdown list yields a new
              // key next to the old one.
              if (key.HasContent() && !re.Access.To<ApiLokalAccess>().Variables.ContainsKey(key))
              {
                re.Access.To<ApiLokalAccess>().Variables.Add(key, value);
              }
            }

            // Settings are saved before the licence check, so discovered variables and plugin
            // details persist even when the check fails and an exception is thrown.
            SettingsConnector.SaveSettings(unicorn, "", Shop, re, false);
              
            if (!this.plugin.CheckLicence())
            {
              string message = $"Pluginlicence ({ re.Access.To<ApiLokalAccess>().LicenceKey }) not valid for Plugin { this.plugin.Name }";
              Log.Warning(message);
              throw new LicenceException(LicenceError.NotValid, message);
            }
          }
        }

        // No exported plugin matched the configured name; a stored binary is written to disk and
        // discovery is retried once before giving up.
        if (this.plugin == null)
        {          
          var binary = UBinariesShop.LoadBinary(unicorn, Shop, "ApiLocalPluginDll");
          // The rewrite needs a non-empty stored binary. Otherwise, or on the second pass, the
          // missing plugin ends in PluginNotFoundException.
          if (!binaryStored && binary != null && binary.BinaryBytes != null && binary.BinaryBytes.Length >0)
          {
            binaryStored = true;
            StoreBinary(Path.Combine(pathPlugin, re.Access.To<ApiLokalAccess>().Herausgeber, re.Access.To<ApiLokalAccess>().Pluginname + ".dll"), binary.BinaryBytes);
            LoadPlugin(pathPlugin);
            return;
          }
          string message = $"Plugin nicht gefunden: {re.Access.To<ApiLokalAccess>().Pluginname}";
          Log.Warning(message);
          throw new PluginNotFoundException(message);
        }
      }
      else
      {
        string message = "Es wurden keine gültigen Plugins gefunden.";
        Log.Warning(message);
        throw new PluginNotFoundException(message);
      }
    }

    /// <summary>
    /// The three Assert members return empty lists, so no base, article or category fields are
    /// declared for this connector.
    /// </summary>
    public override List<ArtikelBaseFields> AssertBase()
    {
      return new List<ArtikelBaseFields>();
    }

    public override List<ArtikelFields> AssertArtikel()
    {
      return new List<ArtikelFields>();
    }

    public override List<KategorieFields> AssertKategorien()
    {
      return new List<KategorieFields>();
    }

    /// <summary>
    /// From here on, each operation passes its ResultTask lists straight to the plugin, which is
    /// responsible for filling in their results.
    /// </summary>
    public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
    {
      plugin.AddArtikel(artikelList);
    }

    public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
    {
      plugin.SetArtikel(artikelList);
    }

    public override void DeleteArtikel(List<ResultTask<Artikel>> artikelList)
    {
      plugin.DeleteArtikel(artikelList);
    }

    public override void AddCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
    {
      plugin.AddCrossselling(artikel, artikelList);
    }

    public override void DeleteCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
    {
      plugin.DeleteCrossselling(artikel, artikelList);
    }

    public override void AddArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
    {
      plugin.AddArtikelAttribut(artikel, attributList);
    }

    public override void SetArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
    {
      plugin.SetArtikelAttribut(artikel, attributList);
    }

    public override void DeleteArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
    {
      plugin.DeleteArtikelAttribut(artikel, attributList);
    }

    public override void AddArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.AddArtikelBild(artikel, artikelBildList);
    }

    public override void SetArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.SetArtikelBild(artikel, artikelBildList);
    }

    public override void DeleteArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.DeleteArtikelBild(artikel, artikelBildList);
    }

    public override void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
    {
      plugin.AddVako(artikel, vakoArtikelList);
    }

    public override void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
    {
      plugin.SetVako(artikel, vakoArtikelList);
    }

    public override void DeleteVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
    {
      plugin.DeleteVako(artikel, vakoArtikelList);
    }

    public override void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.AddVakoBild(artikel, vakoArtikel, artikelBildList);
    }

    public override void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.SetVakoBild(artikel, vakoArtikel, artikelBildList);
    }

    public override void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
    {
      plugin.DeleteVakoBild(artikel, vakoArtikel, artikelBildList);
    }

    public override void AddKategorie(List<ResultTask<Kategorie>> kategorieList)
    {
      plugin.AddKategorie(kategorieList);
    }

    public override void SetKategorie(List<ResultTask<Kategorie>> kategorieList)
    {
      plugin.SetKategorie(kategorieList);
    }

    public override void DeleteKategorie(List<ResultTask<Kategorie>> kategorieList)
    {
      plugin.DeleteKategorie(kategorieList);
    }

    public override void AddKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorieList)
    {
      plugin.AddKategorieLink(artikel, kategorieList);
    }

    public override void DeleteKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorieList)
    {
      plugin.DeleteKategorieLink(artikel, kategorieList);
    }

    public override List<Bestellung> Bestellungen
    {
      get
      {
        // The configured period is cast to whole days. For example, 14 asks the plugin for orders
        // since midnight today minus 14 days.
        int days = (int) re.BestellungZeitraum;
        List<Bestellung> bestellungs = new List<Bestellung>();
        // Shops configured for BESTELLADRESSE fetch orders in state BESTELLUNG. Every other
        // setting fetches only BEZAHLT orders.
        List<Bestellung> fromPlugin = plugin.GetBestellungen(re.BestellungArt == BestellungArtEnum.BESTELLADRESSE ? Bestellstate.BESTELLUNG : Bestellstate.BEZAHLT, DateTime.Today.AddDays(-days));
        foreach (Bestellung bestellung in fromPlugin)
        {
          bestellung.Shop = Shop.Convert();
          foreach (Artikel artikel in bestellung.Artikel)
          {
            // Each ordered article is matched to local data through its shop id before its
            // variants are checked.
            UArtikel.UpdateFromShopId(unicorn, Shop, artikel);
            List<VakoArtikel> usableVakoArtikel = new List<VakoArtikel>();
            foreach (VakoArtikel vakoArtikel in artikel.VakoArtikel)
            {
              // Variants for which UpdateFromEigenschaften returns false are dropped from the
              // article. An article whose variants all fail keeps an empty variant list.
              if (UVariant.UpdateFromEigenschaften(unicorn, Shop, vakoArtikel))
              {
                usableVakoArtikel.Add(vakoArtikel);
              }
            }
            artikel.VakoArtikel = usableVakoArtikel;
          }

          bestellungs.Add(bestellung);
        }
        return bestellungs;
      }
    }

    public override void SetVersendet(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos)
    {
      plugin.SetVersendet(infos);
    }

    public override void SetBezahlt(List<ResultTask<BestellungsInfo>> infos)
    {
      plugin.SetBezahlt(infos);
    }

    public override void SetStorno(List<ResultTask<Storno>> infos)
    {
      plugin.SetStorno(infos);
    }

    /// <summary>
    /// The days value is handed to the plugin unchanged, unlike Bestellungen, which derives its
    /// period from the settings.
    /// </summary>
    public override List<Storno> GetStorno(int days)
    {
      return plugin.GetStorno(days);
    }

    /// <summary>
    /// Queried from the plugin on every read, with no caching in this class.
    /// </summary>
    public override List<string> VersandKlassen
    {
      get
      {
        return plugin.GetVersandklassen();
      }
    }
  }


  /// <summary>
  /// MEF fills Plugins with the IPlugin exports found in the catalog passed to ComposeParts.
  /// LoadPlugin treats a null value as no plugins at all and throws.
  /// </summary>
  public class Plugin
  {
    /// <summary>
    /// Importiert alle Implementierungen
    /// </summary>
    [ImportMany]
    public IEnumerable<IPlugin> Plugins { get; set; }
  }
}
