namespace AlnoNor.Tests;

/// <summary>
/// Tests that change AppSettingsService.Current run one after another and apart from every other
/// test, so no test reads a language, currency or threshold another test has set for a moment.
/// </summary>
[CollectionDefinition("Settings", DisableParallelization = true)]
public sealed class SettingsCollection
{
}
