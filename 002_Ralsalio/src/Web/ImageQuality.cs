namespace Ralsalio.Web {
	/*************************************************************************/
	/// <summary>
	/// Image quality asked of the web service and written into card JSON as the lower-case name
	/// ("xs", "s", "sm", "m", "l", "xl", "display"). The numbers follow the legacy JSON ints
	/// (schema below 1.4: 0 = XS, 1 = L, 2 = M, see ImageQualityExtensions); Display is the size
	/// a preview is shown at.
	/// </summary>
	public enum ImageQuality {
		XS = 0,
		L = 1,
		M = 2,
		S = 3,
		SM = 4,
		XL = 5,
		Display = 6
	}
}
