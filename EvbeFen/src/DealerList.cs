/*
 * Describes the dealers and products XML feeds as classes that XmlSerializer can read. Attributes
 * map each property to an element or attribute name. DealerList and ProductList are roots whose
 * arrays collect repeated elements found directly under the root. Dealer nests a DealerAddress and
 * a wrapped Products list of the same Product2 type the product feed uses. Dealer compares by Id
 * alone, and DealerAddress joins its text fields into one display string.
 */
using System.Xml.Serialization;

/// <summary>
/// Root element for the dealers XML feed.
/// </summary>
[XmlRoot("Dealers")]
public class DealerList
{
    /// <summary>
    /// With no wrapper element, each Dealer child of the root becomes one item; the initializer
    /// keeps Items an empty array rather than null on a new instance.
    /// </summary>
    [XmlElement("Dealer")]
    public Dealer[] Items { get; set; } = new Dealer[0];
}

/// <summary>
/// A single dealer entry from the XML feed.
/// </summary>
[XmlType("Dealer")]
public class Dealer : System.IEquatable<Dealer>
{
    /// <summary>
    /// Read from the id attribute of the Dealer element rather than from a child element.
    /// </summary>
    [XmlAttribute("id")]
    public int Id { get; set; }

    [XmlElement("Name")]
    public string? Name { get; set; }

    [XmlElement("ParentId")]
    public int ParentId { get; set; }

    [XmlElement("ParentName")]
    public string? ParentName { get; set; }

    [XmlElement("Address")]
    public DealerAddress? Address { get; set; }

    [XmlElement("CustomerTypeCode")]
    public string? CustomerTypeCode { get; set; }

    [XmlElement("CustomerType")]
    public string? CustomerType { get; set; }

    [XmlElement("PhoneNumber")]
    public string? PhoneNumber { get; set; }

    [XmlElement("EmailAddress")]
    public string? EmailAddress { get; set; }

    [XmlElement("Website")]
    public string? Website { get; set; }

    /// <summary>
    /// Unlike Items on the roots, this expects a Products wrapper element whose children are named
    /// Product, the XmlType of Product2.
    /// </summary>
    [XmlArray("Products")]
    public Product2[]? Products { get; set; }

    [XmlElement("HasLogo")]
    public bool HasLogo { get; set; }

    /// <summary>
    /// Equality looks only at Id, so two dealers with id 7 but different names or addresses count
    /// as equal; null is never equal.
    /// </summary>
    public bool Equals(Dealer? other) => other != null && other.Id == Id;
}

/// <summary>
/// Dealer address (coordinates + text).
/// </summary>
[XmlType("DealerAddress")]
public class DealerAddress
{
    [XmlElement("Latitude")]
    public double Latitude { get; set; }

    [XmlElement("Longitude")]
    public double Longitude { get; set; }

    [XmlElement("Line1")]
    public string? Line1 { get; set; }

    [XmlElement("Line2")]
    public string? Line2 { get; set; }

    [XmlElement("City")]
    public string? City { get; set; }

    [XmlElement("County")]
    public string? County { get; set; }

    [XmlElement("Postcode")]
    public string? Postcode { get; set; }

    [XmlElement("CountryCode")]
    public string? CountryCode { get; set; }

    [XmlElement("CountryName")]
    public string? CountryName { get; set; }

    /// <summary>
    /// Joins the address lines that are set with newlines for display.
    /// </summary>
    public string FormatAddress()
    {
        // For example, Line1 "1 High St", City "Leeds" and every other field null gives "1 High
        // St", a newline, then "Leeds"; Postcode is placed before County.
        var sb = new System.Text.StringBuilder();
        AppendIfNotNull(sb, Line1);
        AppendIfNotNull(sb, Line2);
        AppendIfNotNull(sb, City);
        AppendIfNotNull(sb, Postcode);
        AppendIfNotNull(sb, County);
        AppendIfNotNull(sb, CountryName);
        return sb.ToString();
    }

    private void AppendIfNotNull(System.Text.StringBuilder sb, string? value)
    {
        if (value == null) return;
        // A separator goes in only before the second or a later part, so the result never starts
        // or ends with a newline and is empty when every field is null.
        if (sb.Length > 0) sb.AppendLine();
        sb.Append(value);
    }
}

/// <summary>
/// Root element for the products XML feed.
/// </summary>
[XmlRoot("Products")]
public class ProductList
{
    [XmlElement("Product")]
    public Product2[] Items { get; set; } = new Product2[0];
}

/// <summary>
/// A single product from the XML feed.
/// </summary>
[XmlType("Product")]
public class Product2
{
    [XmlAttribute("id")]
    public int Id { get; set; }

    [XmlElement("Title")]
    public string? Title { get; set; }

    [XmlElement("Make")]
    public string? Make { get; set; }

    [XmlElement("ProductUrl")]
    public string? ProductUrl { get; set; }

    [XmlElement("ImageUrl")]
    public string? ImageUrl { get; set; }

    [XmlElement("Description")]
    public string? Description { get; set; }
}

/// <summary>
/// A single dongle entry from the XML feed.
/// </summary>
[XmlType("Dongle")]
public class Dongle
{
    [XmlAttribute("id")]
    public string? Id { get; set; }

    [XmlElement("TypeCode")]
    public string? TypeCode { get; set; }

    [XmlElement("TypeName")]
    public string? TypeName { get; set; }

    [XmlElement("Assigned")]
    public bool Assigned { get; set; }

    [XmlElement("DealerId")]
    public int DealerId { get; set; }
}
