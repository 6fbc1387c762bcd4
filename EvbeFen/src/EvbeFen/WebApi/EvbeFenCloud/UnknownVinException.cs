namespace EvbeFen.WebApi.EvbeFenCloud
{
    using System.Net.Http;
    using System.Net.Http.Headers;

#pragma warning disable // Disable all warnings

    #region Exceptions

    /// <summary>
    /// Raised for a VIN the service does not recognise. It derives from ApiException, so existing
    /// ApiException handlers also catch it.
    /// </summary>
    internal class UnknownVinException : ApiException
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="UnknownVinException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public UnknownVinException(string message) : base(message) { }
    }

#pragma warning restore

    #endregion
}
