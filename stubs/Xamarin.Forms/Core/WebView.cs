// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): WebView that loads its source over HTTP and keeps the page as text.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms WebView without a browser engine: a source change fetches the
    /// page with a shared HttpClient, raises Navigating and Navigated, and keeps the result as HTML
    /// and as plain text, with link targets and form fields written out in brackets.
    /// </summary>
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource));
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource));
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource));
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) { NavigationEvent = navigationEvent; Source = source; Url = url; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) { Result = result; }
        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            BindingMode.OneWay, null, (b, o, n) => ((WebView)b).SourceChanged((WebViewSource)o, (WebViewSource)n));
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly List<string> _history = new List<string>();
        int _version;

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        public bool CanGoBack => _history.Count > 1;
        /// <summary>
        /// Forward navigation is absent here: CanGoForward is always false and GoForward does
        /// nothing, unlike Xamarin.Forms, where both follow the platform browser's history.
        /// </summary>
        public bool CanGoForward => false;
        public string CurrentUrl { get; private set; }
        /// <summary>
        /// PageText and PageHtml have no counterpart in Xamarin.Forms; they expose the fetched page
        /// to callers.
        /// </summary>
        public string PageText { get; private set; } = "";
        public string PageHtml { get; private set; } = "";

        void SourceChanged(WebViewSource old, WebViewSource now)
        {
            if (old != null) old.PropertyChanged -= OnSourceProperty;
            if (now != null) now.PropertyChanged += OnSourceProperty;
            Load(now, WebNavigationEvent.NewPage);
        }

        void OnSourceProperty(object s, System.ComponentModel.PropertyChangedEventArgs e) => Load(Source, WebNavigationEvent.NewPage);

        void Load(WebViewSource src, WebNavigationEvent ev)
        {
            if (src is HtmlWebViewSource h)
            {
                _version++;
                Show(h.BaseUrl ?? "about:blank", h.Html ?? "");
                Navigated?.Invoke(this, new WebNavigatedEventArgs(ev, src, CurrentUrl, WebNavigationResult.Success));
            }
            else if (src is UrlWebViewSource u && !string.IsNullOrEmpty(u.Url)) NavigateTo(u.Url, ev);
        }

        public void NavigateTo(string url) => NavigateTo(url, WebNavigationEvent.NewPage);

        void NavigateTo(string url, WebNavigationEvent ev)
        {
            if (CurrentUrl != null && !Uri.IsWellFormedUriString(url, UriKind.Absolute) && Uri.TryCreate(new Uri(CurrentUrl), url, out var abs)) url = abs.AbsoluteUri;
            var src = Source;
            var args = new WebNavigatingEventArgs(ev, src, url);
            Navigating?.Invoke(this, args);
            if (args.Cancel) return;
            var version = ++_version;
            DeviceHost.BeginRequest();
            _ = Fetch(url).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {
                DeviceHost.EndRequest();
                if (version != _version) return;
                var (final, html, result) = t.Result;
                if (result == WebNavigationResult.Success || html.Length > 0) { Show(final, html); if (ev != WebNavigationEvent.Back) _history.Add(final); }
                Navigated?.Invoke(this, new WebNavigatedEventArgs(ev, src, final, result));
            }), TaskScheduler.Default);
        }

        static async Task<(string, string, WebNavigationResult)> Fetch(string url)
        {
            if (url.StartsWith("about:")) return (url, "", WebNavigationResult.Success);
            try
            {
                using (var r = await Http.GetAsync(url).ConfigureAwait(false))
                {
                    var body = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return (r.RequestMessage.RequestUri.AbsoluteUri, body, r.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure);
                }
            }
            catch (TaskCanceledException) { return (url, "", WebNavigationResult.Timeout); }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException) { return (url, "", WebNavigationResult.Failure); }
        }

        void Show(string url, string html)
        {
            CurrentUrl = url;
            PageHtml = html;
            PageText = HtmlToText(html);
            OnPropertyChanged(nameof(PageText));
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            _history.RemoveAt(_history.Count - 1);
            NavigateTo(_history[_history.Count - 1], WebNavigationEvent.Back);
        }

        public void GoForward() { }
        public void Reload() { if (CurrentUrl != null) NavigateTo(CurrentUrl, WebNavigationEvent.Refresh); }

        static string HtmlToText(string html)
        {
            var s = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", "$2 [$1]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<form\s[^>]*?action\s*=\s*[""']([^""']*)[""'][^>]*>", "\n[form $1]\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<(input|select|textarea)\s[^>]*?name\s*=\s*[""']([^""']*)[""'][^>]*>", "[$1 $2]", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<(br|p|div|li|tr|h\d|form|/p|/div|/h\d|/li|/tr|/form|title|/title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]+>", ""));
            var sb = new StringBuilder();
            foreach (var line in s.Split('\n'))
            {
                var t = Regex.Replace(line, @"\s+", " ").Trim();
                if (t.Length > 0) sb.AppendLine(t);
            }
            return sb.ToString().TrimEnd();
        }
    }
}
