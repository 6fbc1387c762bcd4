/*
 * Exception type whose only constructor hands its message straight to the base Exception.
 */
using System;
    internal class ConfigurationException : Exception
    {
        public ConfigurationException(string message)
            : base(message)
        {
        }
    }
