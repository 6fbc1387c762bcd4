/// <summary>
/// Exception that only carries a message, handed to the ApiException base.
/// </summary>
internal class StringRequest : ApiException {
  public StringRequest(string message) : base(message) {
  }
}
