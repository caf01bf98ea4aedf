/*
 * Defines the XML shapes exchanged with the marketplace upload service for categories, deletions
 * and upload replies, with XmlSerializer attributes fixing every element and attribute name.
 * Category converts between the local Kategorie entity and its wire form in both directions.
 * CategoryDeletion and ProductDeletion take only the shop id of a Kategorie or Artikel. An
 * UploadResponse holds lists of confirmations and errors, each with one property per kind of item
 * it can refer to, and UploadError derives a numeric id from its message text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draderel.Utils;
using Draderel.Common;
using Draderel.Common.Logging;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlType(TypeName = "category")]
    public class Category
    {
        [XmlAttribute(AttributeName = "code")]
        public String Code { get; set; }
        [XmlElement(ElementName = "name")]
        public String Name { get; set; }
        [XmlElement(ElementName = "shortDescription")]
        public String ShortDescription { get; set; }
        [XmlElement(ElementName = "parent")]
        public Parent Parent { get; set; }

        public Category()
        {
        }

        /// <summary>
        /// Builds the wire form from a local category. The description is shortened with Cut(100)
        /// and stays null when it has no content, so XmlSerializer omits the element. The parent is
        /// set only when the parent exists and is active, so a category under an inactive parent is
        /// serialized without a parent element.
        /// </summary>
        public Category(Kategorie kategorie)
        {
            Code = kategorie.ShopId;
            Name = kategorie.Name;
            if (kategorie.Beschreibung.HasContent())
            {
                ShortDescription = kategorie.Beschreibung.Cut(100);
            }
            if (kategorie.OberKategorie != null && kategorie.OberKategorie.Aktiv)
            {
                Parent = new Parent() { Code = kategorie.OberKategorie.ShopId };
            }
        }

        /// <summary>
        /// Name and description go into the Wawi slot of the multi-language values. The parent is a
        /// stub that carries only its ShopId, with every other field left at its default.
        /// </summary>
        public Kategorie ToKategorie()
        {
            Kategorie result = new Kategorie();
            result.ShopId = Code;
            result.OberKategorie = Parent == null ? null : new Kategorie() { ShopId = Parent.Code };
            result.MultiName.ValueWawi = Name;
            result.MultiBeschreibung.ValueWawi = ShortDescription;
            return result;
        }
    }

    [XmlType(TypeName = "parent")]
    public class Parent
    {
        [XmlAttribute(AttributeName = "code")]
        public String Code { get; set; }
    }

    [XmlType(TypeName = "deletions")]
    public class Deletions
    {
        /// <summary>
        /// XmlElement on a list writes each entry as a repeated sibling element with no wrapping
        /// element, and a null list writes nothing.
        /// </summary>
        [XmlElement(ElementName = "categoryDeletion")]
        public List<CategoryDeletion> CategoryDeletions { get; set; }
        [XmlElement(ElementName = "productDeletion")]
        public List<ProductDeletion> ProductDeletion { get; set; }
    }

    [XmlType(TypeName = "categoryDeletion")]
    public class CategoryDeletion
    {
        [XmlAttribute(AttributeName = "code")]
        public String Code { get; set; }

        public CategoryDeletion()
        {
        }

        public CategoryDeletion(Kategorie kategorie)
        {
            Code = kategorie.ShopId;
        }
    }

    [XmlType(TypeName = "productDeletion")]
    public class ProductDeletion
    {
        /// <summary>
        /// Qualified with the common-schema namespace, unlike the other elements here, which take
        /// the namespace of their parent.
        /// </summary>
        [XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
        public string ProductId { get; set; }

        public ProductDeletion()
        {
        }

        public ProductDeletion(Artikel artikel)
        {
            ProductId = artikel.ShopId;
        }
    }

    [XmlRoot(ElementName = "uploadResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/products")]
    public class UploadResponse
    {
        [XmlElement(ElementName = "confirmation")]
        public List<UploadConfirmation> Confirmations { get; set; }
        [XmlElement(ElementName = "error")]
        public List<UploadError> Errors { get; set; }
    }

    /// <summary>
    /// Holds one echoed item. Properties whose element is absent from the reply stay null after
    /// deserialization.
    /// </summary>
    public class UploadConfirmation
    {
        [XmlElement(ElementName = "productDescription")]
        public ProductDescription ProductDescription { get; set; }

        [XmlElement(ElementName = "productOffer")]
        public ProductOffer ProductOffer { get; set; }

        [XmlElement(ElementName = "category")]
        public Category Category { get; set; }

        [XmlElement(ElementName = "categoryDeletion")]
        public CategoryDeletion CategoryDeletion { get; set; }

        [XmlElement(ElementName = "productDeletion")]
        public ProductDeletion ProductDeletion { get; set; }
    }

    public class UploadError
    {
        /// <summary>
        /// Takes the text between "(Code: " and the first ")" after it in ErrorMessage and parses
        /// it as an integer. For example, "Invalid price (Code: 42)" gives 42. The result is -1
        /// whenever the chain yields no value.
        /// </summary>
        public int ErrorId => Option<string>.Create(ErrorMessage)
            .TryMap(s => new System.Text.RegularExpressions.Regex(@"\(Code: (.*?)\)").Match(ErrorMessage).Groups[1].ToString())
            .ParseInt32().GetOrDefault(-1);

        [XmlElement(ElementName = "errorCode")]
        public String ErrorCode { get; set; }
        [XmlElement(ElementName = "errorMessage")]
        public String ErrorMessage { get; set; }

        [XmlElement(ElementName = "productDescription")]
        public ProductDescription ProductDescription { get; set; }

        [XmlElement(ElementName = "productOffer")]
        public ProductOffer ProductOffer { get; set; }

        [XmlElement(ElementName = "category")]
        public Category Category { get; set; }

        [XmlElement(ElementName = "categoryDeletion")]
        public CategoryDeletion CategoryDeletion { get; set; }

        [XmlElement(ElementName = "productDeletion")]
        public ProductDeletion ProductDeletion { get; set; }
    }
}
