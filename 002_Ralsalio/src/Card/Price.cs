/*
 * Holds a listing's currency and under-contract flag, plus one optional detail block each for
 * sale, rent and auction. Each block keeps its own price or price range and its own dates. Nothing
 * ties which blocks are set to the listing's sale status.
 */
using System;

namespace Ralsalio.Card
{
    public class Price
    {
        public string Currency { get; set; }
        public bool? UnderContract { get; set; }

        /// <summary>
        /// This nested SaleType class is separate from the SaleType enum that Property switches on.
        /// </summary>
        public class SaleType
        {
            public int? Price { get; set; }
            public int? PriceRangeLow { get; set; }
            public int? PriceRangeHigh { get; set; }
            public DateTime? OpenHouseDate { get; set; }
            public int? OpenHouseDuration { get; set; }
        }

        public class RentType
        {
            public int? Bond { get; set; }
            public int? Price { get; set; }
            public string PriceTimeLength { get; set; }
            public int? LeaseTerm { get; set; }
            public string LeaseTermTimeLength { get; set; }
            public int? PriceRangeLow { get; set; }
            public int? PriceRangeHigh { get; set; }

            public DateTime? OpenHouseDate { get; set; }
            public int? OpenHouseDuration { get; set; }
        }

        public class AuctionType
        {
            public int? ReservePrice { get; set; }
            public int? PriceRangeLow { get; set; }
            public int? PriceRangeHigh { get; set; }
            public DateTime? AuctionDate { get; set; }
        }

        public SaleType Sale { get; set; }
        public RentType Rent { get; set; }
        public AuctionType Auction { get; set; }

    }
}
