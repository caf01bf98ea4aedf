namespace Draderel.Common
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;

    using Microsoft.Win32;

    using Draderel.Utils;

    #endregion

    /// <summary>
    /// Wraps one key under HKLM\SOFTWARE\Firma\Produkt. Instances are created only through Get and
    /// are cached per path and access mode for the whole process.
    /// </summary>
    public class RegistryAccess
    {
        #region Constants and Fields

        private const string Firma = "telmevik software";

        private const string Produkt = "unicorn 2";

        private static readonly string unicorn = string.Format(@"SOFTWARE\{0}\{1}", Firma, Produkt);

        /// <summary> Flag, ob der Zugriff auf die liste anstatt auf die registry direkt gehen soll </summary>
        private const bool USEACCESSLIST = true;

        /// <summary>
        /// Entries are only ever added, never removed. A cached instance is shared by every caller
        /// asking for the same folder and mode.
        /// </summary>
        private static List<RegistryAccess> accessList = new List<RegistryAccess>();

        private static readonly object accessListLocker = new object();

        private readonly bool writeAccess;

        private RegistryKey unicornBase;

        private string path;

        private string subPath;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Gives read-only access to the current instance's folder.
        /// </summary>
        public static RegistryAccess Get()
        {
            return Get(false);
        }

        public static RegistryAccess Get(bool writeAccess)
        {
            return Get(UnicornInstance.InstanceName, writeAccess);
        }

        /// <summary> Erstellt einen Zugriff auf die übergebene Registry Instanz (unicorn Ordner wird davor gehangen) </summary>
        /// <param name="instancefolder"> Name des Instanzen-Ordners </param>
        /// <param name="writeAccess"> Gibt an, ob LeseRechte ausreichen oder man auf Schreibrechte wünscht </param>
        /// <returns> ein Registry-Zugriffs Objekt </returns>
        public static RegistryAccess Get(string instancefolder, bool writeAccess)
        {
            return Get(instancefolder, false, writeAccess);
        }

        /// <summary> Erstellt einen Zugriff auf die übergebene Registry Instanz (unicorn Ordner wird davor gehangen) </summary>
        /// <param name="folder"> Name des Instanzen-Ordners/Pfads </param>
        /// <param name="absolute"> verwende in folder komplette Pfadangabe oder nur Teile davon </param>
        /// <param name="writeAccess"> Gibt an, ob LeseRechte ausreichen oder man auf Schreibrechte wünscht </param>
        /// <returns> ein Registry-Zugriffs Objekt </returns>
        public static RegistryAccess Get(string folder, bool absolute, bool writeAccess)
        {
            // The lock makes lookup and insert one step, so concurrent callers get the same
            // instance for the same folder and mode.
            lock (accessListLocker)
            {
                try
                {
                    if(accessList != null)
                    {
                        // Absolute requests match on Path and relative ones on SubPath. An
                        // absolute and a relative request for the same key therefore produce two
                        // cache entries.
                        if(absolute)
                        {
                            if(accessList.Any(access => access.writeAccess == writeAccess && access.Path == folder))
                            {
                                return accessList.First(access => access.writeAccess == writeAccess && access.Path == folder);
                            }
                        }
                        else
                        {
                            if(accessList.Any(access => access.writeAccess == writeAccess && access.SubPath == folder))
                            {
                                return accessList.First(access => access.writeAccess == writeAccess && access.SubPath == folder);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Common.Logging.Log.Warning(ex);
                }
                // The constructor opens or creates the key. A missing key in read-only mode throws
                // KeyNotFoundException out of Get, and nothing is cached.
                var access = new RegistryAccess(folder, absolute, writeAccess);
                try
                {
                    if(accessList == null)
                    {
                        accessList = new List<RegistryAccess>();
                    }
                    accessList.Add(access);
                }
                catch(Exception ex)
                {
                    Common.Logging.Log.Warning(ex);
                }
                return access;
            }
        }

        private RegistryAccess()
            : this(false)
        {
        }

        private RegistryAccess(bool writeAccess)
            : this(UnicornInstance.InstanceName, writeAccess)
        {
        }

        /// <summary> Erstellt einen Zugriff auf die übergebene Registry Instanz (unicorn Ordner wird davor gehangen) </summary>
        /// <param name="instancefolder"> Name des Instanzen-Ordners </param>
        /// <param name="writeAccess"> Gibt an, ob LeseRechte ausreichen oder man auf Schreibrechte wünscht </param>
        private RegistryAccess(string instancefolder, bool writeAccess)
            : this(instancefolder, false, writeAccess)
        {
        }

        /// <summary> Erstellt einen Zugriff auf die übergebene Registry Instanz (unicorn Ordner wird davor gehangen) </summary>
        /// <param name="folder"> Name des Instanzen-Ordners/Pfads </param>
        /// <param name="absolute"> verwende in folder komplette Pfadangabe oder nur Teile davon </param>
        /// <param name="writeAccess"> Gibt an, ob LeseRechte ausreichen oder man auf Schreibrechte wünscht </param>
        private RegistryAccess(string folder, bool absolute, bool writeAccess)
        {
            // This must be set before Path, because the Path setter opens the key with this mode.
            this.writeAccess = writeAccess;

            if(absolute)
            {
                this.Path = folder;
            }
            else
            {
                this.SubPath = folder;
            }
        }

        #endregion

        #region Public properties

        /// <summary> Zugriffsweg zum zuletzt angeforderten Schlüssel </summary>
        private string SubPath
        {
            get
            {
                return this.subPath;
            }
            set
            {
                this.subPath = value;
                // For example, "Instanz1" becomes SOFTWARE\Firma\Produkt\Instanz1.
                this.Path = @unicorn + @"\" + value;
            }
        }

        /// <summary>
        /// Each assignment reopens the key. A missing key is created with write access and throws
        /// KeyNotFoundException without it. Because instances are shared, reassigning Path affects
        /// every holder.
        /// </summary>
        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;

                this.unicornBase = Open(value, this.writeAccess);

                if(this.unicornBase == null)
                {
                    if(this.writeAccess)
                    {
                        this.unicornBase = Create(value);
                    }
                    else
                    {
                        throw new KeyNotFoundException(string.Format("Registry path {0} could not be found!", value));
                    }
                }
            }
        }

        /// <summary> Gibt den zum Key gespeicherten Wert der Registry aus. </summary>
        /// <param name="key">
        /// Key dessen Value als String ermittelt werden soll
        /// </param>
        public string this[string key]
        {
            get
            {
                // Non-string values and missing names both return null.
                return this.unicornBase.GetValue(key) as string;
            }
            set
            {
                if(!this.writeAccess)
                {
                    throw new InvalidOperationException("RegistryAccess is in ReadOnly mode!");
                }

                // Null deletes the value. A value that does not exist is ignored.
                if(value != null)
                {
                    this.unicornBase.SetValue(key, value);
                }
                else 
                {
                    this.unicornBase.DeleteValue(key, false);
                }
            }
        }

        #endregion

        #region Public methods and operators

        public Dictionary<string, string> Export()
        {
            var dic = new Dictionary<string, string>();
            foreach(var key in this.unicornBase.GetValueNames())
            {
                dic[key] = this.unicornBase.GetValue(key).ToString(false);
            }
            return dic;
        }

        /// <summary>
        /// Null values delete their entry. Without write access this throws on the first entry,
        /// before anything is written. Returns the input dictionary unchanged.
        /// </summary>
        public Dictionary<string, string> Import(Dictionary<string, string> dic)
        {
            foreach(var pair in dic)
            {
                this[pair.Key] = pair.Value;
            }
            return dic;
        }

        public string[] GetAllKeys()
        {
            return this.unicornBase.GetValueNames();
        }

        /// <summary> Löscht einen Unterordner und all seine Schlüssel rekursiv </summary>
        /// <param name="keyName">Schlüssel des zu löschenden Unterordners</param>
        public void DeleteKeyRecursively(string keyName)
        {
            this.unicornBase.DeleteSubKeyTree(keyName);
        }

        /// <summary> Löscht einen Unterordner </summary>
        /// <param name="keyName">Schlüssel des zu löschenden Unterordners</param>
        /// <remarks>Löscht NICHT die gesamten Unterschlüssel rekursiv</remarks>
        public void DeleteKey(string keyName)
        {
            this.unicornBase.DeleteSubKey(keyName);
        }

        /// <summary> Liefert die letzte unicorn Instanz, welche auf diesem Rechner gefunden wurde </summary>
        /// <returns>die letzte unicorn Instanz, welche auf diesem Rechner gefunden wurde</returns>
        public static int GetLastInstance()
        {
            // Returns the highest number ExtractDigitsToInt gives for the instance subkey names,
            // or 0 when the product key is missing or has no subkeys.
            var swKey = Open(string.Format(@"SOFTWARE\{0}\{1}", Firma, Produkt), false);
            var last = 0;
            if(swKey != null)
            {
                var instancenames = swKey.GetSubKeyNames();
                foreach(var folder in instancenames)
                {
                    var instanceNumber = Convert.ToInt32(folder.ExtractDigitsToInt());
                    if(instanceNumber > last)
                    {
                        last = instanceNumber;
                    }
                }
            }
            return last;
        }

        /// <summary> Clears draderel key values</summary>
        public static void ClearValuesFromDraderel()
        {
            // Deletes only the values stored directly on the product key. Instance subkeys are
            // kept. This needs write access.
            var swKey = Open(string.Format(@"SOFTWARE\{0}\{1}", Firma, Produkt), true);
            if(swKey != null)
            {
                var keynames = swKey.GetValueNames();
                foreach(var key in keynames)
                {
                    swKey.DeleteValue(key);
                }
            }
        }

        /// <summary> Löscht den gesetzten Instanz-Ordner mit all seinen Schlüsseln rekursiv (draderel Ordner nicht vorhanden (wird automatisch davor gehangen)) </summary>
        /// <param name="instancefolder">Name des Instanzen-Ordners</param>
        public static void DeleteInstanz(string instancefolder)
        {
            DeleteKeyRecursively(@unicorn, instancefolder);
        }

        /// <summary> Löscht den unicorn Ordner mit all seinen Schlüsseln rekursiv </summary>
        public static void DeleteDraderel()
        {
            DeleteKeyRecursively(string.Format(@"SOFTWARE\{0}", Firma), Produkt);
        }

        /// <summary> Löscht den telmevik software Ordner mit all seinen Schlüsseln rekursiv (UNICORN 2 ist hier im Zweifelsfall BRUTAL und LEIDER NICHT RÜCKGÄNGIG ZU MACHEN)</summary>
        public static void DeleteTelmevikSoftware()
        {
            // Removes the whole company key including every product below it. This cannot be
            // undone.
            DeleteKeyRecursively(@"SOFTWARE", Firma);
        }

        private static void DeleteKeyRecursively(string path, string subpath)
        {
            var uniKey = Open(path, true);
            if(uniKey != null)
            {
                try
                {
                    // DeleteSubKeyTree throws ArgumentException for a missing subkey, so deleting
                    // an absent key does nothing.
                    uniKey.DeleteSubKeyTree(subpath);
                }
                catch(ArgumentException) { }
            }
        }

        /// <summary> Prüft, ob der übergebene Schlüssel existiert </summary>
        /// <param name="subkey">Pfad des Schlüssels (Instanz im Pfad ist nicht nötig, da diese automatisch mit ausgewertet wird)</param>
        /// <returns>Existenz des Schlüssels</returns>
        public static bool SubkeyExists(string subkey)
        {
            // The subkey is relative to the base path, for example "Instanz1\Sub". It is opened
            // read-only.
            return Registry.LocalMachine.OpenSubKey(@unicorn + @"\" + subkey) != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the key does not exist, as OpenSubKey does. The 32- and 64-bit views
        /// are tried only after KeyNotFoundException. A SecurityException is rethrown with a note
        /// about admin rights.
        /// </summary>
        private static RegistryKey Open(string path, bool writeAccess)
        {
            try
            {
                return Registry.LocalMachine.OpenSubKey(path, writeAccess);
            }
            catch(KeyNotFoundException)
            {
                try
                {
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(path, writeAccess);
                }
                catch(KeyNotFoundException)
                {
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path, writeAccess);
                }
            }
            catch(SecurityException ex)
            {
                throw new SecurityException("Admin rights are needed for ReadWrite access!", ex);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it already exists. Writing under HKLM needs admin rights,
        /// and refusal becomes InvalidOperationException.
        /// </summary>
        private static RegistryKey Create(string path)
        {
            try
            {
                return Registry.LocalMachine.CreateSubKey(path);
            }
            catch(KeyNotFoundException)
            {
                try
                {
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(path);
                }
                catch(KeyNotFoundException)
                {
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(path);
                }
            }
            catch(UnauthorizedAccessException ex)
            {
                throw new InvalidOperationException("Admin rights are needed for creating subkeys!", ex);
            }
        }

        #endregion
    }
}
