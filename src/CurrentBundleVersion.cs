/*
 * Exposes the bundle version and build date as static strings.
 */
using UnityEngine;
public static class CurrentBundleVersion {
	public static readonly string Version = "1.8";
	public static readonly string BuildDate = "2018-12-21";
}
