/*
 * Keeps a list of tags, each with an optional colour and shortcut, as an editable Current list
 * beside an Original snapshot. Load fills Current from the database and snapshots it through
 * AcceptChanges. Changes to Current or to its tags raise a Dirty notification. ReadMetaTags and
 * WriteMetaTags move assigned flags between Current and a card's Meta tag names. Save writes the
 * differences in managed tags to the database and then snapshots again, while CancelChanges
 * restores Current from Original.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using Ralsalio.Sql;
using Ralsalio.Card;

namespace Ralsalio.Manage
{
	public class Tag : INotifyPropertyChanged
	{
		public string Name { get { return mName; }
			set {
				if (mName == value)
					return;
				mName = value;
				RaisePropertyChanged("Name");
			}
		}
		private string mName;
		public string Colour { get { return mColour; }
			set {
				if (mColour == value)
					return;
				mColour = value;
				RaisePropertyChanged("Colour");
			}
		}
		private string mColour;
		public string Shortcut { get { return mShortCut; }
			set {
				if (mShortCut == value)
					return;
				mShortCut = value;
				RaisePropertyChanged("Shortcut");
			}
		}
		private string mShortCut;
		/// <summary>
		/// Only tags with a non-empty colour or shortcut count as managed, and only managed tags
		/// are considered by Save.
		/// </summary>
		public bool Managed { get { return !string.IsNullOrEmpty(Colour) || !string.IsNullOrEmpty(Shortcut); } }
		public bool Assigned { get { return mAssigned; }
			set {
				if (mAssigned == value)
					return;
				mAssigned = value;
				RaisePropertyChanged("Assigned");
			}
		}
		private bool mAssigned;
		public int Row { get { return mRow; }
			set {
				if (mRow == value)
					return;
				mRow = value;
				RaisePropertyChanged("Row");
			}
		}
		private int mRow;
		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(String Name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(Name));
		}
		#endregion INotifyPropertyChanged

		/// <summary>
		/// Copies name, colour, shortcut and the assigned flag; Row is not copied, so a copy's Row
		/// stays 0.
		/// </summary>
		public Tag (Tag Tag) {

			Name = Tag.Name;
			Colour = Tag.Colour;
			Shortcut = Tag.Shortcut;
			Assigned = Tag.Assigned;
		}

		public Tag (string Name) {

			this.Name = Name;
		}

		public Tag (string Name, string Colour, string Shortcut, bool Assigned) {

			this.Name = Name;
			this.Colour = Colour;
			this.Shortcut = Shortcut;
			this.Assigned = Assigned;
		}

		public override string ToString () {

			return Name;
		}

		/// <summary>
		/// Equality uses Name only, so Contains in Load, WriteMetaTags and Save treats two tags
		/// with the same name but different colour or shortcut as the same tag.
		/// </summary>
		public override bool Equals (object o) {

			if( o == null)
				return false;	
			Tag tag = o as Tag;
			if(tag == null)
				return false;
			return Name == tag.Name;
		}
		public bool Equals (Tag Operand) {

			if(Operand == null)
				return false;
			return Name == Operand.Name;
		}

		public override int GetHashCode () {

			return Name.GetHashCode();
		}

		/// <summary>
		/// The ampersand is escaped first so the ampersand added for the underscore is not escaped
		/// again; for example "a_b c" becomes "a&amp;#x5F;b c" and then "a&amp;#x5F;b_c".
		/// </summary>
		public static string Escape (string Name) {

			if(Name == null)
				return null;
			return Name.Replace("&", "&amp;").Replace("_", "&#x5F;").Replace(" ", "_");
		}

		/// <summary>
		/// Undoes Escape in reverse order: spaces come back from underscores before "&amp;#x5F;"
		/// turns back into a real underscore, so "a&amp;#x5F;b_c" returns to "a_b c".
		/// </summary>
		public static string Unescape (string Name) {

			if(Name == null)
				return null;
			return Name.Replace("_", " ").Replace("&#x5F;", "_").Replace("&amp;", "&");
		}
	}

	public class Tags : INotifyPropertyChanged
	{
		#region Properties

		public ObservableCollection<Tag> Original { get; set; }
		public ObservableCollection<Tag> Current { get; set; }

		public IList<Tag> CurrentAssigned {
			get {
				IEnumerable<Tag> AssignedTags = from Tag in Current where Tag.Assigned == true select Tag;
				return AssignedTags.ToList<Tag>();
			}
		}
		public IList<Tag> CurrentUnassigned {
			get {
				IEnumerable<Tag> UnassignedTags = from Tag in Current where Tag.Assigned == false select Tag;
				return UnassignedTags.ToList<Tag>();
			}
		}

		/// <summary>
		/// An inner join on all four fields counts current tags that have an identical original;
		/// for example Original {A red} and Current {A blue} have equal counts but zero joined
		/// tags, so the lists are dirty.
		/// </summary>
		public bool Dirty {
			get {
				if (Original == null && Current == null)
					return false;
				if (Original == null)
					return true;
				if (Current == null)
					return true;

				var IdenticalTags = Original.Join(Current,
					OriginalTag => new { OriginalTag.Name, OriginalTag.Colour, OriginalTag.Shortcut, OriginalTag.Assigned },
					CurrentTag => new { CurrentTag.Name, CurrentTag.Colour, CurrentTag.Shortcut, CurrentTag.Assigned },
					(OriginalTag, CurrentTag) => OriginalTag);
				return (Original.Count() != Current.Count() || Current.Count() != IdenticalTags.Count());
			}
		}
		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(String Name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(Name));
		}
		#endregion INotifyPropertyChanged

		#region Constructors and Initialisation

		public Tags() {

			Initialise();
		}
		private void Initialise () {

			Original = new ObservableCollection<Tag>();
			Current = new ObservableCollection<Tag>();
			// Tags added to Current are subscribed through this handler, so edits to any tag's
			// properties raise Dirty as well as additions and removals.
			Current.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Current_CollectionChanged);
		}

		#endregion Constructors and Initialisation

		#region Tag management
		/// <summary>
		/// Stores copies rather than the same objects, so later edits to Current tags do not also
		/// change the snapshot.
		/// </summary>
		public void AcceptChanges () {

			Original.Clear();
			foreach (Tag Tag in Current)
				Original.Add(new Tag(Tag));
		}

		/// <summary>
		/// Rebuilds Current from copies of the snapshot; each Add raises a Dirty notification
		/// through the collection handler.
		/// </summary>
		public void CancelChanges() {

			Current.Clear();
			foreach (Tag Tag in Original)
				Current.Add(new Tag(Tag));
		}
		#endregion Tag management

		#region Card Meta tag management
		/// <summary>
		/// A name missing from Current is added as an assigned tag with no colour or shortcut, so
		/// it is not managed. A name already present only has its Assigned flag set. Flags of tags
		/// not named in Meta are left as they were.
		/// </summary>
		public void ReadMetaTags (Meta Meta) {

			if(Meta == null || Meta.Tags == null)
				return;
			foreach(string TagName in Meta.Tags) {
				var ManagedTags = from ManagedTag in Current where ManagedTag.Name == TagName select ManagedTag;
				if(ManagedTags.Count() <= 0) {
					Tag Tag = new Tag(TagName, null, null, true);
					Current.Add(Tag);
				}
				else
					ManagedTags.Single().Assigned = true;
			}
		}

		public void WriteMetaTags (Meta Meta) {

			if(Meta == null)
				throw new ArgumentNullException("Meta is null");
			if(Meta.Tags == null)
				throw new InvalidOperationException("Meta.Tags is null");
			IEnumerable<Tag> CardTags = from Tag in Current where Tag.Assigned select Tag;
			// The query reads Meta.Tags lazily, so its results are first copied into a list;
			// removing names while the query is still reading Meta.Tags would change the
			// collection being enumerated.
			IEnumerable<string> RedundantTags = from TagName in Meta.Tags where !CardTags.Contains<Tag>(new Tag(TagName)) select TagName;
			List<string> RedundantTagList = new List<string>();
			foreach( string RedundantTag in RedundantTags)
				RedundantTagList.Add(RedundantTag);
			foreach (string RedundantTag in RedundantTagList)
				Meta.Tags.Remove(RedundantTag);
			// For example Meta {a, b} with assigned tags {b, c}: a is removed above, then c is
			// added here, leaving {b, c}.
			IEnumerable<Tag> NewTags = from Tag in CardTags where !Meta.Tags.Contains(Tag.Name) select Tag;
			foreach(Tag Tag in NewTags)
				Meta.Tags.Add(Tag.Name);
		}
		#endregion Card Meta tag management

		#region SQL
		public bool Load (RalsalioDatabase Database) {

			if(Database == null)
				throw new ArgumentNullException("Database");
			// When the reader is missing or has no rows, Load returns false and leaves Current and
			// Original unchanged.
			using (Adapter Adapter = Database.ManagedTags()) {
				if(Adapter.Reader == null || !Adapter.Reader.HasRows)
					return false;
				Current.Clear();
				Tag Tag;
				while (Adapter.Reader.Read()) {
					// Stored names are unescaped on load; colour and shortcut are read as stored.
					Tag = new Tag(Adapter.Reader["Name"] == null ? null : Ralsalio.Manage.Tag.Unescape(Adapter.Reader["Name"].ToString()), Adapter.Reader["Colour"] == null ? null : Adapter.Reader["Colour"].ToString(), Adapter.Reader["Shortcut"] == null ? null : Adapter.Reader["Shortcut"].ToString(), false);
					// If a name appears more than once, the first row wins. Every loaded tag
					// starts unassigned.
					if (!Current.Contains(Tag))
						Current.Add(Tag);
				}
				// Snapshots the freshly loaded list so that Dirty starts out false.
				AcceptChanges();
			}
			return true;
		}

		/// <summary>
		/// Compares managed tags by name. For example, original {A red, B with a shortcut} and
		/// current {A blue, C green} give a delete for B, an insert for C and an update for A. A
		/// tag that loses both colour and shortcut stops being managed and is deleted.
		/// </summary>
		public void Save (RalsalioDatabase Database) {

			if(Database == null)
				throw new ArgumentNullException("Database");
			IEnumerable<Tag> OriginalManagedTags = from Tag in Original where Tag.Managed select Tag;
			IEnumerable<Tag> CurrentManagedTags = from Tag in Current where Tag.Managed select Tag;
			IEnumerable<Tag> RedundantTags = from Tag in OriginalManagedTags where !CurrentManagedTags.Contains<Tag>(Tag) select Tag;
			foreach (Tag Tag in RedundantTags)
				Database.ManagedTagsDelete(Tag.Name);
			IEnumerable<Tag> NewTags = from Tag in CurrentManagedTags where !OriginalManagedTags.Contains<Tag>(Tag) select Tag;
			foreach(Tag Tag in NewTags)
				Database.ManagedTagsInsert(Tag);
			IEnumerable<Tag> PersistentTags = from Tag in CurrentManagedTags where OriginalManagedTags.Contains<Tag>(Tag) select Tag;
			foreach(Tag Tag in PersistentTags) {
				// A match is always found here because PersistentTags only holds names that are
				// present in OriginalManagedTags.
				Tag OriginalTag = OriginalManagedTags.First(t => t.Name == Tag.Name);
				if(OriginalTag != null && ( Tag.Name != OriginalTag.Name || Tag.Colour != OriginalTag.Colour || Tag.Shortcut != OriginalTag.Shortcut ))
					Database.ManagedTagsUpdate(Tag);
			}
			// After writing, the snapshot is refreshed so Dirty reports false until the next edit.
			AcceptChanges();
		}
		#endregion SQL

		#region Event Handlers
		/// <summary>
		/// Subscribes to added tags and unsubscribes from removed ones, then raises Dirty for any
		/// change to the collection.
		/// </summary>
		private void Current_CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {

			if(e.NewItems != null)
				foreach(var item in e.NewItems)
					if(item is INotifyPropertyChanged)
						(item as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
			if(e.OldItems != null)
				foreach(var item in e.OldItems)
					if(item is INotifyPropertyChanged)
						(item as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
			RaisePropertyChanged("Dirty");
		}

		void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) {

			RaisePropertyChanged("Dirty");
		}
		#endregion Event Handlers
	}
}
