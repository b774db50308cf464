/*
 * ProvideValue looks Text up in Lang.ResourceManager under Lang.Culture, so a key with no resource
 * yields null; the untyped interface method forwards to it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Localization;

// {localization:Translate Key} gives the Lang text of that key.
[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension<string>
{
    public string Text { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider) => Lang.ResourceManager.GetString(Text, Lang.Culture);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
