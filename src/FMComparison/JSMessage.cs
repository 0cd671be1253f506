namespace FMComparison
{
	// ========================================================================
	// ** START ** TO/FROM JavaScript
	// ========================================================================

	// Response messages to make as JSON strings.
	public class JSMessage
	{
		public string action { get; set; }
		public string parameters { get; set; }

		public JSMessage()
		{ }
	}
}
