// The screen as text: what a user would see of the window, one numbered line per item, and what a
// finger or keyboard does to each item. Only visible views are shown; of a SubPageContainer only
// its top sub page; of an open alert or action sheet only the alert, as it covers the page.
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Internals;

namespace Flow.Maui.Host;

sealed class ScreenText
{
    const int MaxText = 300;
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new();

    readonly List<ScreenItem> items = new();
    readonly List<string> lines = new();
    int indent;

    public string Text => string.Join(Environment.NewLine, lines);

    public ScreenText(Window window, bool asleep)
    {
        var page = TopPage(window);
        var title = string.IsNullOrEmpty(page?.Title) ? "" : $" \"{page.Title}\"";
        lines.Add($"== {page?.GetType().Name ?? "no page"}{title}{(asleep ? " (app in the background)" : "")} ==");
        if (PhoneHost.OpenDialogs.Count > 0)
            AddDialog(PhoneHost.OpenDialogs[^1]);
        else if (page != null)
        {
            AddNavigationBar(page);
            Walk(page);
        }
    }

    /// <summary>The page on top: the last modal page, else the window's page, through navigation pages.</summary>
    public static Page? TopPage(Window window)
    {
        var page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
        while (page is NavigationPage navigation && navigation.CurrentPage != null)
            page = navigation.CurrentPage;
        return page;
    }

    public ScreenItem? Find(string target)
    {
        if (int.TryParse(target, out var number))
            return number >= 1 && number <= items.Count ? items[number - 1] : null;
        // A visible text: exact before partial, tappable before not.
        return items.Where(i => i.Label.Equals(target, StringComparison.OrdinalIgnoreCase)).OrderBy(i => i.IsTappable ? 0 : 1).FirstOrDefault()
            ?? items.Where(i => i.Label.Contains(target, StringComparison.OrdinalIgnoreCase)).OrderBy(i => i.IsTappable ? 0 : 1).FirstOrDefault();
    }

    void Add(ScreenItem item, string shown)
    {
        items.Add(item);
        var off = item.Element is VisualElement { IsEnabled: false } && item.IsTappable ? " (disabled)" : "";
        lines.Add($"{new string(' ', indent * 2)}[{items.Count}] {shown}{off}");
    }

    void AddDialog(object dialog)
    {
        switch (dialog)
        {
            case AlertArguments alert:
                lines.Add($"-- alert: {alert.Title} --");
                if (!string.IsNullOrEmpty(alert.Message))
                    lines.Add(Short(alert.Message));
                if (alert.Accept != null)
                    Add(new ScreenItem(dialog, true, alert.Accept), $"[{alert.Accept}]");
                if (alert.Cancel != null)
                    Add(new ScreenItem(dialog, false, alert.Cancel), $"[{alert.Cancel}]");
                break;
            case ActionSheetArguments sheet:
                lines.Add($"-- action sheet: {sheet.Title} --");
                foreach (var button in sheet.Buttons.Where(b => b != null))
                    Add(new ScreenItem(dialog, button, button), $"[{button}]");
                if (sheet.Destruction != null)
                    Add(new ScreenItem(dialog, sheet.Destruction, sheet.Destruction), $"[{sheet.Destruction}]");
                if (sheet.Cancel != null)
                    Add(new ScreenItem(dialog, sheet.Cancel, sheet.Cancel), $"[{sheet.Cancel}]");
                break;
        }
    }

    void AddNavigationBar(Page page)
    {
        if (page.Parent is not NavigationPage navigation || !NavigationPage.GetHasNavigationBar(page))
            return;
        if (navigation.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(page))
            Add(new ScreenItem(navigation), "< back");
        foreach (var toolbarItem in page.ToolbarItems)
            Add(new ScreenItem(toolbarItem, toolbarItem.Text), $"[{toolbarItem.Text}]");
    }

    void Walk(Element element)
    {
        if (Hidden(element))
            return;
        if (element is SubPageContainer container)
        {
            if (container.CurrentSubPage != null)
                Walk(container.CurrentSubPage);
            return;
        }
        if (CheckedState(element) is bool isChecked)
        {
            var text = string.Join(" / ", Texts(element));
            Add(new ScreenItem(element, text), $"({(isChecked ? "x" : " ")}) {text}");
            return;
        }
        if (element is ItemsView itemsView)
        {
            WalkItems(itemsView);
            return;
        }
        var leaf = LeafText(element);
        var tappable = ScreenItem.HasTap(element);
        if (leaf != null)
        {
            if (tappable)
                Add(new ScreenItem(element, leaf == "" ? TapName(element) : Plain(element)), $"> {(leaf == "" ? TapName(element) : leaf)}");
            else if (leaf != "")
                Add(new ScreenItem(element, Plain(element)), leaf);
            return;
        }
        if (!tappable)
        {
            // One or two texts under a tappable overlay (a see-through box laid over them): one line.
            var shown = Children(element).Where(c => !Hidden(c)).ToList();
            var overlays = shown.Where(c => c is BoxView && ScreenItem.HasTap(c)).ToList();
            var texts = Texts(element);
            if (overlays.Count == 1 && texts.Count is 1 or 2 && shown.All(c => c == overlays[0] || !HoldsInteractive(c)))
            {
                var name = $"{TapName(overlays[0])}: {string.Join(" / ", texts)}";
                Add(new ScreenItem(overlays[0], name), "> " + name);
                return;
            }
            foreach (var child in shown)
                Walk(child);
            return;
        }
        // A tappable container: one line when it holds only texts (a card), else its line and
        // its content indented below it.
        if (!Children(element).Any(HoldsInteractive))
        {
            var texts = Texts(element);
            Add(new ScreenItem(element, string.Join(" / ", [TapName(element), .. texts])), texts.Count > 0 ? "> " + string.Join(" / ", texts) : $"> {TapName(element)}");
            return;
        }
        Add(new ScreenItem(element, string.Join(" / ", [TapName(element), .. Texts(element)])), $"> {TapName(element)}");
        indent++;
        foreach (var child in Children(element))
            Walk(child);
        indent--;
    }

    /// <summary>Hidden, see-through or laid out to nothing (as collapsed views are): not on screen.</summary>
    static bool Hidden(Element element) =>
        element is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 } or VisualElement { Width: 0 } or VisualElement { Height: 0 };

    static bool HoldsInteractive(Element element) =>
        !Hidden(element) && (element is Button or ImageButton or InputView or Microsoft.Maui.Controls.CheckBox or Switch or RadioButton or Slider or DatePicker or TimePicker or ItemsView
            || ScreenItem.HasTap(element) || Children(element).Any(HoldsInteractive));

    void WalkItems(ItemsView view)
    {
        if (view is StructuredItemsView structured)
            WalkPart(structured.Header);
        var source = view.ItemsSource?.Cast<object>().ToList() ?? [];
        if (source.Count == 0)
            WalkPart(view.EmptyView);
        var selectable = view is SelectableItemsView { SelectionMode: not SelectionMode.None } selection ? selection : null;
        foreach (var item in source)
        {
            var itemView = Realize(view, item, source);
            if (selectable == null)
            {
                Walk(itemView);
                continue;
            }
            var selected = selectable.SelectedItem == item || selectable.SelectedItems?.Contains(item) == true;
            Add(new ScreenItem(selectable, item, string.Join(" / ", Texts(itemView))), $"> item{(selected ? " (selected)" : "")}");
            indent++;
            Walk(itemView);
            indent--;
        }
        if (view is StructuredItemsView withFooter)
            WalkPart(withFooter.Footer);
    }

    void WalkPart(object? part)
    {
        if (part is Element element)
            Walk(element);
        else if (part != null)
            Add(new ScreenItem((Element?)null, part.ToString() ?? ""), part.ToString() ?? "");
    }

    /// <summary>The view a platform would show for an item: made once from the item template, then kept.</summary>
    static View Realize(ItemsView view, object item, List<object> source)
    {
        // On a phone a CollectionView creates views only for rows near the visible area and reuses
        // them while scrolling; here every item in the source gets its own view, which stays a
        // logical child of the list until the item leaves the source.
        var views = realized.GetOrCreateValue(view);
        foreach (var gone in views.Keys.Where(k => !source.Contains(k)).ToList())
        {
            view.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }
        if (views.TryGetValue(item, out var made))
            return made;
        var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
        made = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
        made.BindingContext = item;
        view.AddLogicalChild(made);
        return views[item] = made;
    }

    static IEnumerable<Element> Children(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();

    /// <summary>The text a leaf view shows ("" when none); null for containers.</summary>
    static string? LeafText(Element element) => element switch
    {
        Label label => Short(LabelText(label)),
        Button button => $"[{ButtonName(button)}]",
        ImageButton image => $"[{ImageName(image.Source)}]",
        Entry entry => $"entry \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\" ({entry.Placeholder})",
        Editor editor => $"editor \"{Short(editor.Text)}\" ({editor.Placeholder})",
        Microsoft.Maui.Controls.CheckBox box => $"({(box.IsChecked ? "x" : " ")})",
        Switch toggle => $"switch {(toggle.IsToggled ? "on" : "off")}",
        RadioButton radio => $"({(radio.IsChecked ? "o" : " ")}) {radio.Content}",
        Slider slider => $"slider {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})",
        DatePicker date => $"date {date.Date:yyyy-MM-dd}",
        TimePicker time => $"time {time.Time:hh\\:mm}",
        WebView web => web.Source is UrlWebViewSource url ? $"web page \"{(web.Handler as PhoneWebView)?.Title}\" {url.Url}"
            : $"web page {Short(Regex.Replace((web.Source as HtmlWebViewSource)?.Html ?? "", "<[^>]+>", " "))}",
        CommunityToolkit.Maui.Views.MediaElement video => $"video {video.Source}",
        ActivityIndicator busy => busy.IsRunning ? "(busy)" : "",
        ProgressBar bar => $"progress {bar.Progress:P0}",
        Image or BoxView or Microsoft.Maui.Controls.Shapes.Shape => "",
        _ => null,
    };

    static string LabelText(Label label)
    {
        var text = label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text ?? "";
        return label.TextType == TextType.Html ? WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " ")) : text;
    }

    /// <summary>On one line, cut at a readable length.</summary>
    static string Short(string? text)
    {
        text = Regex.Replace(text ?? "", @"\s*\n\s*", " / ").Trim();
        return text.Length <= MaxText ? text : text[..MaxText] + $"… (+{text.Length - MaxText} characters)";
    }

    /// <summary>A button's text, else its image or the image beside it (a send arrow).</summary>
    static string ButtonName(Button button) =>
        !string.IsNullOrEmpty(button.Text) ? Short(button.Text)
        : button.ImageSource != null ? ImageName(button.ImageSource)
        : button.Parent is Element parent && Children(parent).OfType<Image>().FirstOrDefault(i => !Hidden(i)) is Image image ? ImageName(image.Source)
        : "button";

    static string ImageName(ImageSource? source) => source is FileImageSource file ? file.File : source?.ToString() ?? "image";

    /// <summary>The texts shown inside an element, in order.</summary>
    static List<string> Texts(Element element)
    {
        var texts = new List<string>();
        void Collect(Element e)
        {
            if (Hidden(e))
                return;
            var text = e switch
            {
                Label label => LabelText(label),
                Button button => button.Text,
                Entry or Editor => null,
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(text))
                texts.Add(Short(text));
            foreach (var child in Children(e))
                Collect(child);
        }
        Collect(element);
        return texts;
    }

    /// <summary>The text a user would call the item by.</summary>
    static string Plain(Element element) => element switch
    {
        Label label => Short(LabelText(label)),
        Button button => ButtonName(button),
        Entry entry => entry.Placeholder ?? "",
        Editor editor => editor.Placeholder ?? "",
        _ => LeafText(element) ?? "",
    };

    /// <summary>A name for what a tap does: the handler's name (e.g. SettingsButton for
    /// SettingsButton_Clicked), else an image's file, else "tap".</summary>
    static string TapName(Element element)
    {
        foreach (var tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>())
        {
            var handler = ScreenItem.TappedHandlers(tap).Select(d => d.Method.Name).FirstOrDefault(n => !n.Contains('<'));
            if (handler != null)
                return Regex.Replace(handler, "_?(Clicked|Tapped)$", "");
        }
        if (element is Image image)
            return ImageName(image.Source);
        return "tap";
    }

    /// <summary>Checked state of the app's own option views (a bool IsChecked or IsSelected).</summary>
    public static bool? CheckedState(Element element)
    {
        var type = element.GetType();
        if (element is not View or Layout || type.Assembly == typeof(View).Assembly)
            return null;
        var property = type.GetProperty("IsChecked") ?? type.GetProperty("IsSelected");
        return property?.PropertyType == typeof(bool) ? (bool)property.GetValue(element)! : null;
    }
}

/// <summary>One numbered item of the screen and what a user can do with it.</summary>
sealed class ScreenItem
{
    static readonly FieldInfo tappedField = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.NonPublic | BindingFlags.Instance)!;
    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;

    public Element? Element { get; }
    public string Label { get; }

    readonly object? dialog, answer, data;
    readonly NavigationPage? navigation;
    readonly ToolbarItem? toolbarItem;

    public ScreenItem(Element? element, string label)
    {
        Element = element;
        Label = label;
    }

    public ScreenItem(object dialog, object? answer, string label) : this((Element?)null, label)
    {
        this.dialog = dialog;
        this.answer = answer;
    }

    public ScreenItem(SelectableItemsView view, object item, string label) : this(view, label) => data = item;

    public ScreenItem(NavigationPage navigation) : this((Element?)null, "back") => this.navigation = navigation;

    public ScreenItem(ToolbarItem item, string label) : this((Element?)null, label) => toolbarItem = item;

    public bool IsTappable => dialog != null || navigation != null || toolbarItem != null || data != null
        || Element is Button or ImageButton or Microsoft.Maui.Controls.CheckBox or Switch or RadioButton || (Element != null && HasTap(Element));

    public static IEnumerable<Delegate> TappedHandlers(TapGestureRecognizer tap) =>
        (tappedField.GetValue(tap) as Delegate)?.GetInvocationList() ?? [];

    static IEnumerable<TapGestureRecognizer> Taps(Element element) =>
        element is View view
            ? view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.Command != null || TappedHandlers(t).Any())
            : [];

    public static bool HasTap(Element element) => Taps(element).Any();

    /// <summary>Closes an open alert or action sheet with <paramref name="result"/> (null: its cancel).</summary>
    public static void Answer(object dialog, object? result)
    {
        PhoneHost.OpenDialogs.Remove(dialog);
        switch (dialog)
        {
            case AlertArguments alert:
                alert.SetResult(result as bool? ?? false);
                break;
            case ActionSheetArguments sheet:
                sheet.SetResult(result as string ?? sheet.Cancel);
                break;
        }
    }

    public string Tap()
    {
        if (dialog != null)
        {
            Answer(dialog, answer);
            return $"tapped {Label}";
        }
        if (navigation != null)
        {
            _ = navigation.PopAsync();
            return "tapped back";
        }
        if (toolbarItem != null)
        {
            ((IMenuItemController)toolbarItem).Activate();
            return $"tapped {Label}";
        }
        if (Element is SelectableItemsView view)
        {
            if (view.SelectionMode == SelectionMode.Multiple)
            {
                if (!view.SelectedItems.Remove(data!))
                    view.SelectedItems.Add(data!);
            }
            else
                view.SelectedItem = data;
            return $"tapped item {Label}";
        }
        // The finger lands on the element: the first tappable view under it takes the tap, the
        // element itself, one of its parents, or a tappable overlay laid over it.
        var done = TapUnder(Element);
        return done == "" ? $"tapped {Label}" : done;
    }

    static string TapUnder(Element? start)
    {
        for (var element = start; element != null && element is not Page; element = element.Parent)
        {
            if (TapOn(element) is string done)
                return done;
        }
        for (var element = start; element?.Parent is Element parent && element is not Page; element = parent)
        {
            foreach (var overlay in ((IVisualTreeElement)parent).GetVisualChildren().OfType<View>())
            {
                if (overlay != element && overlay.IsVisible && HasTap(overlay) && !overlay.GetVisualTreeDescendants().OfType<Label>().Any())
                    return TapOn(overlay)!;
            }
        }
        return "nothing happens";
    }

    /// <summary>"" when <paramref name="element"/> took the tap, a message when it refused it, null
    /// when it does not take taps.</summary>
    static string? TapOn(Element element)
    {
        if (element is VisualElement { IsEnabled: false } && (HasTap(element) || element is Button or ImageButton))
            return "it is disabled: nothing happens";
        switch (element)
        {
            case Button button:
                ((IButton)button).Pressed();
                ((IButton)button).Released();
                ((IButton)button).Clicked();
                return "";
            case ImageButton image:
                ((IImageButton)image).Pressed();
                ((IImageButton)image).Released();
                ((IImageButton)image).Clicked();
                return "";
            case Microsoft.Maui.Controls.CheckBox box:
                box.IsChecked = !box.IsChecked;
                return "";
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                return "";
            case RadioButton radio:
                radio.IsChecked = true;
                return "";
            case InputView:
                return "a text field: use type";
        }
        var taps = Taps(element).ToList();
        if (taps.Count == 0)
        {
            // The app's own option views: their inner button takes the tap.
            if (ScreenText.CheckedState(element) != null && element.GetVisualTreeDescendants().OfType<Button>().FirstOrDefault() is Button inner)
                return TapOn(inner);
            return null;
        }
        foreach (var tap in taps)
            sendTapped.Invoke(tap, [element, null]);
        return "";
    }

    public string Type(string text)
    {
        switch (Element)
        {
            case InputView input:
                input.Text = text;
                return "typed";
            case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, out var day):
                date.Date = day;
                return "date set";
            case TimePicker time when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var clock):
                time.Time = clock;
                return "time set";
            case Slider slider when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
                // As a finger drags the thumb there.
                ((ISlider)slider).DragStarted();
                slider.Value = value;
                ((ISlider)slider).DragCompleted();
                return "slider set";
        }
        return "not a text field";
    }

    public string Done()
    {
        switch (Element)
        {
            case Entry entry:
                ((IEntry)entry).Completed();
                return "return pressed";
            case Editor editor:
                ((IEditor)editor).Completed();
                return "return pressed";
        }
        return "not a text field";
    }
}
