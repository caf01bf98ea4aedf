/*
 * Translates Windows Forms controls from XML language files. On first use it loads every file in a
 * language folder next to the assembly into per-language tables keyed by control name. Controls
 * registered with AddControl get text only when SelectLanguage switches to a loaded language. That
 * call walks each registered control, its children and its tool strip items, and writes the stored
 * strings into properties found by name through reflection. All state is static and shared across
 * the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Logging;

namespace Draderel.Common
{
    /// <summary>
    /// TextTranslator class
    /// </summary>
    public static class TextTranslator
    {
        /// <summary>
        /// The language
        /// </summary>
        private static string language = "en";

        /// <summary>
        /// The dictionary
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, List<ControlText>>> dictionary = new Dictionary<string, Dictionary<string, List<ControlText>>>();

        /// <summary>
        /// The controls
        /// </summary>
        private static readonly List<Control> controls = new List<Control>();

        /// <summary>
        /// Initializes static members of the <see cref="TextTranslator" /> class.
        /// </summary>
        static TextTranslator()
        {
            // The folder is looked up relative to the assembly file, not the working directory; if
            // it is missing, no language is loaded and SelectLanguage ignores every request.
            if (Directory.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "language\\")))
            {
                string[] files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "language\\"));
                foreach (string file in files)
                {
                    // Each file is parsed in turn; a file that fails to parse is skipped by the
                    // catch in the XmlReader overload.
                    LoadLanguage(file);
                }
            }
        }

        /// <summary>
        /// Adds the control.
        /// </summary>
        /// <param name="c">The c.</param>
        public static void AddControl(Control c)
        {
            // Registering does not translate the control; its text is set on the next successful
            // SelectLanguage. Duplicates are not checked, so a control added twice is translated
            // twice.
            controls.Add(c);
        }

        /// <summary>
        /// Loads the language.
        /// </summary>
        /// <param name="languageStream">The language stream.</param>
        public static void LoadLanguage(Stream languageStream)
        {
            if (languageStream != null)
            {
                LoadLanguage(XmlReader.Create(languageStream));
            }
        }

        /// <summary>
        /// Loads the language.
        /// </summary>
        /// <param name="path">The path.</param>
        private static void LoadLanguage(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                LoadLanguage(XmlReader.Create(path));
            }
        }

        /// <summary>
        /// Loads the language.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private static void LoadLanguage(XmlReader reader)
        {
            // Entries go into a local table that is published only after the whole file reads
            // without error, so a bad file leaves the shared dictionary untouched.
            Dictionary<string, List<ControlText>> temp = new Dictionary<string, List<ControlText>>();
            string dict = string.Empty;

            try
            {
                ControlText ct;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "text")
                        {
                            // The first two attributes are read by position, not by name, so their
                            // order in the file matters; the reader then steps to the element's
                            // content, whose value becomes the text.
                            ct = new ControlText(reader.GetAttribute(0), reader.GetAttribute(1));
                            reader.Read();

                            ct.Text = reader.Value;
                            // Several entries may share one control name, each setting a different
                            // property.
                            if (temp.ContainsKey(ct.ControlName))
                            {
                                temp[ct.ControlName].Add(ct);
                            }
                            else
                            {
                                temp.Add(ct.ControlName, new List<ControlText>() { ct });

                            }
                        }
                        else if(reader.Name == "dictionary")
                        {
                            // The language key comes from the first attribute. If no dictionary
                            // element appears, the table is stored under an empty key; if several
                            // appear, the last one sets the key.
                            dict = reader.GetAttribute(0);
                        }
                    }
                }

                // Add throws for a language key that is already loaded, and the catch then drops
                // the whole file, so the first file loaded for a language wins.
                dictionary.Add(dict, temp);
                reader.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Selects the language.
        /// </summary>
        /// <param name="lang">The language.</param>
        public static void SelectLanguage(string lang)
        {
            // An unknown language is ignored and the current one stays; a known one is applied to
            // every registered control at once.
            if (dictionary.ContainsKey(lang))
            {
                language = lang;

                foreach (Control c in controls)
                {
                    AssignText(c);
                }
            }
        }

        /// <summary>
        /// Assigns the text.
        /// </summary>
        /// <param name="c">The c.</param>
        private static void AssignText(Control c)
        {
            // Entries match on the control's Name. Each entry's property is found by name and set
            // to the string, so the property must accept a string value.
            if (dictionary[language].ContainsKey(c.Name))
            {
                foreach (ControlText ct in dictionary[language][c.Name])
                {
                    if (c.GetType().GetProperty(ct.Property) != null)
                    {
                        c.GetType().GetProperty(ct.Property).SetValue(c, ct.Text, null);
                    }
                }
            }

            // if has child controls
            if (c.Controls.Count > 0)
            {
                foreach (Control t in c.Controls)
                {
                    Type condetails = t.GetType();

                    if (condetails != null)
                    {
                        PropertyInfo PropInfo = null;

                        try
                        {
                            // GetProperty can throw when a type declares more than one property
                            // named Controls; the catch still recurses, so the child is visited in
                            // both cases.
                            PropInfo = condetails.GetProperty("Controls");
                        }
                        catch
                        {
                            AssignText(t);
                        }

                        if (PropInfo != null)
                        {
                            AssignText(t);
                        }
                    }
                }
            }

            if (c.GetType().GetProperty("Items") != null)
            {
                // Tool strip items are not part of Controls, so they are translated here by their
                // own names; only the top-level items of the collection are covered.
                if (c.GetType().GetProperty("Items").PropertyType == typeof(ToolStripItemCollection))
                {
                    ToolStripItemCollection items = (ToolStripItemCollection)c.GetType().GetProperty("Items").GetValue(c, null);

                    foreach (ToolStripItem tsi in items)
                    {
                        if (dictionary[language].ContainsKey(tsi.Name))
                        {
                            foreach (ControlText ct in dictionary[language][tsi.Name])
                            {
                                if (tsi.GetType().GetProperty(ct.Property) != null)
                                {
                                    tsi.GetType().GetProperty(ct.Property).SetValue(tsi, ct.Text, null);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
