/*
 * Immutable settings bundle: test type, iteration delay and count, error message.
 */
namespace Aras.TestConverter;

/// <summary>
/// Positional record, so two configurations with equal values compare equal.
/// </summary>
public record TestConverterConfiguration(string TestType, int IterationDelay, int IterationCount, string ErrorMessage);
