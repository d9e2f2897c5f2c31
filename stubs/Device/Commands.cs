// Stand-in for the Android device: the user's commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GuestMobileApp.Device
{
    static class Commands
    {
        public static bool Run(string line)
        {
            var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            var quoted = line.Contains('"');
            switch (words[0])
            {
                case "show": return true;
                case "tap": return DeviceHost.Tap(Find(words[1], quoted));
                case "type": return DeviceHost.Type(Find(words[1], false), string.Join(" ", words.Skip(2)));
                case "pick": return Pick(Find(words[1], false), int.Parse(words[2]));
                case "open": return Open(words[1]);
                case "back": return Back();
                case "pull": return Pull(words.Count > 1 ? Find(words[1], false) : null);
                case "answer": return DeviceHost.Answer(words[1]) || AndroidDialogs().Any(d => d.Click(words[1]));
                case "notify": return Notify(words.Skip(1));
                case "sleep": ActivityHost.Pause(ActivityHost.Current); return true;
                case "resume": ActivityHost.Resume(ActivityHost.Current); return true;
            }
            return false;
        }

        static IEnumerable<AlertDialog> AndroidDialogs() => ActivityHost.Dialogs.OfType<AlertDialog>().Where(d => d.IsShowing).ToList();

        // The element with this x:Name (or AutomationId), else the one showing this text, else the one the screen reader names so
        // (AutomationProperties.Name), else the first of this type.
        static Element Find(string key, bool byTextFirst)
        {
            var page = DeviceHost.CurrentPage;
            if (page == null) return null;
            var visible = Screen.Visible(page).ToList();
            Element byName = visible.FirstOrDefault(e => e.StyleId == key || e.AutomationId == key);
            Element byText = visible.FirstOrDefault(e => Screen.Text(e) == key && !(e is Page p && !(p.Parent is TabbedPage)))
                ?? visible.FirstOrDefault(e => string.Equals(Screen.Text(e), key, StringComparison.OrdinalIgnoreCase) && !(e is Page))
                ?? visible.FirstOrDefault(e => AutomationProperties.GetName(e) == key);
            return (byTextFirst ? byText ?? byName : byName ?? byText) ?? visible.FirstOrDefault(e => e.GetType().Name == key);
        }

        static bool Pick(Element element, int index)
        {
            if (element is IItemsHost || element is Picker) return DeviceHost.Pick(element, index);
            var items = element == null ? null : Screen.CustomItems(element);
            if (items == null) return DeviceHost.Pick(element, index);
            if (index < 0 || index >= items.Count) return false;
            var command = (ICommand)element.GetType().GetProperty("ItemTappedCommand").GetValue(element);
            if (command == null && element.GetType().GetProperty("ItemTemplate")?.GetValue(element) is DataTemplate template && template.CreateContent() is View cell)
            {
                cell.BindingContext = items[index];
                return DeviceHost.Tap(cell);
            }
            if (command == null || !command.CanExecute(index)) return false;
            command.Execute(index);
            return true;
        }

        static bool Open(string url)
        {
            var page = DeviceHost.CurrentPage;
            var webView = page == null ? null : Screen.Visible(page).OfType<WebView>().FirstOrDefault();
            if (webView == null) return false;
            webView.NavigateTo(url);
            return true;
        }

        // Pull down to refresh the named list or layout, else the first on screen that has the gesture.
        static bool Pull(Element target)
        {
            var page = DeviceHost.CurrentPage;
            target ??= page == null ? null : Screen.Visible(page).FirstOrDefault(e => e is RefreshView || e.GetType().GetProperty("IsPullToRefreshEnabled")?.GetValue(e) is true);
            if (target is RefreshView refreshView) { refreshView.IsRefreshing = true; return true; }
            if (target?.GetType().GetProperty("IsPullToRefreshEnabled")?.GetValue(target) is not true) return false;
            if (target is ListView list) { list.SendRefreshing(); return true; }
            var command = target.GetType().GetProperty("RefreshCommand")?.GetValue(target) as ICommand;
            if (command == null || !command.CanExecute(null)) return false;
            command.Execute(null);
            return true;
        }

        static bool Back()
        {
            var dialog = AndroidDialogs().FirstOrDefault();
            if (dialog != null)
            {
                // On Android, Back on a cancelable dialog calls cancel(), which runs the dialog's
                // cancel listener and then dismisses it. This code calls Dismiss instead of
                // Cancel. In both cases a dialog that is not cancelable stays open and the key
                // press is consumed.
                if (dialog.Cancelable) dialog.Dismiss();
                return true;
            }
            if (!DeviceHost.Back()) ActivityHost.Current?.OnBackPressed();
            return true;
        }

        static bool Notify(IEnumerable<string> pairs)
        {
            var extras = new Bundle();
            foreach (var pair in pairs)
            {
                var at = pair.IndexOf('=');
                if (at <= 0) return false;
                extras.PutString(pair.Substring(0, at), pair.Substring(at + 1));
            }
            var intent = new Intent();
            intent.PutExtras(extras);
            Program.Launch(intent);
            return true;
        }
    }
}
