namespace Ralsalio.Web.Items {
	/*************************************************************************/
	/// <summary>
	/// Sync state of a Reference; kept as an int in Quartz job data.
	/// </summary>
	public enum Action {
		None = 0,
		Idle = 1,
		DownloadPending = 2,
		DownloadInvalid = 3,
		Download = 4,
		Bookmark = 5,
		PromptUser = 6
	}
}
