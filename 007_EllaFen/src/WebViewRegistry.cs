/*
 * Keeps a process-wide list of weak references to WebView2 controls, so bulk mute, unmute,
 * suspend, resume and dispose can reach them without keeping them alive. Unregister, GetAll and
 * Count prune references whose control has been collected. Every bulk operation except DisposeAll
 * works on the strong list that GetAll returns, outside the lock.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EllaFen
{
    public static class WebViewRegistry
    {
        /// <summary>
        /// Weak references let a control be garbage-collected once nothing else holds it; such
        /// entries then fail TryGetTarget and are dropped later.
        /// </summary>
        private static readonly List<WeakReference<WebView2>> _webViews = new List<WeakReference<WebView2>>();
        private static readonly object _lock = new object();

        public static void Register(WebView2 webView)
        {
            if (webView == null)
            {
                MitarenLogger.LogEvent("WebViewRegistry.Register: webView is null");
                return;
            }

            lock (_lock)
            {
                // A linear scan by reference keeps the same control from being listed twice.
                foreach (var wr in _webViews)
                {
                    if (wr.TryGetTarget(out WebView2 existing) && existing == webView)
                        return; // Already registered
                }
                _webViews.Add(new WeakReference<WebView2>(webView));
            }
        }

        public static void Unregister(WebView2 webView)
        {
            if (webView == null) return;

            lock (_lock)
            {
                _webViews.RemoveAll(wr =>
                {
                    // Removes the matching control and also any reference whose target has already
                    // been collected.
                    return wr.TryGetTarget(out WebView2 instance) ? instance == webView : true;
                });
            }
        }

        public static List<WebView2> GetAll()
        {
            lock (_lock)
            {
                var alive = new List<WebView2>();
                // Dead references are pruned while live targets are copied, so the returned list
                // holds strong references callers can use after the lock is released.
                _webViews.RemoveAll(wr =>
                {
                    if (wr.TryGetTarget(out WebView2 instance))
                    {
                        alive.Add(instance);
                        return false;
                    }
                    return true;
                });
                return alive;
            }
        }

        public static void MuteAll()
        {
            foreach (var webView in GetAll())
            {
                try
                {
                    // Controls whose core was never created are skipped, and each control's
                    // exceptions are ignored.
                    if (webView.CoreWebView2 != null)
                        webView.CoreWebView2.IsMuted = true;
                }
                catch (Exception) { }
            }
        }

        public static void UnmuteAll()
        {
            foreach (var webView in GetAll())
            {
                try
                {
                    if (webView.CoreWebView2 != null)
                        webView.CoreWebView2.IsMuted = false;
                }
                catch (Exception) { }
            }
        }

        public static async void SuspendAll()
        {
            foreach (var webView in GetAll())
            {
                try
                {
                    if (webView.CoreWebView2 != null)
                    {
                        // Media is paused by script before TrySuspendAsync; as async void, this
                        // returns to the caller at the first await and then handles controls one
                        // after another.
                        await webView.CoreWebView2.ExecuteScriptAsync(
                            "document.querySelectorAll('video,audio').forEach(m => m.pause())");
                        await webView.CoreWebView2.TrySuspendAsync();
                    }
                }
                catch (Exception) { }
            }
        }

        public static void ResumeAll()
        {
            foreach (var webView in GetAll())
            {
                try
                {
                    if (webView.CoreWebView2 != null)
                        webView.CoreWebView2.Resume();
                }
                catch (Exception) { }
            }
        }

        public static void DisposeAll()
        {
            lock (_lock)
            {
                foreach (var wr in _webViews)
                {
                    if (wr.TryGetTarget(out WebView2 webView))
                    {
                        // Disposal happens under the lock, and the list is cleared afterwards,
                        // dead references included.
                        try { webView.Dispose(); }
                        catch (Exception) { }
                    }
                }
                _webViews.Clear();
            }
        }

        public static int Count
        {
            get
            {
                lock (_lock)
                {
                    // Dead references are pruned first, so the count covers only controls still
                    // alive.
                    _webViews.RemoveAll(wr => !wr.TryGetTarget(out _));
                    return _webViews.Count;
                }
            }
        }
    }
}
