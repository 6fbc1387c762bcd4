/*
 * Signals malformed table input and carries only a message.
 */
using System;

internal class TableFormatException : Exception {
    public TableFormatException(string message) : base(message) {
    }
}
