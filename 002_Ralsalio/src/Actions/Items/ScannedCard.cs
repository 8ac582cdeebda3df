/*
 * Holds one card found by a scan: where it was found (Source and Reference), its ShortCode and
 * CardId, its JsonCreated epoch and user version, and a settable Action tag. All values are stored
 * exactly as passed in. Three levels of equality apply: the Equals overrides compare all seven
 * fields, CompareWithoutAction compares all but Action, and CompareOnPrimaryKey compares Source,
 * Reference, ShortCode and CardId. Because the key includes Source and Reference, one card found
 * at two references gives two distinct keys.
 */
using System;
using System.Collections.Generic;

using Ralsalio.Card;

namespace Ralsalio.Actions.Items {
    public class ScannedCard {
        public string Source { get; private set; }
        public string Reference { get; private set; }
        
        /// <summary>
        /// No empty-to-null step is applied here, so "" and null are different values under every
        /// equality in this class.
        /// </summary>
        public string ShortCode { get; private set; }
        public string CardId { get; private set; }
        
        public int? JsonCreated { get; private set; }
        public int? UserVersion { get; private set; }
        
        /// <summary>
        /// Action is the only property that can change after construction. Because it feeds Equals
        /// and GetHashCode, changing it moves the card to a different hash.
        /// </summary>
        public string Action { get; set; }
        
        /// <summary>
        /// Convenience constructor that leaves Action null.
        /// </summary>
        public ScannedCard( string Source, string Reference, string ShortCode, string CardId, int? JsonCreated, int? UserVersion ) :
            this( Source, Reference, ShortCode, CardId, JsonCreated, UserVersion, null ) { } //! @note Head
        
        public ScannedCard( string Source, string Reference, string ShortCode, string CardId, int? JsonCreated, int? UserVersion, string Action ) {
            this.Source = Source;
            this.Reference = Reference;
            
            this.ShortCode = ShortCode;
            this.CardId = CardId;
            
            this.JsonCreated = JsonCreated;
            this.UserVersion = UserVersion;
            
            this.Action = Action;
        } // ScannedCard()
        
        /// <summary>
        /// Compares all seven fields, including Action. Nullable ints compare with lifted ==, so
        /// null equals only null.
        /// </summary>
        public override bool Equals( object o ) {
            if( o == null ) {
                return false;
            }
            
            ScannedCard Operand = o as ScannedCard;
            if( Operand == null ) {
                return false;
            }
            
            return
                   this.Source == Operand.Source
                && this.Reference == Operand.Reference
                && this.ShortCode == Operand.ShortCode
                && this.CardId == Operand.CardId
                && this.JsonCreated == Operand.JsonCreated
                && this.UserVersion == Operand.UserVersion
                && this.Action == Operand.Action;
        } // Equals( object )
        
        /// <summary>
        /// Typed overload with the same field list as Equals(object), without the cast.
        /// </summary>
        public bool Equals( ScannedCard Operand ) {
            if( Operand == null ) {
                return false;
            }
            
            return
                   this.Source == Operand.Source
                && this.Reference == Operand.Reference
                && this.ShortCode == Operand.ShortCode
                && this.CardId == Operand.CardId
                && this.JsonCreated == Operand.JsonCreated
                && this.UserVersion == Operand.UserVersion
                && this.Action == Operand.Action;
        } // Equals( ScannedCard )
        
        /// <summary>
        /// XOR of the seven field hashes. A null string and a missing nullable int each contribute
        /// 0, so a card with every field null hashes to 0.
        /// </summary>
        public override int GetHashCode() {
            int HashCode;
            HashCode  = this.Source == null ? 0 : this.Source.GetHashCode();
            HashCode ^= this.Reference == null ? 0 : this.Reference.GetHashCode();
            HashCode ^= this.ShortCode == null ? 0 : this.ShortCode.GetHashCode();
            HashCode ^= this.CardId == null ? 0 : this.CardId.GetHashCode();
            HashCode ^= this.JsonCreated.GetHashCode();
            HashCode ^= this.UserVersion.GetHashCode();
            HashCode ^= this.Action == null ? 0 : this.Action.GetHashCode();
            return HashCode;
        } // GetHashCode()
        
        /// <summary>
        /// The key is Source, Reference, ShortCode and CardId. The same card found at two
        /// references therefore counts as two entries, and JsonCreated, UserVersion and Action do
        /// not affect a match.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<ScannedCard> {
            public bool Equals( ScannedCard Left, ScannedCard Right ) { //! @note Part of IEqualityComparer
                // Two null arguments also end here and count as equal.
                if( ReferenceEquals( Left, Right ) ) { // Same reference pointer
                    return true;
                }
                
                if( ReferenceEquals( Left, null ) || ReferenceEquals( Right, null ) ) {
                    return false;
                }
                
                return
                       Left.Source == Right.Source
                    && Left.Reference == Right.Reference
                    && Left.ShortCode == Right.ShortCode
                    && Left.CardId == Right.CardId;
            } // Equals( ScannedCard, ScannedCard )
            
            /// <summary>
            /// Hashes only the four key fields, matching this comparer's Equals.
            /// </summary>
            public int GetHashCode( ScannedCard ScannedCard ) {
                if( ReferenceEquals( ScannedCard, null ) ) {
                    return 0;
                }
                
                int HashSource = ScannedCard.Source == null ? 0 : ScannedCard.Source.GetHashCode();
                int HashReference = ScannedCard.Reference == null ? 0 : ScannedCard.Reference.GetHashCode();
                int HashShortCode = ScannedCard.ShortCode == null ? 0 : ScannedCard.ShortCode.GetHashCode();
                int HashCardId = ScannedCard.CardId == null ? 0 : ScannedCard.CardId.GetHashCode();
                return HashSource ^ HashReference ^ HashShortCode ^ HashCardId;
            } // GetHashCode( ScannedCard )
        } // CompareOnPrimaryKey{}
        
        /// <summary>
        /// Compares everything except Action, so a scanned card tagged with an action still matches
        /// the same scan without one.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<ScannedCard> {
            public bool Equals( ScannedCard Left, ScannedCard Right ) {
                if( ReferenceEquals( Left, Right ) ) { // Same reference pointer
                    return true;
                }
                
                if( ReferenceEquals( Left, null ) || ReferenceEquals( Right, null ) ) {
                    return false;
                }
                
                return
                       Left.Source == Right.Source
                    && Left.Reference == Right.Reference
                    && Left.ShortCode == Right.ShortCode
                    && Left.CardId == Right.CardId
                    && Left.JsonCreated == Right.JsonCreated
                    && Left.UserVersion == Right.UserVersion;
            } // Equals( ScannedCard, ScannedCard )
            
            /// <summary>
            /// Hashes the six fields this comparer's Equals checks, without Action.
            /// </summary>
            public int GetHashCode( ScannedCard ScannedCard ) {
                if( ReferenceEquals( ScannedCard, null ) ) {
                    return 0;
                }
                
                int HashSource = ScannedCard.Source == null ? 0 : ScannedCard.Source.GetHashCode();
                int HashReference = ScannedCard.Reference == null ? 0 : ScannedCard.Reference.GetHashCode();
                int HashShortCode = ScannedCard.ShortCode == null ? 0 : ScannedCard.ShortCode.GetHashCode();
                int HashCardId = ScannedCard.CardId == null ? 0 : ScannedCard.CardId.GetHashCode();
                int HashJsonCreated = ScannedCard.JsonCreated.GetHashCode();
                int HashUserVersion = ScannedCard.UserVersion.GetHashCode();
                return HashSource ^ HashReference ^ HashShortCode ^ HashCardId ^ HashJsonCreated ^ HashUserVersion;
            } // GetHashCode( ScannedCard )
        } // CompareWithoutAction{}
    } // ScannedCard{}
} // Namespace
