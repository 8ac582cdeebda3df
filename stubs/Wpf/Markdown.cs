// Stand-in for the Markdown.Xaml library's Markdown class (namespace Markdown.Xaml), which 003's
// TextToFlowDocumentConverter calls. Written from that caller: Transform(text) turns Markdown text into a
// FlowDocument. It handles the plain Markdown of card descriptions: paragraphs, headings (#), bullet and
// numbered lists, block quotes (>), horizontal rules, **strong**, *emphasis*, `code` and [links](url).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace Markdown.Xaml
{
	/// <summary>
	/// Builds a FlowDocument one line at a time, using fixed bold font sizes for headings and fixed
	/// italic indented paragraphs for quotes. Markdown.Xaml renders images, but this stub does not:
	/// ![alt](url) comes out as a plain "!" followed by a link.
	/// </summary>
	public class Markdown
	{
		private static readonly Regex Heading = new Regex(@"^(#{1,6})\s*(.*?)\s*#*\s*$");
		private static readonly Regex Bullet = new Regex(@"^\s*[-*+]\s+(.*)$");
		private static readonly Regex Numbered = new Regex(@"^\s*\d+[.)]\s+(.*)$");
		private static readonly Regex Rule = new Regex(@"^\s*([-*_])(\s*\1){2,}\s*$");
		private static readonly Regex Quote = new Regex(@"^\s*>\s?(.*)$");
		private static readonly Regex Span = new Regex(@"(\*\*|__)(.+?)\1|(\*|_)(.+?)\3|`([^`]+)`|\[([^\]]+)\]\(([^)\s]+)\)");

		public FlowDocument Transform(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			var document = new FlowDocument();
			var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			var paragraph = new List<string>();
			List list = null;

			Action flush = () =>
			{
				if (paragraph.Count > 0)
				{
					var block = new Paragraph();
					AddInlines(block.Inlines, string.Join(" ", paragraph));
					document.Blocks.Add(block);
					paragraph.Clear();
				}
			};

			foreach (var line in lines)
			{
				Match match;
				if (string.IsNullOrWhiteSpace(line))
				{
					flush();
					list = null;
				}
				else if ((match = Heading.Match(line)).Success)
				{
					flush();
					list = null;
					var block = new Paragraph { FontWeight = FontWeights.Bold, FontSize = 22 - 2 * match.Groups[1].Length };
					AddInlines(block.Inlines, match.Groups[2].Value);
					document.Blocks.Add(block);
				}
				else if (Rule.IsMatch(line))
				{
					flush();
					list = null;
					document.Blocks.Add(new BlockUIContainer(new System.Windows.Controls.Separator()));
				}
				else if ((match = Bullet.Match(line)).Success || (match = Numbered.Match(line)).Success)
				{
					flush();
					var marker = Bullet.IsMatch(line) ? TextMarkerStyle.Disc : TextMarkerStyle.Decimal;
					if (list == null || list.MarkerStyle != marker)
					{
						list = new List { MarkerStyle = marker };
						document.Blocks.Add(list);
					}
					var item = new Paragraph();
					AddInlines(item.Inlines, match.Groups[1].Value);
					list.ListItems.Add(new ListItem(item));
				}
				else if ((match = Quote.Match(line)).Success)
				{
					flush();
					list = null;
					var block = new Paragraph { Margin = new Thickness(20, 0, 0, 0), FontStyle = FontStyles.Italic };
					AddInlines(block.Inlines, match.Groups[1].Value);
					document.Blocks.Add(block);
				}
				else
				{
					list = null;
					paragraph.Add(line.Trim());
				}
			}
			flush();

			return document;
		}

		private static void AddInlines(InlineCollection Inlines, string Text)
		{
			int position = 0;
			foreach (Match match in Span.Matches(Text))
			{
				if (match.Index > position)
					Inlines.Add(new Run(Text.Substring(position, match.Index - position)));

				if (match.Groups[2].Success)
				{
					var bold = new Bold();
					AddInlines(bold.Inlines, match.Groups[2].Value);
					Inlines.Add(bold);
				}
				else if (match.Groups[4].Success)
				{
					var italic = new Italic();
					AddInlines(italic.Inlines, match.Groups[4].Value);
					Inlines.Add(italic);
				}
				else if (match.Groups[5].Success)
				{
					Inlines.Add(new Run(match.Groups[5].Value) { FontFamily = new System.Windows.Media.FontFamily("Consolas") });
				}
				else
				{
					var link = new Hyperlink();
					Uri uri;
					if (Uri.TryCreate(match.Groups[7].Value, UriKind.RelativeOrAbsolute, out uri))
						link.NavigateUri = uri;
					AddInlines(link.Inlines, match.Groups[6].Value);
					Inlines.Add(link);
				}
				position = match.Index + match.Length;
			}

			if (position < Text.Length)
				Inlines.Add(new Run(Text.Substring(position)));
		}
	}
}
