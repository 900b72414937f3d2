/*
 * Holds the app version string, shared statically across all pages.
 */
using System;

namespace zalraRen.forms
{
    public class AppInfo
    {
        public static string Version { get; set; }
    }
}
