using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Policy;
using System.Xml.Serialization;

namespace Draderel.Utils
{
    public enum DictionaryColumn
    {

        Key,

        Value,
    }

    public enum DictionarySorting
    {

        Ascending,

        Descending,
    }

    public enum HttpMethod
    {
        Post,

        Get,

        Put,
    }

    public enum Points
    {

        NoPoint,

        OnePoint,

        ThreePoints,

        NotSpecified,

        None = NoPoint,

        Begin = NoPoint,

        Middle = OnePoint,

        End = ThreePoints,

        Dreipunkt = ThreePoints,

        Dots = ThreePoints,

        Ellipsis = ThreePoints,

        TRAILING_DOTS = ThreePoints,

        Append = ThreePoints,

        Empty = NoPoint,

        Keine = NoPoint,

        Zero = NoPoint,

        Drei = ThreePoints,

        Three = ThreePoints,

        ThreeThird = ThreePoints,

        Pdots = ThreePoints,

        DOTSFORDROP = ThreePoints,

        MIDDLE = OnePoint,

        Right = ThreePoints,

        Char = OnePoint,
    }

    public enum SecurityProtocolLevel
    {

        Unknown,

        Tls,

        Tls11,

        Tls12,

        AllTls,

        Ssl3,

        All,
    }

    public enum ZoneLevel
    {

        /// <summary>
        /// Values increase with the security level, so levels can be compared numerically.
        /// </summary>
        LowestSecurityLevel = 0x10000,

        LowSecurityLevel = 0x10500,

        NormalSecurityLevel = 0x11000,

        NormalToHighSecurityLevel = 0x11500,

        HighSecurityLevel = 0x12000,
    }

    public enum ZoneType
    {

        Computer,

        Intranet,

        TrustedSites,

        Internet,

        RestrictedSites,
    }

    /// <summary>
    /// Kinds of XmlResult; Empty is what remains when none of value, list or map is set.
    /// </summary>
    public enum ResultType
    {
        Empty,

        Value,

        Array,

        Dictionary,
    }
}
