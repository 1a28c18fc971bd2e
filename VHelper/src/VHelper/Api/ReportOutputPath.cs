/*
 * Keeps a fixed, private list of network and project file extensions, and refuses a report path
 * that would overwrite one of them.
 */
using System;
using System.IO;
using System.Linq;

namespace VHelper.Api;

public static class ReportOutputPath {
	private static readonly string[] NetworkOrProjectExtensions = [ ".inpx", ".ver", ".vpr", RuntimeGuard.Lookup(1924531272), RuntimeGuard.Lookup(1924533606), RuntimeGuard.Lookup(1924531268) ];

	/// <summary>
	/// Returns why a JSON report may not be written to outputPath, or null when it may: never over
	/// the network itself nor over a file with a network or project extension.
	/// </summary>
	public static string Refusal(string outputPath, string networkPath) {
		string fullPath = Path.GetFullPath(outputPath);
		if (networkPath != null && string.Equals(fullPath, Path.GetFullPath(networkPath), StringComparison.OrdinalIgnoreCase))
			return "The report would overwrite the network " + networkPath + "; give another file, e.g. a .json file.";
		string extension = Path.GetExtension(fullPath);
		if (NetworkOrProjectExtensions.Any(known => string.Equals(known, extension, StringComparison.OrdinalIgnoreCase)))
			return "The report would overwrite a network or project file: " + outputPath + "; give a .json file.";
		return null;
	}
}
