/*
 * Download is a record for one card download with three ways to compare it. The default Equals and
 * GetHashCode use ShortCode, CardId, JsonCreated, UserVersion and Action. CompareOnPrimaryKey
 * narrows this to ShortCode and CardId, and CompareWithoutAction uses those two plus JsonCreated
 * and UserVersion. CardVersion, Id and StarId are stored but take part in no comparison, so two
 * Downloads that differ only in these fields are always equal.
 */
using Ralsalio;
using Lucene.Net.Documents;
using System;
using System.Collections.Generic;

namespace Ralsalio.Actions.Items
{
    /// <remarks>
    /// Item for iterator-based (IE) operations on Downloads.
    /// </remarks>
    public class Download
    {
        /// <summary>
        /// The four identity fields have private setters, so they can change only in a constructor,
        /// and their hashes stay stable while a Download sits in a hash-based set.
        /// </summary>
        public string ShortCode { get; private set; }
        public string CardId { get; private set; }
        public int? JsonCreated { get; private set; }
        public int? UserVersion { get; private set; }

        /// <summary>
        /// Action can be set publicly but is part of the default Equals and GetHashCode, so
        /// changing it on a Download already in a HashSet that uses the default comparer changes
        /// its hash under the set.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// CardVersion can be set freely because no comparison or hash reads it.
        /// </summary>
        public int CardVersion { get; set; }
        /// <summary>
        /// No constructor assigns Id or StarId, so they stay null until a caller sets them.
        /// </summary>
        public string Id { get; set; }
        public string StarId { get; set; }

        public Download(string ShortCode, int CardVersion, string CardId, int? JsonCreated, int? UserVersion)
            : this(ShortCode, CardVersion, CardId, JsonCreated, UserVersion, null)
        {            
        }

        /// <summary>
        /// Key and version only, for image bookkeeping; JsonCreated, UserVersion and Action stay null.
        /// </summary>
        public Download(string ShortCode, int CardVersion, string CardId)
            : this(ShortCode, CardVersion, CardId, null, null, null)
        {
        }

        /// <summary>
        /// Every other constructor chains here and passes null for the values it lacks.
        /// </summary>
        public Download(string ShortCode, int CardVersion, string CardId, int? JsonCreated, int? UserVersion, string Action)
        {
            this.ShortCode = ShortCode;
            this.CardId = CardId;
            this.JsonCreated = JsonCreated;
            this.UserVersion = UserVersion;
            this.Action = Action;
            this.CardVersion = CardVersion;
        }

#region Equality
        /// <summary>
        /// A null argument, or one that is not a Download, gives false. String == compares by
        /// ordinal value, and int? == is true when both sides are null.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            Download other = o as Download;

            if (other == null)
                return false;

            if (ShortCode == other.ShortCode &&
                CardId == other.CardId &&                
                JsonCreated == other.JsonCreated &&
                UserVersion == other.UserVersion &&
                Action == other.Action)
                return true;

            return false;
        }

        /// <summary>
        /// This typed overload is picked when the argument's static type is Download, and it tests
        /// the same five fields as the object overload.
        /// </summary>
        public bool Equals(Download Operand)
        {
            if (Operand == null)
                return false;

            if (ShortCode == Operand.ShortCode &&
                CardId == Operand.CardId &&                
                JsonCreated == Operand.JsonCreated &&
                UserVersion == Operand.UserVersion &&
                Action == Operand.Action)
                return true;

            return false;
        }

        /// <summary>
        /// Each field hash is XORed in. A null string or a null int? adds 0, so two Downloads with
        /// equal fields always hash equal. Example: when ShortCode and CardId hold the same string,
        /// their two hashes cancel out to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashShortCode = ShortCode == null ? 0 : ShortCode.GetHashCode();
            int hashCardId = CardId == null ? 0 : CardId.GetHashCode();
            int hashJsonCreated = JsonCreated.GetHashCode();
            int hashUserVersion = UserVersion.GetHashCode();
            int hashAction = Action == null ? 0 : Action.GetHashCode();

            return hashShortCode ^
                hashCardId ^
                hashJsonCreated ^
                hashUserVersion ^
                hashAction;
        }

        /// <summary>
        /// Considers two Downloads equal when their ShortCode and CardId match.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<Download>
        {
            public bool Equals(Download Left, Download Right)
            {
                // This also returns true when both arguments are null.
                if (ReferenceEquals(Left, Right))
                    return true;

                if (ReferenceEquals(Left, null) || ReferenceEquals(Right, null))
                    return false;

                if (Left.ShortCode == Right.ShortCode &&
                    Left.CardId == Right.CardId)
                    return true;

                return false;
            }

            /// <summary>
            /// A null Download hashes to 0, matching Equals, which treats two nulls as equal.
            /// </summary>
            public int GetHashCode(Download Download)
            {
                if (ReferenceEquals(Download, null))
                    return 0;

                int hashShortCode = Download.ShortCode == null ? 0 : Download.ShortCode.GetHashCode();
                int hashCardId = Download.CardId == null ? 0 : Download.CardId.GetHashCode();

                return hashShortCode ^ hashCardId;
            }
        }

        /// <summary>
        /// Action is ignored here, so two Downloads that match on the other four fields are equal
        /// even when their Actions differ.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<Download>
        {
            public bool Equals(Download Left, Download Right)
            {
                if (ReferenceEquals(Left, Right))
                    return true;

                if (ReferenceEquals(Left, null) || ReferenceEquals(Right, null))
                    return false;

                if (Left.ShortCode == Right.ShortCode &&
                    Left.CardId == Right.CardId &&
                    Left.JsonCreated == Right.JsonCreated &&
                    Left.UserVersion == Right.UserVersion)
                    return true;

                return false;
            }

            /// <summary>
            /// This hashes the same four fields that this comparer's Equals compares, so items it
            /// finds equal always get the same hash.
            /// </summary>
            public int GetHashCode(Download Download)
            {
                if (ReferenceEquals(Download, null))
                    return 0;

                int hashShortCode = Download.ShortCode == null ? 0 : Download.ShortCode.GetHashCode();
                int hashCardId = Download.CardId == null ? 0 : Download.CardId.GetHashCode();
                int hashJsonCreated = Download.JsonCreated.GetHashCode();
                int hashUserVersion = Download.UserVersion.GetHashCode();

                return hashShortCode ^
                    hashCardId ^
                    hashJsonCreated ^
                    hashUserVersion;
            }
        }
#endregion
    }
}
