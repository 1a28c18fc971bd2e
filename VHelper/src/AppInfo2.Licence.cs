/*
 * The licence check, written once. IsFeatureLocked is the bool form that windows call before a
 * licensed action (true = locked; a running window also shows the activation prompt), and Verify
 * is the throwing form that the library calls before its work (it throws
 * LicenseRequiredException, which the command line turns into exit 3 and the MCP tools into the
 * licence error). The other guard names, here and in DemandConfig, ShutdownHelper, RandomGate and
 * AppInfo, all lead to these two.
 *
 * A licence is granted only by the licence server, whose address is the LicenseServerUrl setting.
 * This build holds no key to verify a grant, so no answer, key, trial or date makes a licence:
 * CheckLicense reports None and every guard refuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using VHelper;
using VHelper.Properties;

internal sealed partial class AppInfo2
{
	internal enum LicenseKind
	{
		None,
		Trial,
		Active,
		Expired
	}

	internal enum CheckResult
	{
		ConnectionFailed,
		AlreadyLicensed,
		NetworkServerLicensed
	}

	/// <summary>
	/// The text of every licence refusal, as the command line and the MCP tools pass it on.
	/// </summary>
	internal const string LicenseRequiredMessage = "No active VHelper license.";

	/// <summary>
	/// The licence this machine holds. No grant can be verified here, so it is always None.
	/// </summary>
	internal static LicenseKind CheckLicense()
	{
		return LicenseKind.None;
	}

	/// <summary>
	/// The bool form of the check: true when the action is locked. Every caller passes 0.1; no
	/// licence is held at any level. Inside the running program the activation prompt is shown.
	/// </summary>
	internal static bool IsFeatureLocked(double level)
	{
		if (CheckLicense() == LicenseKind.Active)
		{
			return false;
		}
		if (AppDomain.CurrentDomain.GetAssemblies().Any(assembly => assembly.GetName().Name == "PresentationFramework"))
		{
			PromptActivation();
		}
		return true;
	}

	/// <summary>
	/// The throwing form of the check, for the library's entry points.
	/// </summary>
	internal static void Verify(double level)
	{
		if (CheckLicense() != LicenseKind.Active)
		{
			throw new LicenseRequiredException(LicenseKind.Active, LicenseRequiredMessage);
		}
	}

	internal static void Report(double level) => Verify(level);

	internal static bool IsBlocked(double level) => IsFeatureLocked(level);

	internal static bool zzi(double level) => IsFeatureLocked(level);

	internal static bool IsRestricted(double level) => IsFeatureLocked(level);

	internal static bool IsBusy(double level) => IsFeatureLocked(level);

	internal static bool IsDoubleEvent(double level) => IsFeatureLocked(level);

	/// <summary>
	/// True while no licence is held: the program then runs restricted and hides its scale labels.
	/// It asks quietly, without the activation prompt.
	/// </summary>
	internal static bool IsRestricted()
	{
		return CheckLicense() != LicenseKind.Active;
	}

	internal static bool ShouldHideScale() => IsRestricted();

	/// <summary>
	/// Shown only inside the running program, on its UI thread.
	/// </summary>
	private static void PromptActivation()
	{
		System.Windows.Application application = System.Windows.Application.Current;
		application?.Dispatcher.Invoke(() => System.Windows.MessageBox.Show(
			LicenseRequiredMessage + " Activate VHelper on this computer (in VHelper: Help > Activation…), then try again.",
			Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information));
	}

	/// <summary>
	/// Entries are complete when the name, the machine ID, the key and both request values are
	/// given. Whether the key is good is for the licence server to say.
	/// </summary>
	internal static bool VerifyRequest(string name, string machineId, string key, string server, string application)
	{
		return new[] { name, machineId, key, server, application }.All(value => !string.IsNullOrWhiteSpace(value));
	}

	/// <summary>
	/// Sends the licence request to the licence server. No answer from it can be verified here,
	/// so an answer is a refusal and throws LicenseRequiredException with the server's text; no
	/// answer at all is ConnectionFailed. useFireBase chose between two licence servers; both
	/// stand at the one LicenseServerUrl address.
	/// </summary>
	internal static CheckResult RequestLicense(string name, string machineId, string key, bool useFireBase)
	{
		string answer;
		try
		{
			using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
			{
				FormUrlEncodedContent request = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					["name"] = name,
					["machine"] = machineId,
					["key"] = key,
					["application"] = appKey
				});
				answer = client.PostAsync(Settings.Default.LicenseServerUrl, request).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
			}
		}
		catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is InvalidOperationException)
		{
			AppUtilities.Log.Warn(ex, "The licence server did not answer.");
			return CheckResult.ConnectionFailed;
		}
		throw new LicenseRequiredException(LicenseKind.Active, string.IsNullOrWhiteSpace(answer) ? LicenseRequiredMessage : answer.Trim());
	}

	/// <summary>
	/// No licence is held, so there are no details to show.
	/// </summary>
	internal static string GetLicenseDetails()
	{
		return string.Empty;
	}

	/// <summary>
	/// No licence is held, so there is no expiry date.
	/// </summary>
	internal static DateTime? GetExpiryDate()
	{
		return null;
	}

	internal static string GetServerName()
	{
		return new Uri(Settings.Default.LicenseServerUrl).Host;
	}

	/// <summary>
	/// Forgets the saved licence user, as the other version's Ctrl+0 does.
	/// </summary>
	internal static void ClearSavedTime()
	{
		Settings.Default.LU = string.Empty;
		Settings.Default.Save();
	}

	/// <summary>
	/// The encrypted form in which the last-used time is saved (the LU setting).
	/// </summary>
	internal static string Encode(string text)
	{
		return cipher.EncryptString(text);
	}

	internal static Version CheckForUpdate(string file)
	{
		return CheckForUpdateQuietly(file, null);
	}

	/// <summary>
	/// Reads the newest version number from the file under the update address (the
	/// UpdateCheckUrl setting unless another is given). Null when nothing readable comes back.
	/// </summary>
	internal static Version CheckForUpdateQuietly(string file, string baseUrl)
	{
		string text = AppUtilities.DownloadString((baseUrl ?? Settings.Default.UpdateCheckUrl) + file);
		return Version.TryParse(text.Trim(), out Version version) ? version : null;
	}

	/// <summary>
	/// The machine ID shown in the licence window and sent with a licence request.
	/// </summary>
	private static string GetHostName()
	{
		return System.Net.Dns.GetHostName();
	}

	/// <summary>
	/// A boundary association is ready once it has a VISSIM link ID.
	/// </summary>
	internal static bool IsValidLinkId(long? linkId)
	{
		return linkId.HasValue && linkId.Value > 0;
	}
}
