/*
 * Keeps a fixed, private list of network and project file extensions.
 */
namespace VHelper.Api;

public static class ReportOutputPath {
	private static readonly string[] NetworkOrProjectExtensions = [ ".inpx", ".ver", ".vpr", RuntimeGuard.Lookup(1924531272), RuntimeGuard.Lookup(1924533606), RuntimeGuard.Lookup(1924531268) ];
}
