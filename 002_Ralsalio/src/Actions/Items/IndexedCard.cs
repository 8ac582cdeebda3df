/*
 * Builds a flat snapshot of one card from either of two sources: a Lucene document, or the current
 * row of a SQL adapter reader. The snapshot holds the card's ShortCode and CardId, its audit
 * flags, epoch timestamps, and the ids and creation times of its CardEx and Meta parts. Both
 * sources fill the same fields, so an indexed entry and a database row can be compared field by
 * field. There are three levels of equality: the Equals overrides compare every field including
 * Action, CompareWithoutAction skips Action, and CompareOnPrimaryKey checks only ShortCode and
 * CardId.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using System.Data.SQLite;
using System.Data.Common;

using Ralsalio.Card;
using Ralsalio.Sql;

namespace Ralsalio.Actions.Items {
    public class IndexedCard {
        public string ShortCode { get; private set; }
        public string CardId { get; private set; }
        
        /// <summary>
        /// These flags are nullable, so under the lifted == used below a missing value equals only
        /// another missing value; null never equals false.
        /// </summary>
        public bool? FromAttachment { get; private set; }
        public bool? FromDownload { get; private set; }
        public bool? FromFileSystem { get; private set; }
        
        public bool? IsContact { get; private set; }
        public bool? IsLatest { get; private set; }
        
        /// <summary>
        /// Unlike most fields, Downloaded can be changed after construction. Because it takes part
        /// in Equals and GetHashCode, changing it while the card sits in a hashed collection leaves
        /// the card stored under its old hash.
        /// </summary>
        public int? Downloaded { get; set; }
        /// <summary>
        /// Timestamps are stored as the int epoch values that DateTimeUtil.ToEpoch returns, so both
        /// sources compare on the same numeric form.
        /// </summary>
        public int? JsonCreated { get; private set; }
        public int? UserVersion { get; private set; }
        
        public string ExId { get; private set; }
        public int? ExJsonCreated { get; private set; }
        
        public string MetaId { get; private set; }
        public int? MetaJsonCreated { get; private set; }
        
        /// <summary>
        /// Action is a settable tag. The Equals overrides and GetHashCode include it,
        /// CompareWithoutAction ignores it, and so does CompareOnPrimaryKey.
        /// </summary>
        public string Action { get; set; }
        
        /// <summary>
        /// Builds the card from a Lucene document with no Action. The other constructor overload
        /// does the same for an adapter.
        /// </summary>
        public IndexedCard( Document Document ) : this( Document, null ) { } //! @note Pass Head
        
        public IndexedCard( Document Document, string Action ) {
            FromDocument( Document );
            this.Action = Action;
        }
        
        public IndexedCard( Adapter Adapter ) : this( Adapter, null ) { } //! @note Pass Head
        
        public IndexedCard( Adapter Adapter, string Action ) {
            // An empty string becomes null, so an empty column and a NULL column both give null
            // here, just as an empty or absent Lucene field does in FromDocument. For example, ""
            // is stored as null.
            this.ShortCode = String.IsNullOrEmpty( SqlUtil.FieldString( Adapter.Reader["ShortCode"] ) ) ? null : SqlUtil.FieldString( Adapter.Reader["ShortCode"] );
            this.CardId = String.IsNullOrEmpty( SqlUtil.FieldString( Adapter.Reader["CardId"] ) ) ? null : SqlUtil.FieldString( Adapter.Reader["CardId"] );
            
            // Audit reads its flags and dates from the same current row of the adapter's reader,
            // so the reader must already be positioned on the card's row.
            Audit Audit = new Ralsalio.Card.Audit( Adapter );
            
            this.FromAttachment = Audit.FromAttachment;
            this.FromDownload = Audit.FromDownload;
            this.FromFileSystem = Audit.FromFileSystem;
            
            this.IsContact = Audit.IsContact;
            this.IsLatest = Audit.IsLatest;
            
            this.Downloaded = DateTimeUtil.ToEpoch( Audit.Downloaded );
            this.JsonCreated = DateTimeUtil.ToEpoch( Audit.JsonCreated );
            // The SQL path stamps the static current user version rather than a value read from
            // the row. The Lucene path keeps the version stored in the document, so a document
            // indexed under another version differs from the row in UserVersion.
            this.UserVersion = Ralsalio.Card.Audit.CurrentUserVersion;
            
            // ExId and MetaId keep whatever FieldString returns, without the empty-to-null step
            // applied to ShortCode and CardId.
            this.ExId = SqlUtil.FieldString( Adapter.Reader["ExId"] );
            // FieldDateTime takes null as its second argument. Its result is converted to an epoch
            // int, or to the value ToEpoch returns when there is no date.
            this.ExJsonCreated = DateTimeUtil.ToEpoch( SqlUtil.FieldDateTime( Adapter.Reader["ExJsonCreated"], null ) );
            this.MetaId = SqlUtil.FieldString( Adapter.Reader["MetaId"] );
            this.MetaJsonCreated = DateTimeUtil.ToEpoch( SqlUtil.FieldDateTime( Adapter.Reader["MetaJsonCreated"], null ) );
            
            this.Action = Action;
        } // IndexedCard()
        
        /// <summary>
        /// Fills the fields from stored Lucene fields by name. Lucene's Document.Get returns null
        /// when a field is absent.
        /// </summary>
        private void FromDocument( Document Document ) {
            this.ShortCode = String.IsNullOrEmpty( Document.Get( "ShortCode" ) ) ? null : Document.Get( "ShortCode" );
            this.CardId = String.IsNullOrEmpty( Document.Get( "CardId" ) ) ? null : Document.Get( "CardId" );
            
            Audit Audit = new Ralsalio.Card.Audit( Document );
            
            this.FromAttachment = Audit.FromAttachment;
            this.FromDownload = Audit.FromDownload;
            this.FromFileSystem = Audit.FromFileSystem;
            
            this.IsContact = Audit.IsContact;
            this.IsLatest = Audit.IsLatest;
            
            this.Downloaded = DateTimeUtil.ToEpoch( Audit.Downloaded );
            this.JsonCreated = DateTimeUtil.ToEpoch( Audit.JsonCreated );
            // The user version comes from the document's own audit data, not from the current
            // version.
            this.UserVersion = Audit.UserVersion;
            
            // The CardEx and Meta fields are read under dotted names. Their creation dates are
            // parsed from stored strings by LuceneUtil before the epoch conversion.
            this.ExId = Document.Get( "CardEx.ExId" );
            this.ExJsonCreated = DateTimeUtil.ToEpoch( LuceneUtil.FieldDateTime( Document.Get( "CardEx.Created" ), null ) );
            this.MetaId = Document.Get( "Meta.MetaId" );
            this.MetaJsonCreated = DateTimeUtil.ToEpoch( LuceneUtil.FieldDateTime( Document.Get( "Meta.Created" ), null ) );
        } // FromDocument()
        
        /// <summary>
        /// Compares all fifteen fields: strings by value through string ==, and nullable values
        /// through lifted ==, where null matches only null. The typed overload below and
        /// GetHashCode must cover the same fields to stay consistent.
        /// </summary>
        public override bool Equals( object o ) {
            if( o == null ) return false;
            
            IndexedCard Operand = o as IndexedCard;
            if( Operand == null ) return false;
            
            return
                   this.ShortCode == Operand.ShortCode
                && this.CardId == Operand.CardId
            
                && this.FromAttachment == Operand.FromAttachment
                && this.FromDownload == Operand.FromDownload
                && this.FromFileSystem == Operand.FromFileSystem
            
                && this.IsContact == Operand.IsContact
                && this.IsLatest == Operand.IsLatest
            
                && this.Downloaded == Operand.Downloaded
                && this.JsonCreated == Operand.JsonCreated
                && this.UserVersion == Operand.UserVersion
            
                && this.ExId == Operand.ExId
                && this.ExJsonCreated == Operand.ExJsonCreated
                && this.MetaId == Operand.MetaId
                && this.MetaJsonCreated == Operand.MetaJsonCreated
                
                && this.Action == Operand.Action
            ;
        } // Equals( object )
        
        /// <summary>
        /// Overload for callers that already hold an IndexedCard. It checks the same fields as
        /// Equals(object) but skips the type cast.
        /// </summary>
        public bool Equals( IndexedCard Operand ) {
            if( Operand == null ) return false;
            
            return
                   this.ShortCode == Operand.ShortCode
                && this.CardId == Operand.CardId
            
                && this.FromAttachment == Operand.FromAttachment
                && this.FromDownload == Operand.FromDownload
                && this.FromFileSystem == Operand.FromFileSystem
            
                && this.IsContact == Operand.IsContact
                && this.IsLatest == Operand.IsLatest
            
                && this.Downloaded == Operand.Downloaded
                && this.JsonCreated == Operand.JsonCreated
                && this.UserVersion == Operand.UserVersion
            
                && this.ExId == Operand.ExId
                && this.ExJsonCreated == Operand.ExJsonCreated
                && this.MetaId == Operand.MetaId
                && this.MetaJsonCreated == Operand.MetaJsonCreated
                
                && this.Action == Operand.Action
            ;
        } // Equals( IndexedCard )
        
        /// <summary>
        /// XORs one hash per field over the same fifteen fields that Equals compares. A null string
        /// contributes 0, and Nullable&lt;T&gt;.GetHashCode also gives 0 when there is no value. A
        /// card with every field null therefore hashes to 0.
        /// </summary>
        public override int GetHashCode() {
            int HashShortCode = this.ShortCode == null ? 0 : this.ShortCode.GetHashCode();
            int HashCardId = this.CardId == null ? 0 : this.CardId.GetHashCode();
            int HashFromAttachment = this.FromAttachment.GetHashCode();
            int HashFromDownload = this.FromDownload.GetHashCode();
            int HashFromFileSystem = this.FromFileSystem.GetHashCode();
            int HashIsContact = this.IsContact.GetHashCode();
            int HashIsLatest = this.IsLatest.GetHashCode();
            int HashDownloaded = this.Downloaded.GetHashCode();
            int HashJsonCreated = this.JsonCreated.GetHashCode();
            // The HasValue check gives the same 0 that Nullable<T>.GetHashCode already returns for
            // a missing value.
            int HashUserVersion = this.UserVersion.HasValue ? this.UserVersion.GetHashCode() : 0;
            int HashExId = this.ExId == null ? 0 : this.ExId.GetHashCode();
            int HashExJsonCreated = this.ExJsonCreated.GetHashCode();
            int HashMetaId = this.MetaId == null ? 0 : this.MetaId.GetHashCode();
            int HashMetaJsonCreated = this.MetaJsonCreated.GetHashCode();
            int HashAction = this.Action == null ? 0 : this.Action.GetHashCode();
            return HashShortCode ^ HashCardId ^ HashFromAttachment ^ HashFromDownload ^ HashFromFileSystem ^ HashIsContact ^ HashIsLatest ^ HashDownloaded ^ HashJsonCreated ^ HashUserVersion ^ HashExId ^ HashExJsonCreated ^ HashMetaId ^ HashMetaJsonCreated ^ HashAction;
        } // GetHashCode()
        
        /// <summary>
        /// Treats two cards as the same card when ShortCode and CardId match, whatever their flags,
        /// dates or Action. This lets an index entry and a database row for one card be paired in
        /// set or dictionary operations.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<IndexedCard> {
            public bool Equals( IndexedCard Left, IndexedCard Right ) { //! @note Part of IEqualityComparer
                // This also covers both arguments being null, which counts as equal.
                if( ReferenceEquals( Left, Right ) ) { // Same reference pointer
                    return true;
                }
        
                if( ReferenceEquals( Left, null ) || ReferenceEquals( Right, null ) ) {
                    return false;
                }
        
                return
                       Left.ShortCode == Right.ShortCode
                    && Left.CardId == Right.CardId;
            }
        
            /// <summary>
            /// Hashes only the two key fields, so cards that this comparer calls equal always hash
            /// alike.
            /// </summary>
            public int GetHashCode( IndexedCard IndexedCard ) {
                if( ReferenceEquals( IndexedCard, null ) ) {
                    return 0;
                }
        
                int HashShortCode = IndexedCard.ShortCode == null ? 0 : IndexedCard.ShortCode.GetHashCode();
                int HashCardId = IndexedCard.CardId == null ? 0 : IndexedCard.CardId.GetHashCode();
                return HashShortCode ^ HashCardId;
            }
        } // CompareOnPrimaryKey{}
        
        /// <summary>
        /// Compares every field except Action, so a card already tagged with an action still
        /// matches an untagged snapshot of the same data.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<IndexedCard> {
            public bool Equals( IndexedCard Left, IndexedCard Right ) {
                if( ReferenceEquals( Left, Right ) ) { // Same reference pointer
                    return true;
                }
                
                if( ReferenceEquals( Left, null ) || ReferenceEquals( Right, null ) ) {
                    return false;
                }
                
                return
                       Left.ShortCode == Right.ShortCode
                    && Left.CardId == Right.CardId
                
                    && Left.FromAttachment == Right.FromAttachment
                    && Left.FromDownload == Right.FromDownload
                    && Left.FromFileSystem == Right.FromFileSystem
                
                    && Left.IsContact == Right.IsContact
                    && Left.IsLatest == Right.IsLatest
                
                    && Left.Downloaded == Right.Downloaded
                    && Left.JsonCreated == Right.JsonCreated
                    && Left.UserVersion == Right.UserVersion
                
                    && Left.ExId == Right.ExId
                    && Left.ExJsonCreated == Right.ExJsonCreated
                    && Left.MetaId == Right.MetaId
                    && Left.MetaJsonCreated == Right.MetaJsonCreated
                ;
            } // Equals( IndexedCard, IndexedCard )
            
            /// <summary>
            /// Hashes the same fourteen fields that this comparer's Equals checks, leaving out
            /// Action.
            /// </summary>
            public int GetHashCode( IndexedCard IndexedCard ) {
                if( ReferenceEquals( IndexedCard, null ) ) {
                    return 0;
                }
                
                int HashShortCode = IndexedCard.ShortCode == null ? 0 : IndexedCard.ShortCode.GetHashCode();
                int HashCardId = IndexedCard.CardId == null ? 0 : IndexedCard.CardId.GetHashCode();
                int HashFromAttachment = IndexedCard.FromAttachment.GetHashCode();
                int HashFromDownload = IndexedCard.FromDownload.GetHashCode();
                int HashFromFileSystem = IndexedCard.FromFileSystem.GetHashCode();
                int HashIsContact = IndexedCard.IsContact.GetHashCode();
                int HashIsLatest = IndexedCard.IsLatest.GetHashCode();
                int HashDownloaded = IndexedCard.Downloaded.GetHashCode();
                int HashJsonCreated = IndexedCard.JsonCreated.GetHashCode();
                int HashUserVersion = IndexedCard.UserVersion.HasValue ? IndexedCard.UserVersion.GetHashCode() : 0;
                int HashExId = IndexedCard.ExId == null ? 0 : IndexedCard.ExId.GetHashCode();
                int HashExJsonCreated = IndexedCard.ExJsonCreated.GetHashCode();
                int HashMetaId = IndexedCard.MetaId == null ? 0 : IndexedCard.MetaId.GetHashCode();
                int HashMetaJsonCreated = IndexedCard.MetaJsonCreated.GetHashCode();
                return HashShortCode ^ HashCardId ^ HashFromAttachment ^ HashFromDownload ^ HashFromFileSystem ^ HashIsContact ^ HashIsLatest ^ HashDownloaded ^ HashJsonCreated ^ HashUserVersion ^ HashExId ^ HashExJsonCreated ^ HashMetaId ^ HashMetaJsonCreated;
            } // GetHashCode( IndexedCard )
        } // CompareWithoutAction{}
    } // IndexedCard{}
} // Namespace
