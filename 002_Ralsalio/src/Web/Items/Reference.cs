/*
 * Holds one card reference record (short code, card version, expiry, archive flag, server and
 * client update times and an Action value) and a nested comparer that treats records as equal by
 * short code and version alone, so sets and dictionaries can match or deduplicate them whatever
 * their other fields hold.
 */
using System;
using System.Collections.Generic;

namespace Ralsalio.Web.Items {
    public class Reference {
        public string ShortCode { get; set; }
        public int CardVersion { get; set; }
        public DateTime? CardExpiry { get; set; }
        public DateTime ServerUpdated { get; set; }
        public DateTime? ClientUpdated { get; set; }
        public Boolean Archive { get; set; }
        public Action Action { get; set; }

        public Reference(
            String ShortCode
            , Int32 CardVersion
            , DateTime? CardExpiry
            , Boolean Archive
            , DateTime ServerUpdated
            ) {
            this.ShortCode = ShortCode;
            this.CardVersion = CardVersion;
            this.CardExpiry = CardExpiry;
            this.Archive = Archive;
            this.ServerUpdated = ServerUpdated;
            // New records start with Action.None, and ClientUpdated stays null until set.
            this.Action = Action.None;
        }

        public class CompareOnPrimaryKey : IEqualityComparer<Reference> {
            public Boolean Equals(Reference Left, Reference Right) {
                if (Object.ReferenceEquals(Left, Right)) {
                    return true;
                }

                // Reached only when the two differ, so a null compared with a non-null record is
                // unequal.
                if (Object.ReferenceEquals(Left, null) || Object.ReferenceEquals(Right, null)) {
                    return false;
                }

                return Left.ShortCode == Right.ShortCode
                    && Left.CardVersion == Right.CardVersion;
            }

            public int GetHashCode(Reference Reference) {
                if (Object.ReferenceEquals(Reference, null)) {
                    return 0;
                }

                // A null ShortCode hashes to 0, matching Equals, which treats two null codes as
                // equal.
                var shortCode = Reference.ShortCode == null ? 0 : Reference.ShortCode.GetHashCode();
                var cardVersion = Reference.CardVersion.GetHashCode();

                // XOR of the two hashes keeps equal keys on equal hashes, as Equals requires.
                return shortCode ^ cardVersion;

            }
        }

    }
}
