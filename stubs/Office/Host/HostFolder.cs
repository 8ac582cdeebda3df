// Stand-in for an Outlook folder (Microsoft.Office.Interop.Outlook.Folder / MAPIFolder) and for
// Outlook's search filters: the in-memory folder of the stand-in Outlook host, and the parser and
// matcher of the filters Items.Restrict takes ("@SQL=" DASL and [Property] comparisons).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Stubs.Office
{
    internal class HostFolder : Folder
    {
        readonly OutlookHost host;
        string name;
        internal HostFolder ParentFolder;
        internal Store OwnerStore;
        internal readonly OlDefaultFolders? DefaultFolderKind;
        internal readonly List<HostFolder> Children = new List<HostFolder>();
        internal readonly List<ItemBase> ItemList = new List<ItemBase>();
        readonly UserDefinedProperties userDefinedProperties;
        readonly Views views;

        internal HostFolder(OutlookHost host, Store store, HostFolder parent, string name, OlItemType itemType, OlDefaultFolders? kind)
        {
            this.host = host;
            OwnerStore = store;
            ParentFolder = parent;
            this.name = name;
            DefaultItemType = itemType;
            DefaultFolderKind = kind;
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            userDefinedProperties = new UserDefinedProperties(host, this);
            views = new Views(host);
            // Each folder starts with one table view named "List" here, whereas a real Outlook
            // folder comes with several views.
            views.List.Add(new TableView(host, this, "List", DefaultColumns(itemType)));
        }

        static string[] DefaultColumns(OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olContactItem: return new[] { "Icon", "Attachment", "Flag Status", "Full Name", "Company", "File As", "Business Phone", "Business Fax", "Home Phone", "Mobile Phone", "Categories" };
                case OlItemType.olMailItem: return new[] { "Importance", "Icon", "Attachment", "From", "Subject", "Received", "Size", "Categories" };
                default: return new[] { "Icon", "Subject", "Categories" };
            }
        }

        /// <summary>This folder and every folder under it.</summary>
        internal IEnumerable<HostFolder> AllFolders()
        {
            yield return this;
            foreach (var child in Children.ToList())
            {
                foreach (var folder in child.AllFolders()) yield return folder;
            }
        }

        public Application Application { get { return host.Application; } }
        public NameSpace Session { get { return host.Session; } }
        public object Parent { get { lock (host.SyncRoot) return (object)ParentFolder ?? host.Session; } }
        public OlObjectClass Class { get { return OlObjectClass.olFolder; } }
        public string Name { get { lock (host.SyncRoot) return name; } set { lock (host.SyncRoot) name = value; } }
        public string Description { get; set; }

        public string FolderPath
        {
            get
            {
                lock (host.SyncRoot) return ParentFolder == null ? "\\\\" + name : ParentFolder.FolderPath + "\\" + name;
            }
        }

        public string EntryID { get; private set; }
        public string StoreID { get { return OwnerStore.StoreID; } }
        public Store Store { get { return OwnerStore; } }
        public OlItemType DefaultItemType { get; private set; }
        public string DefaultMessageClass { get { return OutlookHost.MessageClassOf(DefaultItemType); } }
        public Folders Folders { get { return new Folders(host, this); } }
        public Items Items { get { return new Items(host, this, null); } }
        public UserDefinedProperties UserDefinedProperties { get { return userDefinedProperties; } }
        public Views Views { get { return views; } }
        /// <summary>
        /// This always gives the view at index 1 of Views, whereas Outlook gives the view the
        /// folder is currently shown with.
        /// </summary>
        public View CurrentView { get { return views[1]; } }

        public void Delete() { host.DeleteFolder(this); }

        public override string ToString() { return FolderPath; }
    }

    /// <summary>A parsed Restrict filter.</summary>
    internal abstract class ItemFilter
    {
        internal abstract bool Matches(ItemBase item);

        internal static ItemFilter And(ItemFilter a, ItemFilter b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return new Logical(a, b, true);
        }

        /// <summary>Parses "@SQL=..." (DASL: "schema name" op value) or Jet ("[Property] op value") with AND, OR, NOT and parentheses.</summary>
        internal static ItemFilter Parse(string filter)
        {
            var text = filter.Trim();
            if (text.StartsWith("@SQL=", StringComparison.OrdinalIgnoreCase)) text = text.Substring(5);
            var parser = new Parser(Tokenize(text));
            var result = parser.Or();
            if (!parser.AtEnd)
            {
                throw new System.Runtime.InteropServices.COMException(string.Format("Cannot parse condition. Error at \"{0}\".", parser.Rest), unchecked((int)0x80020009));
            }
            return result;
        }

        enum Kind { Property, Text, Number, Symbol, Word }

        struct Token
        {
            public Kind Kind;
            public string Text;
            public override string ToString() { return Text; }
        }

        static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '"' || c == '[')
                {
                    char end = c == '"' ? '"' : ']';
                    int close = text.IndexOf(end, i + 1);
                    if (close < 0) close = text.Length;
                    tokens.Add(new Token { Kind = Kind.Property, Text = text.Substring(i + 1, close - i - 1) });
                    i = close + 1;
                }
                else if (c == '\'')
                {
                    var sb = new System.Text.StringBuilder();
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(new Token { Kind = Kind.Text, Text = sb.ToString() });
                }
                else if ("()=<>".IndexOf(c) >= 0)
                {
                    string symbol = c.ToString();
                    if ((c == '<' || c == '>') && i + 1 < text.Length && (text[i + 1] == '=' || (c == '<' && text[i + 1] == '>'))) symbol += text[i + 1];
                    tokens.Add(new Token { Kind = Kind.Symbol, Text = symbol });
                    i += symbol.Length;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "()=<>'\"[".IndexOf(text[i]) < 0) i++;
                    var word = text.Substring(start, i - start);
                    double number;
                    tokens.Add(double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        ? new Token { Kind = Kind.Number, Text = word }
                        : new Token { Kind = Kind.Word, Text = word });
                }
            }
            return tokens;
        }

        class Parser
        {
            readonly List<Token> tokens;
            int position;

            public Parser(List<Token> tokens) { this.tokens = tokens; }

            public bool AtEnd { get { return position >= tokens.Count; } }
            public string Rest { get { return string.Join(" ", tokens.Skip(position)); } }

            bool IsWord(string word) { return !AtEnd && tokens[position].Kind == Kind.Word && string.Equals(tokens[position].Text, word, StringComparison.OrdinalIgnoreCase); }
            bool IsSymbol(string symbol) { return !AtEnd && tokens[position].Kind == Kind.Symbol && tokens[position].Text == symbol; }

            Token Next()
            {
                if (AtEnd) throw new System.Runtime.InteropServices.COMException("Cannot parse condition: it ends too early.", unchecked((int)0x80020009));
                return tokens[position++];
            }

            public ItemFilter Or()
            {
                var left = And();
                while (IsWord("OR")) { position++; left = new Logical(left, And(), false); }
                return left;
            }

            ItemFilter And()
            {
                var left = Unary();
                while (IsWord("AND")) { position++; left = new Logical(left, Unary(), true); }
                return left;
            }

            ItemFilter Unary()
            {
                if (IsWord("NOT")) { position++; return new Not(Unary()); }
                if (IsSymbol("("))
                {
                    position++;
                    var inner = Or();
                    if (!IsSymbol(")")) throw new System.Runtime.InteropServices.COMException("Cannot parse condition: a ')' is missing.", unchecked((int)0x80020009));
                    position++;
                    return inner;
                }
                var property = Next();
                if (property.Kind != Kind.Property && property.Kind != Kind.Word)
                {
                    throw new System.Runtime.InteropServices.COMException(string.Format("Cannot parse condition. Error at \"{0}\".", property.Text), unchecked((int)0x80020009));
                }
                var op = Next();
                var value = Next();
                object literal;
                if (value.Kind == Kind.Number) literal = double.Parse(value.Text, CultureInfo.InvariantCulture);
                else if (value.Kind == Kind.Word && string.Equals(value.Text, "true", StringComparison.OrdinalIgnoreCase)) literal = true;
                else if (value.Kind == Kind.Word && string.Equals(value.Text, "false", StringComparison.OrdinalIgnoreCase)) literal = false;
                else literal = value.Text;
                return new Comparison(property.Text, op.Text.ToUpperInvariant(), literal);
            }
        }

        class Logical : ItemFilter
        {
            readonly ItemFilter left, right;
            readonly bool and;
            public Logical(ItemFilter left, ItemFilter right, bool and) { this.left = left; this.right = right; this.and = and; }
            internal override bool Matches(ItemBase item) { return and ? left.Matches(item) && right.Matches(item) : left.Matches(item) || right.Matches(item); }
        }

        class Not : ItemFilter
        {
            readonly ItemFilter inner;
            public Not(ItemFilter inner) { this.inner = inner; }
            internal override bool Matches(ItemBase item) { return !inner.Matches(item); }
        }

        class Comparison : ItemFilter
        {
            readonly string property, op;
            readonly object literal;

            public Comparison(string property, string op, object literal)
            {
                this.property = property;
                this.op = op;
                this.literal = literal;
            }

            internal override bool Matches(ItemBase item)
            {
                object value;
                if (property.Contains(":") || property.Contains("/"))
                {
                    if (!item.TryGetSchemaProperty(property, out value)) value = null;
                }
                else
                {
                    value = item.ValueOf(property);
                }
                string text = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                string pattern = Convert.ToString(literal, CultureInfo.InvariantCulture);
                switch (op)
                {
                    case "LIKE":
                        return Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    case "CI_STARTSWITH":
                        return text.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
                    case "CI_PHRASEMATCH":
                        return text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                int compared = Compare(value, literal);
                switch (op)
                {
                    case "=": return compared == 0;
                    case "<>": return compared != 0;
                    case "<": return compared < 0;
                    case ">": return compared > 0;
                    case "<=": return compared <= 0;
                    case ">=": return compared >= 0;
                }
                // An operator that is not handled above is only rejected when an item is tested,
                // so a filter over a folder with no items raises no error; Outlook rejects a bad
                // condition when Restrict is called.
                throw new System.Runtime.InteropServices.COMException(string.Format("Cannot parse condition. Error at \"{0}\".", op), unchecked((int)0x80020009));
            }
        }

        /// <summary>Compares a property value with a filter value: booleans as 1/0, dates, numbers, else text ignoring case.</summary>
        internal static int Compare(object a, object b)
        {
            if (a is bool) a = (bool)a ? 1d : 0d;
            if (b is bool) b = (bool)b ? 1d : 0d;
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            DateTime da, db;
            if ((a is DateTime || b is DateTime) && ToDate(a, out da) && ToDate(b, out db)) return da.CompareTo(db);
            double na, nb;
            if (IsNumber(a) || IsNumber(b))
            {
                if (double.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out na)
                    && double.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out nb))
                {
                    return na.CompareTo(nb);
                }
            }
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        static bool IsNumber(object o) { return o is double || o is int || o is long || o is float || o is decimal; }

        static bool ToDate(object o, out DateTime date)
        {
            if (o is DateTime) { date = (DateTime)o; return true; }
            return DateTime.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out date);
        }
    }
}
