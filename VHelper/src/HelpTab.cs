/// <summary>
/// HelpTab's members take the values 0 to 3 in order, and default(HelpTab) is WhatsNew.
/// </summary>
public enum HelpTab
{
	WhatsNew,
	GettingStarted,
	Shortcuts,
	AiAssistants
}
