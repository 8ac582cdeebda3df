using System.Collections.Generic;
using System.IO;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;

namespace Ralsalio.Analyser
{
	/// <summary>
	/// Analyser of the cards index. Fields the cards write NOT_ANALYZED hold one exact term (short
	/// codes, ids, versions, "True"/"False" flags, ISO dates), so a query such as
	/// "+Audit.IsStub:False" or "ShortCode:AB12" must reach them unchanged: those fields are read
	/// whole, without lower-casing. Every other field is analysed like StandardAnalyzer, e.g.
	/// CardTypeSequence "1#" gives "1" and Audit.CardOwnership "Owned" gives "owned".
	/// </summary>
	public class CardsIndexAnalyser : Analyzer
	{
		private static readonly HashSet<string> KeywordFields = new HashSet<string>
		{
			"ShortCode", "CardId", "CardVersion", "TaxId", "AgentId",
			"Star.Id", "Star.StarId", "Star.FriendlyName",
			"Audit.SchemaVersion", "Audit.UserVersion", "Audit.Serial", "Audit.IsStub", "Audit.DisplayAds",
			"Audit.FromFileSystem", "Audit.FromDownload", "Audit.FromAttachment", "Audit.IsContact",
			"Audit.IsLatest", "Audit.Built", "Audit.Downloaded",
			"OperatingHours.Monday", "OperatingHours.Tuesday", "OperatingHours.Wednesday", "OperatingHours.Thursday",
			"OperatingHours.Friday", "OperatingHours.Saturday", "OperatingHours.Sunday",
			"Meta.ShortCode", "Meta.MetaId", "Meta.Created",
			"Meta.Task.StartDate", "Meta.Task.DueDate", "Meta.Task.Reminder", "Meta.Task.Completed",
			"Meta.Task.IsActive", "Meta.Task.IsComplete",
			"CardEx.ExId", "CardEx.Created", "CardEx.Accessed", "CardEx.VerifiedChecksum"
		};

		private readonly Analyzer Keyword = new KeywordAnalyzer();
		private readonly Analyzer Standard = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_29);

		public override TokenStream TokenStream(string FieldName, TextReader Reader)
		{
			return (KeywordFields.Contains(FieldName) ? Keyword : Standard).TokenStream(FieldName, Reader);
		}
	}
}
