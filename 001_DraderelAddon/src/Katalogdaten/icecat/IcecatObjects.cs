/*
 * Turns a catalogue XML response into an IcecatProduct with lists of Feature and Gallery entries.
 * The IcecatResponse constructor first reads a status code from the raw text. Only then does it
 * parse the XML, using the recursive GetElement to turn each element into a one-entry dictionary
 * that maps the element's name to its attributes and children. The constructor walks those nested
 * dictionaries along fixed key paths, catching failed lookups and casts so that absent pieces are
 * skipped. It builds Result last, once the feature list, gallery list and descriptions are
 * collected. The data classes keep attribute values as strings, except Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Draderel.Addon.Katalogdaten.icecat
{
    /// <summary>
    /// Holds the attributes of one Product element as copied by IcecatResponse. Every property
    /// except Code keeps the attribute text as it is, so sizes and dimensions are strings that
    /// callers must parse themselves.
    /// </summary>
    public class IcecatProduct
    {
        /// <summary>
        /// Filled from the Product's Code attribute through Convert.ToInt16, so a value outside
        /// -32768..32767 throws and sends the build to its failure path.
        /// </summary>
        public int Code { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Read from the attribute spelled Prod_id.
        /// </summary>
        public string ProdId { get; set; }
        public string Quality { get; set; }
        public string ReleaseDate { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Comes from the EAN attribute of the Product's first EANCode child; later EANCode
        /// children sit under suffixed keys and are not read.
        /// </summary>
        public string EAN { get; set; }

        /// <summary>
        /// The HighPic, LowPic, Pic500x500 and ThumbPic groups are all required Product attributes;
        /// any one missing fails the whole build.
        /// </summary>
        public string HighPic { get; set; }
        public string HighPicHeight { get; set; }
        public string HighPicSize { get; set; }
        public string HighPicWidth { get; set; }

        public string LowPic { get; set; }
        public string LowPicHeight { get; set; }
        public string LowPicSize { get; set; }
        public string LowPicWidth { get; set; }

        public string Pic500x500 { get; set; }
        public string Pic500x500Height { get; set; }
        public string Pic500x500Size { get; set; }
        public string Pic500x500Width { get; set; }

        public string ThumbPic { get; set; }
        public string ThumbPicSize { get; set; }

        /// <summary>
        /// Taken from the first ProductDescription child; an empty string rather than null when
        /// that child or the attribute is missing.
        /// </summary>
        public string LongDesc { get; set; }
        public string ShortDesc { get; set; }

        /// <summary>
        /// Null only in the empty product left by a failed build. Otherwise it is a list, possibly
        /// empty, with the unsuffixed feature first and suffixed ones after it in ascending suffix
        /// order.
        /// </summary>
        public List<Feature> ProductFeature { get; set; }

        public List<Gallery> ProductGallery { get; set; }
    }

    /// <summary>
    /// Key is the Value attribute of the Name element inside the feature's Feature child. Value is
    /// the ProductFeature element's own Value attribute.
    /// </summary>
    public class Feature
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// One ProductPicture element of the product's first ProductGallery. Each property is the
    /// attribute of the same name, so LowSize, Size and ThumbSize do not follow the
    /// LowPicSize-style names on IcecatProduct.
    /// </summary>
    public class Gallery
    {
        public string LowPic { get; set; }
        public string LowPicHeight { get; set; }
        public string LowPicWidth { get; set; }
        public string LowSize { get; set; }

        public string Pic { get; set; }

        public string Pic500x500 { get; set; }
        public string Pic500x500Height { get; set; }
        public string Pic500x500Size { get; set; }
        public string Pic500x500Width { get; set; }
        public string PicHeight { get; set; }
        public string PicWidth { get; set; }
        public string Size { get; set; }
        public string ThumbPic { get; set; }
        public string ThumbSize { get; set; }
    }

    /// <summary>
    /// Parses a catalogue XML response in the constructor. Success is the Code found in the text,
    /// or NoData when the product lacks a required attribute. Result is null when no code was
    /// found, otherwise always set.
    /// </summary>
    public class IcecatResponse
    {
        public SuccessValue Success { get; private set; }
        public IcecatProduct Result { get; private set; }

        public IcecatResponse(string response)
        {
            // NoData is the starting value so that a response without a readable code, or any
            // throw in the try below, reaches the early return.
            Success = SuccessValue.NoData;

            try
            {
                // Takes the nine characters that start at the first Code= anywhere in the raw
                // text, which need not be the Product's attribute. For Code="12" the slice is
                // exactly that, and the two replaces leave 12. Without Code=, IndexOf gives -1 and
                // Substring throws. A one-digit code pulls in the next character, which Int16
                // parsing accepts only if it is whitespace.
                string codeValue = response.Substring(response.IndexOf("Code="), 9);
                codeValue = codeValue.Replace("Code=", string.Empty);
                codeValue = codeValue.Replace("\"", string.Empty);
                Success = (SuccessValue)Convert.ToInt16(codeValue);
            }
            catch { }

            // Only a code other than NoData goes on to XML parsing.
            if (Success == SuccessValue.NoData) return;

            // Result is non-null from here on. If the final build below throws, callers get this
            // empty product with Success set to NoData.
            Result = new IcecatProduct();

            // Parsing sits outside any try, so malformed XML makes the constructor throw.
            XDocument doc = XDocument.Parse(response);

            // metaI counts repeated element names across the whole document and ends one above
            // that count. It later bounds the suffixes looked up under prod; that bound holds
            // because every repeated child of Product is also a repeated descendant here.
            int metaI = 1;
            var meta = new Dictionary<string, Dictionary<string, object>>();
            // Descendants lists every element in document order, so GetElement rebuilds each
            // subtree once for itself and again inside each ancestor's call.
            IEnumerable<XElement> rootElements = (from el in doc.Descendants() select el).ToList();
            foreach (var el in rootElements)
            {
                // The first element of each name keeps the plain key, and later ones get name_1,
                // name_2 and so on from the shared counter. As a result only the first Product
                // element is used.
                if (!meta.ContainsKey(el.Name.ToString()))
                {
                    meta.Add(el.Name.ToString(), GetElement(el));
                }
                else
                    meta.Add(el.Name + "_" + metaI++, GetElement(el));
            }

            // meta["Product"] is the one-entry map from GetElement, so the second index reaches
            // the Product's own dictionary of attributes and children. A response with no Product
            // element raises a KeyNotFoundException that nothing here catches.
            var prod = (Dictionary<string, object>)(meta["Product"]["Product"]);
            if (prod == null) { Success = SuccessValue.NoData; }

            List<Feature> productFeatures = new List<Feature>();
            // hole die ersten Feature
            try
            {
                // Goes from the first ProductFeature child through its first Feature child to that
                // Feature's first Name child. Each name is indexed twice because every child is
                // stored as a one-entry map keyed by its own name. A missing step throws, and then
                // no first feature is added.
                Feature pf = new Feature();
                pf.Key = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductFeature"])["ProductFeature"])["Feature"])["Feature"])["Name"])["Name"])["Value"].ToString();
                pf.Value = ((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductFeature"])["ProductFeature"])["Value"].ToString();
                productFeatures.Add(pf);
            }
            catch { }

            // hole die restlichen Features
            for (var i = 1; i <= metaI; i++)
            {
                try
                {
                    // Children of one element share a single suffix counter, so suffixes of one
                    // name can have gaps. Children ProductFeature, ProductFeature, X, X,
                    // ProductFeature get keys ProductFeature, ProductFeature_1, X, X_2 and
                    // ProductFeature_3. The lookup for _2 then throws and is skipped. The inner
                    // key stays ProductFeature because GetElement names each map after the element
                    // itself.
                    Feature pf = new Feature();
                    pf.Key = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductFeature_" + i])["ProductFeature"])["Feature"])["Feature"])["Name"])["Name"])["Value"].ToString();
                    pf.Value = ((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductFeature_" + i])["ProductFeature"])["Value"].ToString();
                    productFeatures.Add(pf);
                }
                catch { }
            }

            List<Gallery> productGallery = new List<Gallery>();
            // hole die ersten Gallery-Pictures
            try
            {
                // Reads the first ProductPicture of the first ProductGallery. All fourteen
                // attributes must be present, or the throw skips this picture.
                Gallery prodG = new Gallery();
                prodG.LowPic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["LowPic"].ToString();
                prodG.LowPicHeight = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["LowPicHeight"].ToString();
                prodG.LowPicWidth = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["LowPicWidth"].ToString();
                prodG.LowSize = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["LowSize"].ToString();

                prodG.Pic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Pic"].ToString();
                prodG.Pic500x500 = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Pic500x500"].ToString();
                prodG.Pic500x500Height = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Pic500x500Height"].ToString();
                prodG.Pic500x500Size = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Pic500x500Size"].ToString();
                prodG.Pic500x500Width = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Pic500x500Width"].ToString();

                prodG.PicHeight = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["PicHeight"].ToString();
                prodG.PicWidth = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["PicWidth"].ToString();
                prodG.Size = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["Size"].ToString();

                prodG.ThumbPic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["ThumbPic"].ToString();
                prodG.ThumbSize = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture"])["ProductPicture"])["ThumbSize"].ToString();

                // Added only after every attribute was read, so a partial picture never enters the
                // list.
                productGallery.Add(prodG);
            }
            catch { }

            // hole die restlichen Pictures
            for (var i = 1; i <= metaI; i++)
            {
                try
                {
                    // Here the suffix sits one level deeper: it is on the ProductPicture children,
                    // numbered by the first gallery's own counter. The metaI bound still covers
                    // it, because those repeated pictures are also counted in the document walk.
                    // Pictures in further ProductGallery elements are not read.
                    Gallery prodG = new Gallery();
                    prodG.LowPic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["LowPic"].ToString();
                    prodG.LowPicHeight = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["LowPicHeight"].ToString();
                    prodG.LowPicWidth = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["LowPicWidth"].ToString();
                    prodG.LowSize = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["LowSize"].ToString();

                    prodG.Pic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Pic"].ToString();
                    prodG.Pic500x500 = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Pic500x500"].ToString();
                    prodG.Pic500x500Height = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Pic500x500Height"].ToString();
                    prodG.Pic500x500Size = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Pic500x500Size"].ToString();
                    prodG.Pic500x500Width = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Pic500x500Width"].ToString();

                    prodG.PicHeight = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["PicHeight"].ToString();
                    prodG.PicWidth = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["PicWidth"].ToString();
                    prodG.Size = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["Size"].ToString();

                    prodG.ThumbPic = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["ThumbPic"].ToString();
                    prodG.ThumbSize = ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductGallery"])["ProductGallery"])["ProductPicture_" + i])["ProductPicture"])["ThumbSize"].ToString();

                    productGallery.Add(prodG);
                }
                catch { }
            }

            // Each description is read in its own try, so a missing LongDesc does not cost the
            // ShortDesc.
            string longDesc = string.Empty;
            string shortDesc = string.Empty;

            try
            {
                longDesc = ((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductDescription"])["ProductDescription"])["LongDesc"].ToString();
                // "\\n" in C# is a backslash followed by n, so only that literal two-character
                // text becomes <br>; real line breaks stay as they are.
                longDesc = longDesc.Replace("\\n", "<br>");
            }
            catch { }
            try
            {
                shortDesc = ((Dictionary<string, object>)((Dictionary<string, object>)prod["ProductDescription"])["ProductDescription"])["ShortDesc"].ToString();
                shortDesc = shortDesc.Replace("\\n", "<br>");
            }
            catch { }

            // Every attribute named below, plus EANCode, is required. One missing key aborts the
            // whole assignment, leaves the empty product from above and sets Success to NoData.
            try
            {
                // An out-of-range Code fails the same way as a missing key. The message goes to
                // the console, and the empty product left in Result has null feature and gallery
                // lists.
                Result = new IcecatProduct()
                {
                    Code = Convert.ToInt16(prod["Code"].ToString()),
                    ID = prod["ID"].ToString(),
                    Name = prod["Name"].ToString(),
                    ProdId = prod["Prod_id"].ToString(),
                    Quality = prod["Quality"].ToString(),
                    ReleaseDate = prod["ReleaseDate"].ToString(),
                    Title = prod["Title"].ToString(),
                    EAN = ((Dictionary<string, object>)((Dictionary<string, object>)prod["EANCode"])["EANCode"])["EAN"].ToString(),
                    HighPic = prod["HighPic"].ToString(),
                    HighPicHeight = prod["HighPicHeight"].ToString(),
                    HighPicSize = prod["HighPicSize"].ToString(),
                    HighPicWidth = prod["HighPicWidth"].ToString(),
                    LowPic = prod["LowPic"].ToString(),
                    LowPicHeight = prod["LowPicHeight"].ToString(),
                    LowPicSize = prod["LowPicSize"].ToString(),
                    LowPicWidth = prod["LowPicWidth"].ToString(),
                    Pic500x500 = prod["Pic500x500"].ToString(),
                    Pic500x500Height = prod["Pic500x500Height"].ToString(),
                    Pic500x500Size = prod["Pic500x500Size"].ToString(),
                    Pic500x500Width = prod["Pic500x500Width"].ToString(),
                    ThumbPic = prod["ThumbPic"].ToString(),
                    ThumbPicSize = prod["ThumbPicSize"].ToString(),
                    LongDesc = longDesc,
                    ShortDesc = shortDesc,
                    ProductFeature = productFeatures,
                    ProductGallery = productGallery
                };
            }
            catch (Exception e) { Console.WriteLine("ERROR: " + e.Message); Success = SuccessValue.NoData; }
        }

        /// <summary>
        /// Returns a dictionary with one key, the element's name, whose value holds the attributes
        /// as strings and the child elements, recursively, in the same one-entry shape. Attributes
        /// come first and then children, under one counter, so a name seen before gets _1, _2 and
        /// so on in order of arrival. Element text is not stored. Recursion depth equals the
        /// nesting depth of the XML.
        /// </summary>
        public Dictionary<string, object> GetElement(XElement el)
        {
            int eleI = 1;
            var retDict = new Dictionary<string, object>();
            // meta is new and empty on each call, so the check below always takes its first branch
            // and the returned key is never suffixed; the constructor's double indexing depends on
            // this.
            var meta = new Dictionary<string, object>();
            string elName = el.Name.ToString();

            // Attribute einlesen
            if (el.HasAttributes)
            {
                foreach (var attr in el.Attributes())
                {
                    string elAttrName = attr.Name.ToString();
                    string elAttrVal = attr.Value;

                    // XML forbids repeated attribute names within one element, so suffixes in
                    // practice come from the child names below, including a child named like an
                    // attribute.
                    if (!retDict.ContainsKey(elAttrName))
                    {
                        retDict.Add(elAttrName, elAttrVal);
                    }
                    else
                        retDict.Add(elAttrName + "_" + eleI++, elAttrVal);
                }
            }

            // Elemente einlesen
            if (el.HasElements)
            {
                foreach (var element in el.Elements())
                {
                    // XName.ToString puts a namespace in braces before the local name, so
                    // namespaced elements get keys such as {uri}Product that the plain-name
                    // lookups in the constructor will not match.
                    string childName = element.Name.ToString();
                    object childvalue = GetElement(element);

                    if (!retDict.ContainsKey(childName))
                    {
                        retDict.Add(childName, childvalue);
                    }
                    else
                        retDict.Add(childName + "_" + eleI++, childvalue);
                }
            }

            if (!meta.ContainsKey(elName))
            {
                meta.Add(elName, retDict);
            }
            else
                meta.Add(elName + "_" + eleI++, retDict);

            return meta;
        }
    }

}
