// Stand-in for the Android device: prints what is on screen and finds what a command names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace GuestMobileApp.Device
{
    static class Screen
    {
        public static void Print()
        {
            var activity = ActivityHost.Current;
            var page = DeviceHost.CurrentPage;
            if (activity == null || page == null)
            {
                Console.WriteLine("(home screen: the app is not running)");
                Console.WriteLine("----");
                return;
            }
            Console.WriteLine($"== {page.Title ?? page.GetType().Name} ({page.GetType().Name}) ==");
            var tabbed = Ancestors(page).OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null)
            {
                Console.WriteLine("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }
            var toolbar = ToolbarItems(page).ToList();
            if (toolbar.Count > 0)
            {
                Console.WriteLine("toolbar: " + string.Join(" | ", toolbar.Select(Text)));
            }
            Walk(page, activity, 1);
            foreach (var dialog in DeviceHost.Dialogs)
            {
                Console.WriteLine($"{(dialog.IsActionSheet ? "ACTION SHEET" : "ALERT")}: {dialog.Title} {dialog.Message}".TrimEnd());
                Console.WriteLine("  buttons: " + string.Join(" | ", dialog.Buttons.Select(b => $"\"{b}\"")));
            }
            foreach (var dialog in ActivityHost.Dialogs.OfType<AlertDialog>().Where(d => d.IsShowing))
            {
                Console.WriteLine($"ALERT: {dialog.Title} {dialog.Message}".TrimEnd());
                Console.WriteLine("  buttons: " + string.Join(" | ", dialog.Buttons.Select(b => $"\"{b}\"")));
            }
            foreach (var uri in DeviceHost.OpenedUris.Skip(opened).Concat(Xamarin.Essentials.Opened.Uris.Skip(openedEssentials)))
            {
                Console.WriteLine("opened: " + uri);
            }
            opened = DeviceHost.OpenedUris.Count;
            openedEssentials = Xamarin.Essentials.Opened.Uris.Count;
            Console.WriteLine("----");
        }

        static int opened, openedEssentials;

        public static IEnumerable<Element> Ancestors(Element element)
        {
            for (var e = element?.Parent; e != null; e = e.Parent) yield return e;
        }

        public static IEnumerable<ToolbarItem> ToolbarItems(Page page) =>
            new[] { page }.Concat(Ancestors(page).OfType<Page>()).SelectMany(p => p.ToolbarItems).Distinct();

        static void Walk(Element element, Activity activity, int depth)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) return;
                try { RendererRegistry.Attach(visual, activity); }
                catch (Exception e) { Console.Error.WriteLine($"renderer for {element.GetType().Name}: {e.Message}"); }
            }
            var line = Describe(element);
            if (line != null) Console.WriteLine(new string(' ', depth * 2) + line);
            var items = Items(element);
            if (items?.Count > 0) // an empty list shows what it holds besides items: its empty view
            {
                if (element is IItemsHost list && list.ItemViews.All(v => element.LogicalChildren.Contains(v)))
                {
                    // A list's header, group headers and footer among its items, in screen order.
                    foreach (var child in element.LogicalChildren.ToList())
                    {
                        var i = list.ItemViews.ToList().IndexOf(child);
                        if (i >= 0) Console.WriteLine(new string(' ', depth * 2 + 2) + $"[{i}] {items[i]}");
                        else Walk(child, activity, depth + 1);
                    }
                    return;
                }
                for (int i = 0; i < items.Count; i++) Console.WriteLine(new string(' ', depth * 2 + 2) + $"[{i}] {items[i]}");
                return;
            }
            foreach (var child in element.LogicalChildren.ToList()) Walk(child, activity, line != null ? depth + 1 : depth);
        }

        static string Name(Element element) => element.StyleId ?? element.AutomationId;

        static string Describe(Element element)
        {
            // An entry wrapped in a named view (FloatingEntryView) goes by that name.
            var name = Name(element) ?? (element is InputView && element.Parent is ContentView wrapper ? Name(wrapper) : null);
            var label = name == null ? element.GetType().Name : $"{name} {element.GetType().Name}";
            switch (element)
            {
                case Label l:
                    var text = Text(l);
                    return string.IsNullOrEmpty(text) ? null : $"{label} \"{text.Replace("\n", " / ")}\"";
                case Button b:
                    return $"{label} [{b.Text}]" + (b.IsEnabled ? "" : " (disabled)");
                case SearchBar s:
                    return $"{label} \"{s.Text}\" (placeholder: {s.Placeholder})";
                case Entry e:
                    return $"{label} \"{(e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text)}\" (placeholder: {e.Placeholder})";
                case Editor ed:
                    return $"{label} \"{ed.Text}\" (placeholder: {ed.Placeholder})";
                case Switch sw:
                    return $"{label} {Text(sw)}";
                case Picker p:
                    return $"{label} \"{p.SelectedItem}\" of: {string.Join(", ", ((IItemsHost)p).Items)}";
                case WebView w:
                    return $"{label} {w.CurrentUrl}: {Shorten(w.PageText, 400)}";
                case ActivityIndicator a:
                    return a.IsRunning ? $"{label} (busy)" : null;
                case ImageButton _:
                    return label + Spoken(element);
                case View lv when Text(lv) is string leaf && leaf != "":
                    return $"{label} \"{leaf.Replace("\n", " / ")}\"";
            }
            if (element is IItemsHost host) return $"{label}{Spoken(element)} ({host.Items.Count} items)";
            if (CustomItems(element) is IList custom) return $"{label}{Spoken(element)} ({custom.Count} items)";
            if ((name != null || Spoken(element) != "") && element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return $"{label}{Spoken(element)} (tap)";
            return null;
        }

        // The content description a screen reader announces (AutomationProperties.Name), for views that show no text.
        static string Spoken(Element element) => string.IsNullOrEmpty(AutomationProperties.GetName(element)) ? "" : $" \"{AutomationProperties.GetName(element)}\"";

        static string Shorten(string text, int length) => text == null || text.Length <= length ? text : text.Substring(0, length) + "…";

        public static string Text(Element element)
        {
            switch (element)
            {
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Button b: return b.Text;
                case TextCell c: return c.Text;
                case MenuItem m: return string.IsNullOrEmpty(m.Text) ? AutomationProperties.GetName(m) : m.Text;
                case Page p: return p.Title;
                case Switch s: return s.IsToggled ? "ON" : "OFF";
                case View v when !(v is InputView) && !v.LogicalChildren.Any(): return v.GetType().GetProperty("Text")?.GetValue(v) as string;
            }
            return null;
        }

        // The items of an item control, each as the texts its view shows.
        static List<string> Items(Element element)
        {
            if (element is IItemsHost host)
            {
                return host.ItemViews.Select((view, i) => view is Element e ? Summary(e) : null)
                    .Select((text, i) => string.IsNullOrEmpty(text) ? host.Items[i]?.ToString() : text).ToList();
            }
            if (CustomItems(element) is IList items && element.GetType().GetProperty("ItemTemplate")?.GetValue(element) is DataTemplate template)
            {
                return items.Cast<object>().Select(item =>
                {
                    var view = template.CreateContent() as View;
                    if (view == null) return item?.ToString();
                    view.BindingContext = item;
                    var text = Summary(view);
                    return string.IsNullOrEmpty(text) ? AutomationProperties.GetName(view) ?? item?.ToString() : text;
                }).ToList();
            }
            return null;
        }

        static string Summary(Element element)
        {
            var view = element is ViewCell cell ? cell.View : element;
            if (view == null) return null;
            var texts = new[] { view }.Concat(Descendants(view))
                .Where(e => !(e is VisualElement v) || (v.IsVisible && Ancestors(e).TakeWhile(a => a != view).OfType<VisualElement>().All(a => a.IsVisible)))
                .Select(e => e is Picker p ? p.SelectedItem?.ToString() : Text(e)).Where(t => !string.IsNullOrWhiteSpace(t));
            var summary = string.Join(" | ", texts).Replace("\n", " / ");
            return summary.Length > 0 ? summary : AutomationProperties.GetName(view);
        }

        static IEnumerable<Element> Descendants(Element element) => element.LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        // A custom item control of the app: items from ItemsSource, taps through ItemTappedCommand.
        public static IList CustomItems(Element element)
        {
            if (element is IItemsHost || element.GetType().GetProperty("ItemTappedCommand")?.PropertyType != typeof(ICommand)) return null;
            return (element.GetType().GetProperty("ItemsSource")?.GetValue(element) as IEnumerable)?.Cast<object>().ToList();
        }

        // A busy indicator on screen: the app is still working on what the user asked (unless it waits for an answer to a dialog).
        public static bool Busy() => DeviceHost.CurrentDialog == null && DeviceHost.CurrentPage is Page page && VisibleTree(page).OfType<ActivityIndicator>().Any(a => a.IsRunning);

        // Everything on screen that a command can name, in screen order.
        public static IEnumerable<Element> Visible(Page page)
        {
            foreach (var item in ToolbarItems(page)) yield return item;
            var tabbed = Ancestors(page).OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null) foreach (var tab in tabbed.Children) yield return tab;
            foreach (var e in VisibleTree(page)) yield return e;
        }

        static IEnumerable<Element> VisibleTree(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            yield return element;
            foreach (var child in element.LogicalChildren.ToList())
                foreach (var e in VisibleTree(child)) yield return e;
        }
    }
}
