using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Draderel.Common;

namespace Draderel.Installer
{
    /// <summary>
    /// Writes and detects trial markers in two registry locations and two files. A marker in any
    /// one of them counts.
    /// </summary>
    class TrialSetter
    {
        private readonly string filePath_one = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "Draderel";
        private const string regPath_one = @"SOFTWARE\telmevik software\unicorn 2\";

        //Windows/System32/uni2
        private const string regPath_two = @"SOFTWARE\{1FB40DF4-28D9-4D31-8903-CF7557430BB5.}\";
        private const string filePath_two = @"C:\Windows\System32\uni2";

        public string trialDate = string.Empty;

        ///<summary>
        /// Prüft auf einen Trial indem er die zwei Testmöglichkeiten prüft. (readFile, readReg)
        ///</summary>
        public bool checkTrial()
        {
            // readFile runs first and readReg always runs too; either returning true is enough.
            bool trialFile = readFile();

            if (readReg())
                trialFile = true;
            return trialFile;
        }

        ///<summary>
        /// Prüft ob die Dateien im "UserApplicationData" und/oder den "SystemOrdner" existiert.
        ///</summary>
        private bool readFile()
        {
            string test = string.Empty;
            string test2 = string.Empty;

            try
            {
                test = BitConverter.ToString(File.ReadAllBytes(filePath_one));
            }
            catch { }

            try
            {
                test2 = BitConverter.ToString(File.ReadAllBytes(filePath_two));
            }
            catch { }

            // Only presence matters. The content is never compared with a date, and a missing or
            // unreadable file counts as absent.
            if (!string.IsNullOrEmpty(test) || !string.IsNullOrEmpty(test2))
                return true;

            return false;
        }

        ///<summary>
        /// Prüft ob der Registry-Schlüssel des Programms und/oder "SOFTWARE\{1FB40DF4-28D9-4D31-8903-CF7557430BB5.}"
        /// im Computer/HKEY_LOCAL_MACHINE - Zweig Registryeinträge aufweisen
        ///</summary>
        private bool readReg()
        {
            try
            {
                var result = RegistryAccess.Get(false).GetAllKeys();
                foreach (var val in result)
                {
                    // A name containing none of these substrings counts as a trial marker; names
                    // with them count as stored settings. "SA" is matched anywhere, so every name
                    // containing those two letters is skipped.
                    if (!val.ToUpper().Contains("INSTA") && !val.ToUpper().Contains("PASS") && !val.ToUpper().Contains("USER") && !val.ToUpper().Contains("SA") && !val.ToUpper().Contains("TOKEN") && !val.ToUpper().Contains("DATE"))
                        return true;
                }
            }
            catch { }

            try
            {
                // OpenSubKey returns null for a missing key; the exception that follows is caught
                // and counts as no marker.
                if (Registry.LocalMachine.OpenSubKey(regPath_two).GetValueNames().Length > 0)
                    return true;
            }
            catch { }

            return false;
        }
        
        ///<summary>
        /// Solange sich das Systemdatum nicht ändert wird so lange der Trialzustand noch funktionieren. Da der Wert, der in die Registry und die Dateien eingetragen wird 
        /// nur das aktuelle Datum als Char-Array beinhaltet. 
        ///</summary>
        public bool setTrial()
        {
            //Seperiertes Datum als char Array, das alle Tests benutzen.
            char[] date = calcTimeStamp();

            //Schreiben in den entsprechenden RegistrySchlüssel.
            var trialRegistry = RegistryAccess.Get(true);

            //Path eins
            trialRegistry.Path = regPath_one;
            // The encoded date becomes the value name and the random text the data. readReg checks
            // only names, so the data is never read back.
            trialRegistry[new string(date)] = RandomString(12);

            //Path Zwei
            trialRegistry.Path = regPath_two;
            trialRegistry[new string(date)] = RandomString(12);

            //Schreiben in die jeweiligen Dateien.
            if (!writeFiles(date))
                return false;

            return true;
        }

        ///<summary>Schreibt den Char-Array als ByteArray in eine Datei</summary>
        private bool writeFiles(char[] date)
        {
            bool boolResult = false;
            var bytes = new List<byte>();

            //Datum wird in die bytes List geschrieben
            foreach (char c in date)
            {
                // Each char becomes two bytes, so the eight-character date gives a 16-byte file.
                bytes.AddRange(BitConverter.GetBytes(c));
            }

            try
            {
                // If the first write fails, the second file is not written and false is returned.
                File.WriteAllBytes(filePath_one, bytes.ToArray());
                File.WriteAllBytes(filePath_two, bytes.ToArray());
                boolResult = true;
            }
            catch { }

            return boolResult;
        }

        ///<summary>
        ///Umwandlung des Datum in einen Char-Array. Wird später als File und als Trialkey in die Registry gesetzt.
        ///</summary>
        private char[] calcTimeStamp()
        {
            char[] timeStamp;
            //Neues Datum wird angelegt.
            DateTime trialDate = DateTime.Today;

            //Wenn eine Zeit gegeben, reset.
            trialDate = trialDate.Date;

            //Umwandlung des Datum in einen verzerrten Weg. Jede Zahl wird gegen eine String-Buchstaben ausgetauscht um noch komplexer als eine Liste von Zahlen zu sein.
            timeStamp = trialDate.ToString("MMddyyyy").ToCharArray();
            for (int i = 0; i < timeStamp.Length; i++)
            {
                // Each digit d becomes the character 64 + d: 1 gives 'A', 9 gives 'I' and 0 gives
                // '@'. The result is eight characters from '@' to 'I'.
                timeStamp[i] = Number2String(int.Parse(timeStamp[i].ToString()), true);
            }

            return timeStamp;
        }
        
        //a=1
        private char Number2String(int number, bool isCaps)
        {
            return (char)((isCaps ? 65 : 97) - 1 + number);
        }

        /// <summary>
        /// Seeded from the low 32 bits of the tick count and shared by all instances.
        /// </summary>
        private static readonly Random random = new Random((int)DateTime.Now.Ticks);
        private string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // NextDouble lies in [0, 1), so the code runs from 65 to 90, i.e. 'A' to 'Z'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }
    }
}
