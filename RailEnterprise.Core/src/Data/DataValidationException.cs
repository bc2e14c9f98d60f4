/*
 * Carries every game-data validation error, both joined into one newline-separated message and as
 * a list callers can inspect one by one.
 */
using System;
using System.Collections.Generic;

namespace RailEnterprise.Core.Data;

/// <summary>Dati di gioco incoerenti.</summary>
public sealed class DataValidationException(IReadOnlyList<string> errors) : Exception("Dati di gioco non validi:" + Environment.NewLine + string.Join(Environment.NewLine, errors))
{
    public IReadOnlyList<string> Errors { get; } = errors;
}
