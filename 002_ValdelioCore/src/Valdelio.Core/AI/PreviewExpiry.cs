/*
 * Holds a fixed preview cutoff, checks local time against it, and formats the expiry message.
 */
using System;

namespace Valdelio.Core;

public static class PreviewExpiry
{
    public static readonly DateTime Date = new(2026, 12, 31, 23, 59, 59);

    public static bool Expired => DateTime.Now > Date;

    public static string Message => $"Esta versión de prueba de Valdelio expiró el {Date:yyyy-MM-dd}.";
}
