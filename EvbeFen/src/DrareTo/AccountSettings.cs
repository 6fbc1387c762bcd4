namespace DrareTo
{
    public class AccountSettings
    {
        public string Email { get; set; }
        public string AccessToken { get; set; }

        /// <summary>
        /// Resets both fields to null, logging the account out locally.
        /// </summary>
        public void Clear()
        {
            Email = null;
            AccessToken = null;
        }
    }
}
