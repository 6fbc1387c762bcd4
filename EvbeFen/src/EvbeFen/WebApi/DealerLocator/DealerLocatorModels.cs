namespace EvbeFen.WebApi.DealerLocator
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a dealer returned from the web service.
    /// </summary>
    public class Dealer : IEquatable<Dealer>
    {
        /// <summary>
        /// Gets or sets the id of the dealer.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the dealer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id of the parent relationship of the dealer.
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Gets or sets the name of the parent relationship of the dealer.
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// Gets or sets the address of the dealer.
        /// </summary>
        public DealerAddress Address { get; set; }

        /// <summary>
        /// Gets or sets the dealer type code.
        /// </summary>
        public string CustomerTypeCode { get; set; }

        /// <summary>
        /// Gets or sets the dealer type.
        /// </summary>
        public string CustomerType { get; set; }

        /// <summary>
        /// Gets or sets the phone number of the dealer
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the email address of the dealer
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the website url of the dealer
        /// </summary>
        public string Website { get; set; }

        /// <summary>
        /// Gets or sets the products available at the dealer.
        /// </summary>
        public Product[] Products { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dealer has a custom logo.
        /// </summary>
        public bool HasLogo { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        public bool Equals(Dealer other)
        {
            // A null argument is simply unequal rather than an error, so callers can compare
            // against optional lookups without guarding.
            if (other == null)
            {
                return false;
            }

            // Identity is the Id alone; two dealers with the same Id but different names,
            // addresses or products count as equal. Object.Equals and GetHashCode are not
            // overridden, so hashed collections and the non-generic Equals still use reference
            // identity.
            return other.Id == this.Id;
        }
    }

    /// <summary>
    /// Represents the address of a dealer.
    /// </summary>
    public class DealerAddress
    {
        /// <summary>
        /// Gets or sets the latitude of the location.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude of the location.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the first row of the address.
        /// </summary>
        public string Line1 { get; set; }

        /// <summary>
        /// Gets or sets the second row of the address.
        /// </summary>
        public string Line2 { get; set; }

        /// <summary>
        /// Gets or sets the city of the address.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the county of the address.
        /// </summary>
        public string County { get; set; }

        /// <summary>
        /// Gets or sets the postcode of the address.
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// Gets or sets the two letter country code of the address.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the full country name of the address.
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// Returns the address in the format of an postal address string.
        /// </summary>
        /// <returns>Returns the address in the format of an postal address string</returns>
        public string ToPostalString()
        {
            // Parts are joined in postal order with the postcode placed before the county, so a
            // full address reads Line1, Line2, City, Postcode, County, CountryName.
            StringBuilder stringBuilder = new StringBuilder();
            this.AddToAddress(stringBuilder, this.Line1);
            this.AddToAddress(stringBuilder, this.Line2);
            this.AddToAddress(stringBuilder, this.City);
            this.AddToAddress(stringBuilder, this.Postcode);
            // County follows the postcode here, unlike the order of the properties on the class.
            this.AddToAddress(stringBuilder, this.County);
            this.AddToAddress(stringBuilder, this.CountryName);

            return stringBuilder.ToString();
        }

        private void AddToAddress(StringBuilder builder, string part)
        {
            // Only null is skipped; an empty string still adds a line break, so a blank Line2
            // leaves an empty line between Line1 and City.
            if (part == null)
            {
                return;
            }

            // The separator goes before every part except the first one written, so the result has
            // no leading or trailing line break. With Line1 "1 High St", City "Leeds" and all else
            // null, the result is "1 High St", a newline, then "Leeds".
            if (builder.Length > 0)
            {
                builder.AppendLine();
            }

            // Parts are appended as given, without trimming, so surrounding spaces in the source
            // data stay in the output.
            builder.Append(part);
        }
    }

    /// <summary>
    /// Represents a list of products returned from the web service.
    /// </summary>
    [XmlRoot("Products")]
    public class ProductsList
    {
        /// <summary>
        /// Gets or sets the collection of products.
        /// </summary>
        [XmlElement(ElementName = "Product")]
        public Product[] Items { get; set; } = new Product[0];
    }

    /// <summary>
    /// Represents a product returned from the web service.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Gets or sets the id of the product.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the title of the product.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the make of the product.
        /// </summary>
        public string Make { get; set; }

        /// <summary>
        /// Gets or sets the product URL.
        /// </summary>
        public string ProductUrl { get; set; }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the description of the product.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Represents a dongle returned from the web service.
    /// </summary>
    public class Dongle
    {
        /// <summary>
        /// Gets or sets the id of the dongle.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the type code of the dongle.
        /// </summary>
        public string TypeCode { get; set; }

        /// <summary>
        /// Gets or sets the type name of the dongle.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dongle is assigned.
        /// </summary>
        public bool Assigned { get; set; }

        /// <summary>
        /// Gets or sets the dealer id that the dongle is assigned to.
        /// </summary>
        public int DealerId { get; set; }
    }
}
