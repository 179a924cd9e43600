/*
 * Builds one self-contained HTML page that displays EPUB books. The JSZip and epub.js scripts are
 * read from disk and pasted straight into the markup. GetViewerHtml builds the page once and then
 * returns the cached string. ReadLibrary finds the scripts either in a web folder beside the
 * executable or, as a fallback, three directories up from it. BuildHtml wraps them in a page with
 * a toolbar, a TOC panel and a viewer. The host must then call window.loadEpub in the page to show
 * a book.
 */
using System;
using System.IO;

namespace Calrorio
{
    public static class EpubViewerHelper
    {
        /// <summary>
        /// Stays null until a build succeeds. If ReadLibrary throws, nothing is stored and the next
        /// call tries again. There is no locking, so two threads calling at once may both build,
        /// producing identical strings.
        /// </summary>
        private static string _cachedHtml;

        /// <summary>
        /// Returns the HTML content for the EPUB viewer with JSZip and epub.js inlined.
        /// </summary>
        public static string GetViewerHtml()
        {
            // After the first success, every call returns the same instance and skips the file
            // reads.
            if (_cachedHtml != null)
                return _cachedHtml;

            // JSZip is read first and placed first in the page, so its global is defined before
            // epub.js, which uses it to unpack the EPUB archive, loads.
            string jszipJs = ReadLibrary("jszip.min.js");
            string epubJs = ReadLibrary("epub.min.js");

            _cachedHtml = BuildHtml(jszipJs, epubJs);
            return _cachedHtml;
        }

        /// <summary>
        /// Only two places are searched. A file missing from the chosen folder throws, and no other
        /// locations are tried.
        /// </summary>
        private static string ReadLibrary(string filename)
        {
            // Look in Calrorio.Web/EpubViewer/ relative to app base directory
            string baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calrorio.Web");

            // If running from build output, go up to project root
            if (!Directory.Exists(baseDir))
            {
                // The fallback path is not checked for existence. For a base directory of
                // root\proj\bin\Debug\, the three ".." steps go Debug, bin, proj and land on
                // root\Calrorio.Web. A wrong guess shows up as the FileNotFoundException below.
                baseDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\Calrorio.Web"));
            }

            // Both scripts are expected in an EpubViewer subfolder of whichever base folder was
            // chosen.
            string filePath = Path.Combine(baseDir, "EpubViewer", filename);
            if (!File.Exists(filePath))
            {
                // The message holds the full path that was tried. GetViewerHtml does not catch
                // this exception, so it reaches the caller and nothing is cached.
                throw new FileNotFoundException($"EPUB viewer library not found: {filePath}");
            }
            // ReadAllText detects a byte-order mark and otherwise reads UTF-8, which matches the
            // page's utf-8 meta tag.
            return File.ReadAllText(filePath);
        }

        /// <summary>
        /// The scripts are concatenated raw into the page, so any "&lt;/script&gt;" text inside a
        /// library would end the script block early. The page exposes window.loadEpub(base64),
        /// which the host must call after navigation; atob() requires standard base64 with no data:
        /// prefix. Arrow keys are handled twice: in the outer document and through
        /// rendition.on('keydown'), because key presses inside the book's iframe do not reach the
        /// outer document. Toggling the TOC panel calls rendition.resize() because the viewer's
        /// width changes. The TOC shows only two levels; deeper subitems are dropped. If loadEpub
        /// is called again, the old book and its rendition are destroyed before the new book is
        /// rendered into the same viewer.
        /// </summary>
        private static string BuildHtml(string jszipJs, string epubJs)
        {
            // The page starts in dark mode showing "Waiting for book…". The light class on body
            // restyles only the outer page, so applyTheme also pushes the text and background
            // colors into the book's iframe through themes.override, and it runs again on every
            // toggle. The defaults use !important so that the book's own CSS cannot override the
            // font, line height, padding, paragraph size or image width. Page info is written only
            // after display() and on each relocated event, from location.start.displayed. Invalid
            // base64 makes atob throw, and a failed book.ready rejects. Both go through showError,
            // which hides the loading text and shows the message.
            return @"<!DOCTYPE html>
<html lang=""en"">
<head>
<meta charset=""utf-8""/>
<meta name=""viewport"" content=""width=device-width, initial-scale=1""/>
<style>
* { margin: 0; padding: 0; box-sizing: border-box; }
html, body { height: 100%; overflow: hidden; }

body {
    font-family: 'Segoe UI', sans-serif;
    background: #111;
    color: #eee;
    display: flex;
    flex-direction: column;
}

body.light {
    background: #f5f5f0;
    color: #222;
}

#toolbar {
    display: flex;
    align-items: center;
    gap: 8px;
    padding: 6px 12px;
    background: #1a1a1a;
    border-bottom: 1px solid #333;
    flex-shrink: 0;
    z-index: 10;
}

body.light #toolbar {
    background: #e8e8e4;
    border-bottom: 1px solid #ccc;
}

#toolbar button {
    background: #333;
    color: #eee;
    border: 1px solid #555;
    border-radius: 4px;
    padding: 5px 14px;
    cursor: pointer;
    font-size: 13px;
    font-family: 'Segoe UI', sans-serif;
}

body.light #toolbar button {
    background: #ddd;
    color: #222;
    border-color: #aaa;
}

#toolbar button:hover { background: #444; }
body.light #toolbar button:hover { background: #ccc; }

#toolbar button:disabled {
    opacity: 0.4;
    cursor: default;
}

#page-info {
    font-size: 12px;
    color: #888;
    margin-left: auto;
    white-space: nowrap;
}

#title-text {
    font-size: 13px;
    color: #aaa;
    overflow: hidden;
    text-overflow: ellipsis;
    white-space: nowrap;
    max-width: 400px;
}

body.light #title-text { color: #555; }

#content-wrapper {
    display: flex;
    flex: 1;
    overflow: hidden;
    position: relative;
}

#toc-panel {
    width: 260px;
    background: #1a1a1a;
    border-right: 1px solid #333;
    overflow-y: auto;
    flex-shrink: 0;
    display: none;
    padding: 8px 0;
}

body.light #toc-panel {
    background: #eee;
    border-right: 1px solid #ccc;
}

#toc-panel.open { display: block; }

#toc-panel ul {
    list-style: none;
    padding: 0 8px;
}

#toc-panel li {
    padding: 6px 10px;
    cursor: pointer;
    font-size: 13px;
    border-radius: 4px;
    color: #ccc;
}

body.light #toc-panel li { color: #444; }

#toc-panel li:hover {
    background: #2a2a2a;
}

body.light #toc-panel li:hover {
    background: #ddd;
}

#toc-panel li.nested {
    padding-left: 24px;
    font-size: 12px;
    color: #999;
}

#viewer {
    flex: 1;
    overflow: hidden;
    position: relative;
}

#viewer iframe {
    border: none;
}

#loading {
    position: absolute;
    top: 50%;
    left: 50%;
    transform: translate(-50%, -50%);
    font-size: 16px;
    color: #666;
}

#error-msg {
    position: absolute;
    top: 50%;
    left: 50%;
    transform: translate(-50%, -50%);
    color: #c44;
    font-size: 14px;
    text-align: center;
    max-width: 400px;
    display: none;
}
</style>
<script>
// --- JSZip ---
" + jszipJs + @"
</script>
<script>
// --- epub.js ---
" + epubJs + @"
</script>
</head>
<body>
    <div id=""toolbar"">
        <button id=""btn-toc"" title=""Table of Contents"">TOC</button>
        <button id=""btn-prev"" title=""Previous page"">&larr; Prev</button>
        <button id=""btn-next"" title=""Next page"">Next &rarr;</button>
        <span id=""title-text""></span>
        <span id=""page-info""></span>
        <button id=""btn-theme"" title=""Toggle light/dark"">Light</button>
    </div>
    <div id=""content-wrapper"">
        <div id=""toc-panel""></div>
        <div id=""viewer"">
            <div id=""loading"">Waiting for book...</div>
            <div id=""error-msg""></div>
        </div>
    </div>

<script>
(function() {
    var book = null;
    var rendition = null;
    var displayed = null;

    var btnPrev = document.getElementById('btn-prev');
    var btnNext = document.getElementById('btn-next');
    var btnToc = document.getElementById('btn-toc');
    var btnTheme = document.getElementById('btn-theme');
    var tocPanel = document.getElementById('toc-panel');
    var viewer = document.getElementById('viewer');
    var loadingEl = document.getElementById('loading');
    var errorEl = document.getElementById('error-msg');
    var titleText = document.getElementById('title-text');
    var pageInfo = document.getElementById('page-info');

    btnPrev.onclick = function() { if (rendition) rendition.prev(); };
    btnNext.onclick = function() { if (rendition) rendition.next(); };

    btnToc.onclick = function() {
        tocPanel.classList.toggle('open');
        if (rendition) rendition.resize();
    };

    btnTheme.onclick = function() {
        document.body.classList.toggle('light');
        var isLight = document.body.classList.contains('light');
        btnTheme.textContent = isLight ? 'Dark' : 'Light';
        applyTheme();
    };

    function applyTheme() {
        if (!rendition) return;
        var isLight = document.body.classList.contains('light');
        rendition.themes.override('color', isLight ? '#222' : '#ddd');
        rendition.themes.override('background', isLight ? '#f5f5f0' : '#111');
    }

    document.addEventListener('keydown', function(e) {
        if (e.key === 'ArrowLeft') { if (rendition) rendition.prev(); e.preventDefault(); }
        if (e.key === 'ArrowRight') { if (rendition) rendition.next(); e.preventDefault(); }
    });

    window.loadEpub = function(base64Data) {
        try {
            loadingEl.textContent = 'Loading book...';
            loadingEl.style.display = 'block';
            errorEl.style.display = 'none';

            var raw = atob(base64Data);
            var arr = new Uint8Array(raw.length);
            for (var i = 0; i < raw.length; i++) arr[i] = raw.charCodeAt(i);

            if (book) { book.destroy(); book = null; rendition = null; }
            book = ePub(arr.buffer);

            book.ready.then(function() {
                loadingEl.style.display = 'none';
                if (book.packaging && book.packaging.metadata && book.packaging.metadata.title) {
                    titleText.textContent = book.packaging.metadata.title;
                }
            }).catch(function(err) {
                showError('Failed to parse EPUB: ' + err.message);
            });

            rendition = book.renderTo(viewer, {
                width: '100%',
                height: '100%',
                spread: 'none',
                flow: 'paginated'
            });

            rendition.themes.default({
                'body': { 'font-family': 'Segoe UI, sans-serif !important', 'line-height': '1.6 !important', 'padding': '20px 40px !important' },
                'p': { 'font-size': '15px !important' },
                'img': { 'max-width': '100% !important', 'height': 'auto !important' }
            });
            applyTheme();

            rendition.display().then(function() {
                updatePageInfo();
            });

            rendition.on('relocated', function(location) {
                updatePageInfo();
            });

            rendition.on('keydown', function(e) {
                if (e.key === 'ArrowLeft') rendition.prev();
                if (e.key === 'ArrowRight') rendition.next();
            });

            book.loaded.navigation.then(function(nav) {
                buildToc(nav.toc);
            });

        } catch(err) {
            showError('Error loading EPUB: ' + err.message);
        }
    };

    function updatePageInfo() {
        if (!book || !rendition || !rendition.location) return;
        var loc = rendition.location;
        if (loc.start && loc.start.displayed) {
            pageInfo.textContent = 'Page ' + loc.start.displayed.page + ' of ' + loc.start.displayed.total;
        }
    }

    function buildToc(toc) {
        var ul = document.createElement('ul');
        toc.forEach(function(chapter) {
            var li = document.createElement('li');
            li.textContent = chapter.label.trim();
            li.onclick = function() { if (rendition) rendition.display(chapter.href); };
            ul.appendChild(li);

            if (chapter.subitems && chapter.subitems.length) {
                chapter.subitems.forEach(function(sub) {
                    var subLi = document.createElement('li');
                    subLi.textContent = sub.label.trim();
                    subLi.className = 'nested';
                    subLi.onclick = function(e) {
                        e.stopPropagation();
                        if (rendition) rendition.display(sub.href);
                    };
                    ul.appendChild(subLi);
                });
            }
        });
        tocPanel.innerHTML = '';
        tocPanel.appendChild(ul);
    }

    function showError(msg) {
        loadingEl.style.display = 'none';
        errorEl.textContent = msg;
        errorEl.style.display = 'block';
    }
})();
</script>
</body>
</html>";
        }
    }
}
