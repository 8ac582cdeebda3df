namespace Ralsalio.Web {
	/*************************************************************************/
	/// <summary>
	/// URL scheme of the web service; ServiceSettings.Url writes the lower-case name.
	/// </summary>
	public enum ServiceProtocol {
		Http,
		Https
	}
}
