/*
 * Stand-in for the maker's package Aldavo.Labs.Utilities.Guard, which no registry serves: argument
 * checks that throw with the caller's message.
 */
using System;

namespace Aldavo.Labs.Utilities.Guard;

public sealed class Guard
{
    /// <summary>
    /// Entry point of the checks: Guard.Against.NullOrEmpty(...).
    /// </summary>
    public static Guard Against { get; } = new();

    private Guard() { }

    /// <summary>
    /// Throws an ArgumentException with the message when the value is null or empty.
    /// </summary>
    public string NullOrEmpty(string? value, string parameterName, string message)
    {
        if (string.IsNullOrEmpty(value)) throw new ArgumentException(message, parameterName);
        return value;
    }
}
