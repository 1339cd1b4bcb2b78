/*
 * Hands every caller the same lazily created WebView2 environment, with its user data stored under
 * the per-user local application data folder, and reports the installed runtime version or null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace TitleOpt.Web
{
    public static class WebHost
    {
        #region 定数

        public const string AppFolderName = "TitleOpt";

        #endregion

        #region フィールド

        private static Task<CoreWebView2Environment>? _envTask;
        private static readonly object _lock = new();

        #endregion

        #region プロパティ

        public static string UserDataFolder =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppFolderName,
                "WebView2"
            );

        #endregion

        #region メソッド

        public static Task<CoreWebView2Environment> EnvAsync()
        {
            lock (_lock)
            {
                // The lock makes concurrent first calls share one creation task; a task that
                // faults stays cached, so later calls get the same failure.
                return _envTask ??= CreateAsync();
            }
        }

        private static async Task<CoreWebView2Environment> CreateAsync()
        {
            // CreateDirectory does nothing when the folder already exists, so repeated runs need
            // no check.
            Directory.CreateDirectory(UserDataFolder);
            return await CoreWebView2Environment.CreateAsync(null, UserDataFolder, null);
        }

        public static string? RuntimeVersion()
        {
            try
            {
                var v = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                // An empty version string and any exception both come back as null, meaning no
                // usable runtime.
                return string.IsNullOrEmpty(v) ? null : v;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
