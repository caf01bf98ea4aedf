/*
 * Holds a text value tied to a named control and one of its properties. The name and property are
 * fixed at construction, while the text can be changed and defaults to empty.
 */
using Draderel.Utils;

namespace Draderel.Common {

    public class ControlText {

        public string ControlName {
            get { return controlName; }
        }

        public string Property {
            get { return property; }
        }

        public string Text {
            get { return text; }
            set { text = value; }
        }

        private readonly string controlName = string.Empty;
        private readonly string property = string.Empty;
        private string text = string.Empty;

        public ControlText(string name, string property) {
            controlName = name;
            this.property = property;
        }

        public ControlText(string name, string property, string text) : this(name, property) {
            this.text = text;
        }
    }
}
