using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemsChoiceType
{

    absoluteDiscount,

    originalPrice,

    relativeDiscount,

    value,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemsChoiceType1
{

    attributes,

    bundlingId,

    categories,

    deliveryCosts,

    description,

    name,

    options,

    price,

    refGroup,

    refNumber,

    simpleFeatures,

    stock,

    summary,

    taxes,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum cancelReason
{

    no_longer_available,

    not_published,

    other,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum delayInfo
{

    d1,

    d2,

    d3,

    d4,

    d5,

    d6,

    d7,

    d8,

    d9,

    d10,

    d11,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum deliveryStatus
{

    NOT_SHIPPED,

    SHIPPED,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum orderStatus
{

    OPEN,

    IN_PROGRESS,

    COMPLETED,

    DELAYED,

    CANCELLED,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum orderType
{

    MERCHANT_ORDER,

    CUSTOMER_RETURN_ORDER,

    CANCEL_ORDER,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
public enum paymentStatus
{

    NOT_PAID,

    PAID,
}
