namespace EvbeFen
{
    /// <summary>
    /// Mutable value type, so copies made by assignment change independently.
    /// </summary>
    public struct NameValuePair
    {
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name value</param>
        /// <param name="value">associated value</param>
        public NameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
