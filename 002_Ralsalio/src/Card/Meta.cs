using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Lucene.Net.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Ralsalio.Manage;

namespace Ralsalio.Card
{
    public class Meta : INotifyPropertyChanged // Metadata class
    {
        private string mShortCode = null; // 7 character reference
        public string ShortCode { get { return mShortCode; } set { if (mShortCode != value) { mShortCode = value; OnPropertyChanged("ShortCode"); } } }

        private CardType mCardType = CardType.Unknown; // Role type
        public CardType CardType { get { return mCardType; } set { if (mCardType != value) { mCardType = value; OnPropertyChanged("CardType"); } } }

        private string mCardGroup = null; // Card group name
        public string CardGroup { get { return mCardGroup; } set { if (mCardGroup != value) { mCardGroup = value; OnPropertyChanged("CardGroup"); } } }

		private Star mStar = null; // Star image
		/// <summary>
		/// Compares by reference, so assigning a different Star instance with identical contents
		/// still raises a notification and marks the object Dirty.
		/// </summary>
		public Star Star { get { return mStar; } set { if (object.ReferenceEquals(mStar, value) == false) { mStar = value; OnPropertyChanged("Star"); } } }

        private string mMetaId = null; // Meta GUID
        public string MetaId { get { return mMetaId; } set { if (mMetaId != value) { mMetaId = value; OnPropertyChanged("MetaId"); } } }

        private DateTime? mCreated = null; // Creation time
        public DateTime? Created { get { return mCreated; } set { if (mCreated != value) { mCreated = value; OnPropertyChanged("Created"); } } }

        private TrulyObservableCollection<string> mTags = null; // Metadata tags
        /// <summary>
        /// Subscribes Tags_CollectionChanged to the assigned collection, so adding or removing a
        /// tag also marks the metadata Dirty, not only replacing the whole collection.
        /// </summary>
        public TrulyObservableCollection<string> Tags { get { return mTags; } set { if (mTags != value) { mTags = value; mTags.CollectionChanged += Tags_CollectionChanged; OnPropertyChanged("Tags"); } } }
        
        // Convert Tags into a single string for single sql field
        public static string SerialiseTags(TrulyObservableCollection<string> Tags)
        {
			// Each tag is escaped on its own and then joined with single spaces. DeserialiseTags
			// splits on a single space, so a round trip only works if Escape never leaves a space
			// inside a tag.
			IEnumerable<string> TaggyTags = Tags.Select(Tag => { return Manage.Tag.Escape(Tag); });
			return string.Join(" ", TaggyTags.ToArray());
        }

        // Convert single sql tag string into TrulyObservableCollection<string> of Tags for this metadata
        public static TrulyObservableCollection<string> DeserialiseTags(string TagString)
        {
			// The pattern is a literal space, so splitting the output of SerialiseTags gives back
			// the escaped tags in their original order, and each one is unescaped again.
			IEnumerable<string> Tags = Regex.Split(TagString, " ").Select(Tag => { return Manage.Tag.Unescape(Tag); });
			return new TrulyObservableCollection<string>(Tags);
        }

        private string mNotes = null; // Metadata Notes
        public string Notes { get { return mNotes; } set { if (mNotes != value) { mNotes = value; OnPropertyChanged("Notes"); } } }

        private int? mRating = null; // Rating
        public int? Rating { get { return mRating; } set { if (mRating != value) { mRating = value; OnPropertyChanged("Rating"); } } }

        private int? mTaskPriority = null; // Priority
        /// <summary>
        /// Also notifies TaskPriorityDisplay, because that text is derived from the priority and
        /// bound views would otherwise keep showing the old label.
        /// </summary>
        public int? TaskPriority { get { return mTaskPriority; } set { if (mTaskPriority != value) { mTaskPriority = value; OnPropertyChanged("TaskPriority"); OnPropertyChanged("TaskPriorityDisplay"); } } }

        // Task Priority as a friendly string
        public string TaskPriorityDisplay
        {
            get
            {
                // Only priorities 1 to 3 have a label. Null or any other number falls through to
                // the empty string.
                switch (TaskPriority)
                {
                    case 1: return "High";
                    case 2: return "Medium";
                    case 3: return "Low";
                }
                return "";
            }
        }

        private string mTaskAction = null; // Title
        public string TaskAction { get { return mTaskAction; } set { if (mTaskAction != value) { mTaskAction = value; OnPropertyChanged("TaskAction"); } } }

        private string mTaskNote = null; // Task Notes
        public string TaskNote { get { return mTaskNote; } set { if (mTaskNote != value) { mTaskNote = value; OnPropertyChanged("TaskNote"); } } }

        private DateTime? mTaskStartDate = null; // Start Date
        public DateTime? TaskStartDate { get { return mTaskStartDate; } set { if (mTaskStartDate != value) { mTaskStartDate = value; OnPropertyChanged("TaskStartDate"); } } }

        private DateTime? mTaskDueDate = null; // Completion Date
        public DateTime? TaskDueDate { get { return mTaskDueDate; } set { if (mTaskDueDate != value) { mTaskDueDate = value; OnPropertyChanged("TaskDueDate"); } } }

        public DateTime? mTaskReminder = null; // Reminder DateTime
        public DateTime? TaskReminder { get { return mTaskReminder; } set { if (mTaskReminder != value) { mTaskReminder = value; OnPropertyChanged("TaskReminder"); } } }

        public DateTime? mTaskCompleted = null; // Actual Date Completed
        public DateTime? TaskCompleted { get { return mTaskCompleted; } set { if (mTaskCompleted != value) { mTaskCompleted = value; OnPropertyChanged("TaskCompleted"); } } }

        // Is this task overdue?
        public bool IsTaskOverdue
        {
            get
            {
                // IsTaskEmpty ignores TaskCompleted, so a task that has only a completion time is
                // treated as empty and is never overdue.
                if (IsTaskEmpty) { return false; }
                if (TaskCompleted != null) { return false; }
                // A reminder takes precedence over the due date. With a reminder at 10:00:00, the
                // task becomes overdue from 10:00:01, once at least one full second has passed.
                if (TaskReminder != null)
                {
                    // Compare DateTime
                    return (DateTime.Now.Subtract((DateTime)TaskReminder).TotalSeconds >= 1);
                }

                if (TaskReminder == null && TaskDueDate != null)
                {
                    // Compare Date
                    DateTime X = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                    DateTime Y = DateTime.Parse(((DateTime)TaskDueDate).ToString("yyyy-MM-dd"));
                    return (X.Subtract(Y).TotalDays >= 1);
                }

                return false;
            }
        }
        public bool IsTaskEmpty
        {
            get
            {
                // TaskCompleted is not part of this test, unlike the task pruning in StripJson,
                // which also requires TaskCompleted to be null.
                if (TaskPriority == null && TaskAction == null && TaskNote == null && TaskStartDate == null && TaskDueDate == null && TaskReminder == null)
                {
                    return true;
                }
                return false;
            }
        }
        public bool HasTaskReminder
        {
            get
            {
                return TaskReminder != null;
            }
        }
    
        private bool mDirty = false; // Unsaved changes
        /// <summary>
        /// The setter is private, so only this class can clear the flag, normally after loading or
        /// saving.
        /// </summary>
        public bool Dirty { get { return mDirty; } private set { if (mDirty != value) { mDirty = value; OnPropertyChanged("Dirty"); } } }

        public event PropertyChangedEventHandler PropertyChanged; // Implement INotifyPropertyChanged
        /// <summary>
        /// The Dirty exclusion matters: without it, setting Dirty to false would raise "Dirty" and
        /// immediately set it back to true. "IsTaskEmpty" is excluded so that Save can refresh that
        /// binding without dirtying a freshly saved object. Every other name, including computed
        /// ones such as IsTaskOverdue, marks the object Dirty.
        /// </summary>
        protected void OnPropertyChanged(string Name) { if (Name != "Dirty" && Name != "IsTaskEmpty") { Dirty = true; } if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(Name)); } } // Notify specified PropertyChange

        // Constructors
        public Meta() { Initialise(); }
        /// <summary>
        /// Chaining to this() applies the defaults first, so any key missing from the JSON keeps
        /// its default value. The populating setters leave the object Dirty, and this constructor
        /// does not clear the flag.
        /// </summary>
        public Meta(JObject JsonObject) : this() { FromJson(JsonObject); }
        /// <summary>
        /// Runs Initialise before FromDocument, so fields absent from the document keep their
        /// defaults, for example an empty tag collection. The flag is left Dirty afterwards.
        /// </summary>
        public Meta(Document Document) : this() { FromDocument(Document); }

        // Reset to defaults
        protected virtual void Initialise()
        {
            // Each assignment below goes through a notifying setter and may set Dirty, which is
            // why Dirty = false must remain the last statement.
            ShortCode = null;
            CardType = CardType.Unknown;
            CardGroup = null;
			Star = new Star();
            MetaId = null;
            Created = DateTime.MinValue;
            Tags = new TrulyObservableCollection<string>();
            Notes = null;
            Rating = null;
            TaskPriority = null;
            TaskAction = null;
            TaskNote = null;
            TaskStartDate = null;
            TaskDueDate = null;
            TaskReminder = null;
            TaskCompleted = null;
            Dirty = false;
        }

        // Import from another Meta
        public void Copy(Meta From)
        {
            this.MetaId = From.MetaId;
            this.Created = From.Created;
            this.MetaId = From.MetaId;
            this.ShortCode = From.ShortCode;
            this.CardType = From.CardType;
            this.CardGroup = From.CardGroup;
			// Star and Tags are assigned by reference, so after the copy both Meta objects share
			// the same Star and tag collection instances. A tag edit through either object is then
			// seen by both.
			this.Star = From.Star;
            this.Tags = From.Tags;
            this.Tags.CollectionChanged += Tags_CollectionChanged;
            this.Notes = From.Notes;
            this.Rating = From.Rating;
            this.TaskPriority = From.TaskPriority;
            this.TaskAction = From.TaskAction;
            this.TaskNote = From.TaskNote;
            this.TaskStartDate =  From.TaskStartDate;
            this.TaskDueDate = From.TaskDueDate;
            this.TaskReminder = From.TaskReminder;        
            this.TaskCompleted = From.TaskCompleted;
            // The derived task properties have no setters of their own, so listeners are told
            // explicitly here. IsTaskOverdue and HasTaskReminder are not excluded in
            // OnPropertyChanged, so the copy ends with Dirty set.
            OnPropertyChanged("IsTaskEmpty");
            OnPropertyChanged("IsTaskOverdue");
            OnPropertyChanged("HasTaskReminder");
        }

        // Populate from JSON Object
        protected virtual void FromJson(JObject JsonObject)
        {
            ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.shortcode");
            // The enum is read back as an integer, which matches ToJson, where Json.NET's default
            // settings write the CardType enum as its numeric value.
            CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliometa.cardtype", typeof(CardType), Card.CardType.Unknown);
			CardGroup = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.groupname");
            // The star values are read from beneath the ralsaliometa object, matching the star
            // sub-object written by ToJson.
            Star = new Star(JsonObject, "ralsaliometa");
            MetaId = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.metaid");
            Created = JsonUtil.JsonDateTime(JsonObject, "ralsaliometa.created", DateTime.MinValue);
           
            Notes = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.notes");
            Rating = JsonUtil.JsonInt(JsonObject, "ralsaliometa.rating", null);
            TaskPriority = JsonUtil.JsonInt(JsonObject, "ralsaliometa.task.priority", null);
            TaskAction = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.task.title");
            TaskNote = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.task.note");
            TaskStartDate = JsonUtil.JsonDateTime(JsonObject, "ralsaliometa.task.startdate", null);
            TaskDueDate = JsonUtil.JsonDateTime(JsonObject, "ralsaliometa.task.duedate", null);
            TaskReminder = JsonUtil.JsonDateTime(JsonObject, "ralsaliometa.task.reminder", null);
            TaskCompleted = JsonUtil.JsonDateTime(JsonObject, "ralsaliometa.task.completed", null);
            // A missing tags key is allowed because StripJson removes tags when the collection is
            // empty. In that case the collection is simply reset to empty.
            string TagString = JsonUtil.JsonEmptyString(JsonObject, "ralsaliometa.tags");
            if (TagString == null)
            {
                Tags = new TrulyObservableCollection<string>();
            }
            else
            {
                Tags = DeserialiseTags(TagString);
            }
        }

        // Remove empty values from the built JSON object
        protected virtual void StripJson(JObject JsonObject)
        {
            // SelectToken returns the value token, and its Parent is the enclosing JProperty.
            // Removing the parent drops both key and value, instead of leaving a key with a null
            // value.
            if (CardGroup == null) { JsonObject.SelectToken("ralsaliometa.groupname").Parent.Remove(); }
			Star.StripJson(JsonObject, "ralsaliometa");
            if (Notes == null) { JsonObject.SelectToken("ralsaliometa.notes").Parent.Remove(); }
            if (Rating == null) { JsonObject.SelectToken("ralsaliometa.rating").Parent.Remove(); }
            if (TaskPriority == null) { JsonObject.SelectToken("ralsaliometa.task.priority").Parent.Remove(); }
            if (TaskAction == null) { JsonObject.SelectToken("ralsaliometa.task.title").Parent.Remove(); }
            if (TaskNote == null) { JsonObject.SelectToken("ralsaliometa.task.note").Parent.Remove(); }
            if (TaskStartDate == null) { JsonObject.SelectToken("ralsaliometa.task.startdate").Parent.Remove(); }
            if (TaskDueDate == null) { JsonObject.SelectToken("ralsaliometa.task.duedate").Parent.Remove(); }
            if (TaskReminder == null) { JsonObject.SelectToken("ralsaliometa.task.reminder").Parent.Remove(); }
            if (TaskCompleted == null) { JsonObject.SelectToken("ralsaliometa.task.completed").Parent.Remove(); }
            // This runs after the individual task keys have been removed. When all seven task
            // values are null, the now-empty task object itself is removed as well.
            if (TaskPriority == null && TaskAction == null && TaskNote == null && TaskStartDate == null && TaskDueDate == null && TaskReminder == null && TaskCompleted == null) { JsonObject.SelectToken("ralsaliometa.task").Parent.Remove(); }
            // An empty collection serialises to an empty string in ToJson, so this check stops
            // that empty tags entry from being stored.
            if (Tags.Count <= 0) { JsonObject.SelectToken("ralsaliometa.tags").Parent.Remove(); }
        }

        // Populate JSON Object
        public virtual string ToJson()
        {
            // An anonymous object gives the nested layout directly. Null members are still present
            // at this point and are pruned by StripJson. The version, shortcode, cardtype, star,
            // metaid and created entries are always written, along with any non-null values.
            JObject O = JObject.FromObject(new
            {
                ralsaliometa = new
				{
					version = "1.0",
                    shortcode = ShortCode,
                    cardtype = CardType,
                    groupname = CardGroup,
					star = new
					{
						id = Star.Id,
						star_id = Star.StarId,
						friendly_name = Star.FriendlyName,
					},
                    metaid = MetaId,
                    created = (Created == null) ? null : ((DateTime)Created).ToIsoString(),
                    task = new
                    {
                        priority = TaskPriority,
                        title = TaskAction,
                        note = TaskNote,
                        startdate = (TaskStartDate == null) ? null : ((DateTime)TaskStartDate).ToIsoString(),
                        duedate = (TaskDueDate == null) ? null : ((DateTime)TaskDueDate).ToIsoString(),
                        reminder = (TaskReminder == null) ? null : ((DateTime)TaskReminder).ToIsoString(),
                        completed = (TaskCompleted == null) ? null : ((DateTime)TaskCompleted).ToIsoString(),
                    },
                    tags = SerialiseTags(Tags),
                    notes = Notes,
                    rating = Rating,
                }
            });

            // Pruning must happen before serialisation, because it edits the JObject in place.
            StripJson(O);
            return JsonConvert.SerializeObject(O);
        }

		/// <summary>
		/// Wrap the meta in an Ralsalio array 
		/// </summary>
		public string ToJsonDeck()
		{
			// Doubled braces are literal braces in string.Format, giving {"ralsalio":[<meta
			// json>]}.
			return string.Format("{{\"ralsalio\":[{0}]}}", ToJson());
		}

        // Populate from Lucene.Net Document
        protected virtual void FromDocument(Document Document)
        {
            ShortCode = Document.Get("Meta.ShortCode");
            CardType = (CardType)LuceneUtil.FieldEnumString(Document.Get("CardType"), typeof(CardType), Card.CardType.Unknown);
			CardGroup = Document.Get("Meta.CardGroup");
			Star = new Star(Document);
            MetaId = Document.Get("Meta.MetaId");
            Created = LuceneUtil.FieldDateTime(Document.Get("Meta.Created"), null);
            Notes = Document.Get("Meta.Notes");
            Rating = LuceneUtil.FieldInt(Document.Get("Meta.Rating"), null);
            TaskAction = Document.Get("Meta.Task.Action");
            TaskNote = Document.Get("Meta.Task.Note");
            TaskPriority = LuceneUtil.FieldInt(Document.Get("Meta.Task.Priority"), null);
            TaskStartDate = LuceneUtil.FieldDateTime(Document.Get("Meta.Task.StartDate"), null);
            TaskDueDate = LuceneUtil.FieldDateTime(Document.Get("Meta.Task.DueDate"), null);
            TaskReminder = LuceneUtil.FieldDateTime(Document.Get("Meta.Task.Reminder"), null);
            TaskCompleted = LuceneUtil.FieldDateTime(Document.Get("Meta.Task.Completed"), null);
            string TagString = Document.Get("Meta.Tags");
            // When the field is absent, Tags keeps the empty collection created by Initialise, so
            // it is never null.
            if (TagString != null)
            {
                Tags = DeserialiseTags(TagString);
            }
        }

        // Populate Lucene.Net Document
        public virtual Document ToDocument()
		{
			// Starts from a fresh document. The overload below can append these fields to a
			// document the caller has already partly filled.
			return ToDocument(new Document());
		}

		// Populate Lucene.Net Document
        public virtual Document ToDocument(Document Document)
        {
			// Required fields
            if (ShortCode != null) { Document.Add(new Field("Meta.ShortCode", ShortCode, Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            // Identifiers and ISO dates are NOT_ANALYZED, so they are indexed as single exact
            // terms for lookups. The text fields, rating, priority and tags below are ANALYZED and
            // therefore tokenised for search.
            if (MetaId != null) { Document.Add(new Field("Meta.MetaId", MetaId, Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (Created != null) { Document.Add(new Field("Meta.Created", ((DateTime)Created).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }

			// Optional fields
            if (Notes != null) { Document.Add(new Field("Meta.Notes", Notes, Field.Store.YES, Field.Index.ANALYZED)); }
            if (Rating != null) { Document.Add(new Field("Meta.Rating", Rating.ToString(), Field.Store.YES, Field.Index.ANALYZED)); }
            if (TaskPriority != null) { Document.Add(new Field("Meta.Task.Priority", TaskPriority.ToString(), Field.Store.YES, Field.Index.ANALYZED)); }
            if (TaskAction != null) { Document.Add(new Field("Meta.Task.Action", TaskAction, Field.Store.YES, Field.Index.ANALYZED)); }
            if (TaskNote != null) { Document.Add(new Field("Meta.Task.Note", TaskNote, Field.Store.YES, Field.Index.ANALYZED)); }
            if (TaskStartDate != null) { Document.Add(new Field("Meta.Task.StartDate", ((DateTime)TaskStartDate).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (TaskDueDate != null) { Document.Add(new Field("Meta.Task.DueDate", ((DateTime)TaskDueDate).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (TaskReminder != null) { Document.Add(new Field("Meta.Task.Reminder", ((DateTime)TaskReminder).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (TaskCompleted != null) { Document.Add(new Field("Meta.Task.Completed", ((DateTime)TaskCompleted).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            // Two flag fields are written only for tasks that are not empty. IsActive is always
            // "True", and IsComplete is bool.ToString() of whether a completion time exists,
            // giving "True" or "False".
            if (!IsTaskEmpty) { Document.Add(new Field("Meta.Task.IsActive", "True", Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (!IsTaskEmpty) { Document.Add(new Field("Meta.Task.IsComplete", (TaskCompleted != null).ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }

            if (Tags.Count > 0) { Document.Add(new Field("Meta.Tags", SerialiseTags(Tags), Field.Store.YES, Field.Index.ANALYZED)); }

            return Document;
        }

        /// <summary>
        /// Clone base shortcode/groupname/cardtype
        /// </summary>
        public static Meta NewMeta(Base Base)
        {
            // The object initializer runs after the constructor. Its setters mark the object
            // Dirty, and the trailing Dirty = false clears that. Star is shared by reference with
            // Base.
            return new Meta()
            {
                ShortCode = Base.ShortCode,
                CardType = Base.CardType,
                CardGroup = Base.CardGroup,
				Star = Base.Star,
                Dirty = false,
            };
        }

		/// <summary>
		/// Read JSON metadata from SQL database
		/// </summary>
		public bool Load(RalsalioDatabase Database)
		{
			if (Database == null) { throw new ArgumentNullException("Database"); }
            // The query is keyed by ShortCode, so ShortCode must be set before calling. The using
            // block disposes the adapter on every return path.
            using (Adapter Adapter = Database.Meta(ShortCode))
            {
                // A missing reader or no matching row returns false and leaves this object
                // unchanged.
                if (Adapter.Reader == null) { return false; }
                if (Adapter.Reader.Read() == false) { return false; }

                string MetaJsonString = Adapter.Reader["Json"].ToString();
                JObject MetaJsonObject = JsonConvert.DeserializeObject(MetaJsonString) as JObject;
                // FromJson overwrites every field from the stored JSON, and then the CardType
                // column below takes precedence over the cardtype inside the JSON.
                FromJson(MetaJsonObject);

                CardType = CardType.Unknown;
                int ReadCardType;
                // If the column value does not parse as an integer, CardType stays Unknown.
                if (int.TryParse(Adapter.Reader["CardType"].ToString(), out ReadCardType))
                {
                    CardType = (CardType)Enum.ToObject(typeof(CardType), ReadCardType);
                }

                // Cleared last, because every setter above may have marked the object Dirty.
                Dirty = false;
            }
			return true;
		}



		/// <summary>
		/// Write metadata to SQL database
		/// </summary>
		public void Save(RalsalioDatabase Database)
		{
            if (Database == null) { throw new ArgumentNullException("Database"); }
            // Each save generates a new MetaId and a new Created time before MetaReplace receives
            // this object, so the stored row always carries the latest identity and timestamp.
            MetaId = Guid.NewGuid().ToString();
            Created = DateTime.Now;
            Database.MetaReplace(this);
            Dirty = false;
            // Raised after Dirty is cleared. The name is excluded from dirtying in
            // OnPropertyChanged, so task-empty bindings refresh while the object stays clean.
            OnPropertyChanged("IsTaskEmpty");
		}

		/// <summary>
		/// Delete all task information for this card
		/// </summary>
		public void TaskDelete()
		{
		    // Clearing every task field makes IsTaskEmpty true, and StripJson then removes the
		    // whole task object. Only the individual property notifications are raised here.
		    TaskPriority = null;
		    TaskStartDate = null;
		    TaskDueDate = null;
		    TaskReminder = null;
			TaskNote = null;
			TaskAction = null;
			TaskCompleted = null;
		}

		/// <summary>
		/// Mark this task as completed
		/// </summary>
		public void TaskComplete()
		{
			// Setting a completion time makes IsTaskOverdue return false. Clearing the reminder
			// makes HasTaskReminder false.
			TaskCompleted = DateTime.Now;
			TaskReminder = null;
		}

		/// <summary>
		/// Task is to be nulled if strings are empty
		/// </summary>
		public void TaskSave()
        {
            if (TaskAction == "") { TaskAction = null; }
            if (TaskNote == "") { TaskNote = null; }
            TaskCompleted = null;
        }
		
        public void TaskSnooze(TimeSpan SnoozeTime)
        {
            // The reminder is measured from now, so a 15-minute snooze makes IsTaskOverdue true 15
            // minutes and 1 second later. Clearing TaskCompleted reopens a completed task.
            TaskReminder = DateTime.Now.Add(SnoozeTime);
            TaskCompleted = null;
        }


        // Alert user this Meta is no longer clean
        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raises "Tags" even though the collection reference is unchanged, so listeners see
            // content edits as well as replacements.
            Dirty = true;
            OnPropertyChanged("Tags");
        }
    }
}
