/*
 * Finds the app's internal Lang class by name through reflection and checks that every static
 * string property on it, public or not, holds text that is not blank.
 */
using System.Reflection;
using Flow.Maui.Localization;
using Xunit;

namespace Flow.Maui.Tests;

public class LangTests
{
    [Fact]
    public void EveryLangKeyHasText()
    {
        // Lang is internal: reach it by name through the app assembly.
        var lang = typeof(TranslateExtension).Assembly.GetType("Flow.Maui.Localization.Lang", throwOnError: true)!;
        var keys = lang.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(p => p.PropertyType == typeof(string))
            .ToList();

        // Without this check, a failed lookup that found no keys would make the empty missing list
        // pass.
        Assert.NotEmpty(keys);
        var missing = keys.Where(p => string.IsNullOrWhiteSpace((string?)p.GetValue(null))).Select(p => p.Name).ToList();
        Assert.Empty(missing);
    }
}
