using System.Collections.Generic;
using System.IO;

using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;

namespace Ralsalio.Analyser
{
	/// <summary>
	/// Analyser of the scan indexes (downloads, files, attachments, contacts). Scanned cards write
	/// their keys NOT_ANALYZED (Source, Reference, Filter, ShortCode, CardId, dates...), so those
	/// fields are read whole and unchanged: "Source:File\ System" finds the source "File System".
	/// Only the fields written ANALYZED (the card Json and two Audit names) are analysed like
	/// StandardAnalyzer.
	/// </summary>
	public class ScanIndexAnalyser : Analyzer
	{
		private static readonly HashSet<string> AnalysedFields = new HashSet<string>
		{
			"Json", "Audit.CardOwnership", "Audit.LastDownloadAction"
		};

		private readonly Analyzer Keyword = new KeywordAnalyzer();
		private readonly Analyzer Standard = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_29);

		public override TokenStream TokenStream(string FieldName, TextReader Reader)
		{
			return (AnalysedFields.Contains(FieldName) ? Standard : Keyword).TokenStream(FieldName, Reader);
		}
	}
}
