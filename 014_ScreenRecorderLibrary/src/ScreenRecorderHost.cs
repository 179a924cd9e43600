using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace ScreenRecorderLibrary
{
    /// <summary>
    /// 화면녹화 라이브러리가 호스트 애플리케이션과 연결되기 위한 계약입니다.
    /// 화면 크기, 경로 유틸, 메인 창 제어/로그/전사 콜백을 제공합니다.
    /// </summary>
    public static class ScreenRecorderHost
    {
        // ── 경로/시스템 유틸 ─────────────────────────────────────────────
        public static double ScreenWidth => SystemParameters.PrimaryScreenWidth;
        public static double ScreenHeight => SystemParameters.PrimaryScreenHeight;

        public static string GetAppPath()
        {
            // Goes through the replaceable provider, so a host can redirect the application
            // folder.
            return AppPathProvider();
        }

        public static string GetTempPath(string subfolder)
        {
            return TempPathProvider(subfolder);
        }

        public static string GetNewGUID()
        {
            // The "N" format gives 32 hex digits with no hyphens, usable in file names.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 호스트 메인 창을 복구한다(최소화 원복). 녹화 창이 화면을 가리지 않도록
        /// <see cref="MinimizeMainWindow"/> 로 메인 창을 숨기고, 녹화/팝업이 끝나면 복구한다.
        /// 호스트가 미설치/미등록이면 아무 일도 하지 않는다(독립 실행 시).
        /// </summary>
        public static void RestoreMainWindow()
        {
            try { RestoreMainWindowAction?.Invoke(); } catch { /* 복구 실패는 무시 */ }
        }

        /// <summary>
        /// 호스트 메인 창을 최소화한다(존재 시). 녹화 중 창에 가려지지 않도록 호출한다.
        /// </summary>
        public static void MinimizeMainWindow()
        {
            try { MinimizeMainWindowAction?.Invoke(); } catch { /* ignore */ }
        }

        /// <summary>호스트 메인 창을 최소화하는 콜백(호스트가 미설치면 null).</summary>
        public static Action MinimizeMainWindowAction = null;
        /// <summary>호스트 메인 창을 복구하는 콜백(호스트가 미설치면 null).</summary>
        public static Action RestoreMainWindowAction = null;
        /// <summary>메인 창 제어를 위해 호스트에 등록되어 있는지 여부.</summary>
        public static bool HasHostMainWindow => MinimizeMainWindowAction != null || RestoreMainWindowAction != null;

        /// <summary>호스트 메인 창 표시 여부를 조회하는 콜백(호스트가 미설치면 null).</summary>
        public static Func<bool> IsMainWindowVisibleProvider = null;

        public static bool IsMainWindowVisible()
        {
            // A missing provider or one that throws reads as not visible.
            try { return IsMainWindowVisibleProvider?.Invoke() == true; } catch { return false; }
        }

        public static void Log(string message)
        {
            try { LogAction?.Invoke(message); } catch { /* ignore */ }
        }

        /// <summary>
        /// 파일을 텍스트로 전사하는 호스트 콜백(호스트가 미설치면 null).
        /// </summary>
        public static Func<string, Task<string>> TranscribeFileAsync = null;

        /// <summary>호스트 로그 출력을 수행하는 콜백(호스트가 미설치면 null).</summary>
        public static Action<string> LogAction = null;

        /// <summary>
        /// UI 동기화용 디스패처 프레임 펌핑.
        /// </summary>
        public static void DoEvents()
        {
            try
            {
                var frame = new System.Windows.Threading.DispatcherFrame();
                // The callback runs at Background priority, below input and rendering, so every
                // pending higher-priority item is processed before the frame ends.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new System.Windows.Threading.DispatcherOperationCallback(f =>
                    {
                        ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
                        return null;
                    }), frame);
                // Blocks here, running a nested message loop, until the queued callback sets
                // Continue to false.
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            }
            catch { /* ignore in batch mode */ }
        }

        /// <summary>앱 실행 경로 조회 콜백.</summary>
        public static Func<string> AppPathProvider = delegate
        {
            // GetEntryAssembly can be null when hosted from unmanaged code, so the library's own
            // assembly location is used instead.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? Assembly.GetExecutingAssembly().Location);
        };

        /// <summary>임시 경로 생성 콜백.</summary>
        public static Func<string, string> TempPathProvider = delegate (string subfolder)
        {
            // A null subfolder is treated as empty, so the result is the shared root folder
            // itself. Each call creates the folder if missing; CreateDirectory can throw on a bad
            // name or no access, and that exception reaches the caller of GetTempPath.
            var path = Path.Combine(Path.GetTempPath(), "MitarenScreenRecorder", subfolder ?? "");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Callers get a trailing backslash, so they can append a file name by plain string
            // concatenation.
            return path + @"\";
        };
    }
}
