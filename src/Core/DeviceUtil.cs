/*
 * Reports an emulator when the Android build fingerprint contains "vbox" or "generic"; a null
 * fingerprint counts as a device. IsDevice is its negation.
 */
using System;
using System.Linq;

namespace zalraRen.Core {
	public class DeviceUtil {
		public DeviceUtil ()
		{
		}

		public static string OSVersion { get; set; }

		public static bool IsSimulator {
			get {
				bool sim = false;
				if (Android.OS.Build.Fingerprint != null) {
					sim = (Android.OS.Build.Fingerprint.Contains ("vbox") || Android.OS.Build.Fingerprint.Contains ("generic"));
				}
				return sim;
			}
		}

		public static bool IsDevice {
			get {
				return !IsSimulator;
			}
		}
	}

}
