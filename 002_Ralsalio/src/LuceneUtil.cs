/*
 * Maps card data to and from flat Lucene Document fields. The Field* helpers parse single values
 * from stored text and return the caller's default for null, empty or whitespace input.
 * ListToFields flattens a list into a "{name}Count" field plus one field per item and property,
 * named "{name}{index}{Property}". DocumentList rebuilds the list by reading the count and the
 * same names back, so both sides must agree on FieldName and on the property suffixes.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Version = Lucene.Net.Util.Version;
using Ralsalio.Card.Items;
using NLog;
using Microsoft.Shell;
using System.ServiceModel.Channels;
using System.Runtime.Remoting;
using System.ServiceModel;
using Newtonsoft.Json;
namespace Ralsalio
{
    static class LuceneUtil
    {
        public static bool? FieldBoolean(string Field, bool? DefaultValue = null)
        {
            bool? FieldBoolean = DefaultValue;
            bool Bool;
            // Follows the same rules as JsonUtil.JsonBoolean: "1" and "0" first, then
            // bool.TryParse. Blank input or unrecognized text such as "yes" keeps DefaultValue.
            if (!string.IsNullOrWhiteSpace(Field)) {
                switch (Field) {
                    case "1":
                        FieldBoolean = true;
                        break;
                    case "0":
                        FieldBoolean = false;
                        break;
                    default:
                        if (bool.TryParse(Field, out Bool)) {
                            FieldBoolean = Bool;
                        }
                        break;
                }
            }
            return FieldBoolean;
        }
        public static int? FieldInt(string Field, int? DefaultValue = null)
        {
            int? FieldInt = DefaultValue;
            int Int;
            // Parses an integer in the current culture: "12" gives 12, while "1.5" or blank text
            // keeps DefaultValue.
            if (!string.IsNullOrWhiteSpace(Field) && int.TryParse(Field, out Int))
                FieldInt = Int;
            return FieldInt;
        }
        public static DateTime? FieldDateTime(string Field, DateTime? DefaultValue = null)
        {
            DateTime? FieldDateTime = DefaultValue;
            DateTime Date;
            // Parses in the current culture, so text written under one culture may parse
            // differently under another, or fail and keep DefaultValue.
            if (!string.IsNullOrWhiteSpace(Field) && DateTime.TryParse(Field, out Date))
                FieldDateTime = Date;
            return FieldDateTime;
        }
        public static Enum FieldEnumString(string Field, Type EnumType, Enum DefaultValue = null)
        {
            Enum EnumValue = DefaultValue;
            if (!string.IsNullOrWhiteSpace(Field)) {
                // The parse ignores case but throws ArgumentException for an unknown name; only
                // blank input keeps DefaultValue.
                EnumValue = Enum.Parse(EnumType, Field, true) as Enum;
            }
            return EnumValue;
        }
        /**
         * Document.Get 获取列表数据
         */
        public static void DocumentList(this Document Document, IList<History> List, string FieldName)
        {
            int Count = 0;
            // A missing or non-numeric count leaves Count at 0, so nothing is added. With
            // FieldName "history" and a count of 2, items are read from
            // history0Description/From/To and then history1Description/From/To.
            int.TryParse(Document.Get(string.Format("{0}Count", FieldName)), out Count);
            for (int I = 0; I < Count; I++) {
                List.Add(
                    new History(
                        Document.Get(string.Format("{0}{1}Description", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}From", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}To", FieldName, I.ToString()))
                    )
                );
            }
        }
        public static void DocumentList(this Document Document, IList<CardImage> List, string FieldName)
        {
            int Count = 0;
            // Uses the same count rule; the per-item names must match the suffixes that
            // ListToFields writes for CardImage.
            int.TryParse(Document.Get(string.Format("{0}Count", FieldName)), out Count);
            for (int I = 0; I < Count; I++) {
                // An empty or missing Orientation field falls back to Landscape. Otherwise the
                // name written by Orientation.ToString is parsed back case-sensitively, and an
                // unknown name throws.
                List.Add(
                    new CardImage(
                        Document.Get(string.Format("{0}{1}Source", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}Related", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}Ad", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}Title", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}Description", FieldName, I.ToString())),
                        Document.Get(string.Format("{0}{1}ProductLink", FieldName, I.ToString())),
                        (string.IsNullOrEmpty(Document.Get(string.Format("{0}{1}Orientation", FieldName, I.ToString())))) ?
                            Orientation.Landscape : (Orientation)Enum.Parse(typeof(Orientation), Document.Get(string.Format("{0}{1}Orientation", FieldName, I.ToString()))),
                        Document.Get(string.Format("{0}{1}Checksum", FieldName, I.ToString()))
                    )
                );
            }
        }
        public static void DocumentList(this Document Document, IList<string> List, string FieldName)
        {
            int Count = 0;
            int.TryParse(Document.Get(string.Format("{0}Count", FieldName)), out Count);
            // Plain strings use "{name}{index}" with no suffix, for example tags0 and tags1.
            for (int I = 0; I < Count; I++) {
                List.Add(Document.Get(string.Format("{0}{1}", FieldName, I.ToString())));
            }
        }
        public static void DocumentList(this Document Document, IList<Card.Base> List, string FieldName)
        {
            int Count = 0;
            int.TryParse(Document.Get(string.Format("{0}Count", FieldName)), out Count);
            for (int I = 0; I < Count; I++) {
                // Each field holds a card's JSON text as written by ToJson, and
                // Card.Base.JsonToCard turns it back into a card.
                List.Add(Ralsalio.Card.Base.JsonToCard(Document.Get(string.Format("{0}{1}", FieldName, I.ToString()))));
            }
        }
        /**
         * List 转换为 Fields
         */
        public static void ListToFields(this Document Document, IList<History> List, string FieldName, Field.Store Store, Field.Index Index)
        {
            // Writes the count first, then the fields for each item, all with the same Store and
            // Index flags. DocumentList depends on these exact names.
            Document.Add(new Field(string.Format("{0}Count", FieldName), List.Count.ToString(), Store, Index));
            for (int I = 0; I < List.Count; I++) {
                Document.Add(new Field(string.Format("{0}{1}Description", FieldName, I.ToString()), List [I].Description, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}From", FieldName, I.ToString()), List [I].From, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}To", FieldName, I.ToString()), List [I].To, Store, Index));
            }
        }
        public static void ListToFields(this Document Document, IList<CardImage> List, string FieldName, Field.Store Store, Field.Index Index)
        {
            Document.Add(new Field(string.Format("{0}Count", FieldName), List.Count.ToString(), Store, Index));
            for (int I = 0; I < List.Count; I++) {
                Document.Add(new Field(string.Format("{0}{1}Source", FieldName, I.ToString()), List [I].Source, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}Related", FieldName, I.ToString()), List [I].Related, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}Ad", FieldName, I.ToString()), List [I].Ad, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}Title", FieldName, I.ToString()), List [I].Title, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}Description", FieldName, I.ToString()), List [I].Description, Store, Index));
                Document.Add(new Field(string.Format("{0}{1}ProductLink", FieldName, I.ToString()), List [I].ProductLink, Store, Index));
                // Orientation is stored by name, for example "Landscape", which is the form
                // DocumentList parses back.
                Document.Add(new Field(string.Format("{0}{1}Orientation", FieldName, I.ToString()), List [I].Orientation.ToString(), Store, Index));
                Document.Add(new Field(string.Format("{0}{1}Checksum", FieldName, I.ToString()), List [I].Checksum, Store, Index));
            }
        }
        public static void ListToFields(this Document Document, IList<string> List, string FieldName, Field.Store Store, Field.Index Index)
        {
            Document.Add(new Field(string.Format("{0}Count", FieldName), List.Count.ToString(), Store, Index));
            for (int I = 0; I < List.Count; I++) {
                // Null items are written as "", so they come back from DocumentList as empty
                // strings, not null.
                Document.Add(new Field(string.Format("{0}{1}", FieldName, I.ToString()), List [I] == null ? "" : List [I], Store, Index));
            }
        }
        public static void ListToFields(this Document Document, IList<Card.Base> List, string FieldName, Field.Store Store, Field.Index Index)
        {
            Document.Add(new Field(string.Format("{0}Count", FieldName), List.Count.ToString(), Store, Index));
            for (int I = 0; I < List.Count; I++) {
                // Each card is stored as its ToJson text; DocumentList reverses this with
                // JsonToCard.
                Document.Add(new Field(string.Format("{0}{1}", FieldName, I.ToString()), List [I].ToJson(), Store, Index));
            }
        }
    }
}
