/*
 * Optional running costs and services of a listing: whole-number water costs and rates, broadband
 * and pay TV flags with free-text types, and a pet restriction flag.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class OtherData
    {
        public int? WaterCosts { get; set; }
        public int? Rates { get; set; }
        public bool? Broadband { get; set; }
        public string BroadbandType { get; set; }
        public bool? PayTv { get; set; }
        public string PayTvType { get; set; }
        public bool? PetRestrictions { get; set; }
    }
}
