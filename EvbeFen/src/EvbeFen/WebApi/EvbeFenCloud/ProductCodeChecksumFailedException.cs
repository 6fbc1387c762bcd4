namespace EvbeFen.WebApi.EvbeFenCloud
{
    using System.Net.Http;
    using System.Net.Http.Headers;

#pragma warning disable // Disable all warnings

    #region Exceptions

    /// <summary>
    /// The requested product code failed checksum.
    /// </summary>
    internal class ProductCodeChecksumFailedException : ApiException
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ProductCodeChecksumFailedException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public ProductCodeChecksumFailedException(string message) : base(message) { }
    }

#pragma warning restore

    #endregion
}
