namespace EvbeFen.WebApi.DealerLocator
{
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a list of dealers returned from the web service.
    /// </summary>
    [XmlRoot("Dealers")]
    public class DealersList
    {
        /// <summary>
        /// Gets or sets the collection of dealers.
        /// </summary>
        [XmlElement(ElementName = "Dealer")]
        public Dealer[] Items { get; set; } = new Dealer[0];
    }
}
