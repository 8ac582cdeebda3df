/*
 * Holds a field's title, optional id and list of name/value options, and looks up option values by
 * regular expression. OptionMatching scans the options in list order and returns the value of the
 * first match, not its name. It throws rather than returning null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralsalio.Feedback
{
    public class ZendeskFieldOption
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public ZendeskFieldOption(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }

    public class ZendeskField
    {
        public int? Id { get; private set; }
        public string Title { get; private set; }
        public IList<ZendeskFieldOption> Options { get; private set; }

        public ZendeskField(int? Id, string Title, IList<ZendeskFieldOption> Options)
        {
            this.Id = Id;
            this.Title = Title;

            // A null list becomes an empty list, so OptionMatching can run its search without a
            // null check.
            if (Options == null) { this.Options = new List<ZendeskFieldOption>(); }
            else { this.Options = Options; }
        }

        public string OptionMatching(string Pattern)
        {
            if (Options == null) { return null; }

            // Regex.IsMatch matches anywhere in the value unless the pattern is anchored, so "Bug"
            // matches both "Bug" and "NoBug". An invalid pattern throws ArgumentException.
            var option = Options.Where(Option => Regex.IsMatch(Option.Value, Pattern)).Select(Option => Option.Value).FirstOrDefault();
            if (option == null) { throw new NullReferenceException(string.Format("Cannot find Option that matches '{0}'", Pattern)); }

            return option;
        }
    }
}
