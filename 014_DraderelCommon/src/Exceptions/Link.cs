using Draderel.Utils;
namespace Draderel.Common.Exceptions {
    public class Link {

        public Link(string url) : this(url, string.Empty) {
        }
        public Link(string url, string text) {
            this.Url = url;
            this.Text = text;
        }

        private string url { get; set; }

        private string text { get; set; }

        
        public string Url {
            get {
                string tmp = url;
                if (!tmp.StartsWith("http"))
                {
                    tmp = "http://" + tmp;
                }
                return tmp;
            }
            set {
                url = value;
            }
        }

        public string Text {
            get {
                string tmp = text;
                // Text reads through Url, so a stored value without a scheme is first prefixed and
                // then has the prefix stripped again.
                if (!tmp.HasContent() && url != null)
                {
                    tmp = Url.Replace("http://", string.Empty).Replace("https://", string.Empty);
                }
                return tmp;
            }
            set {
                text = value;
            }
        }
    }
}
