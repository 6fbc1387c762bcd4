/*
 * Declares separate ApiException subtypes for product-code and flash-file failures, so callers can
 * catch each case by its type. Each one only forwards its message to the base constructor and adds
 * no fields or behaviour of its own.
 */
namespace EvbeFen.WebApi.EvbeFenCloud
{
    class ProductCodeNotFoundException : ApiException
    {
        public ProductCodeNotFoundException(string message) : base(message) { }
    }

    class ProductCodeAlreadyRedeemedException : ApiException
    {
        public ProductCodeAlreadyRedeemedException(string message) : base(message) { }
    }

    class ProductCodeCancelledException : ApiException
    {
        public ProductCodeCancelledException(string message) : base(message) { }
    }

    class DuplicateProductCodeException : ApiException
    {
        public DuplicateProductCodeException(string message) : base(message) { }
    }

    class MissingUnlockedFlashFilesException : ApiException
    {
        public MissingUnlockedFlashFilesException(string message) : base(message) { }
    }
}
