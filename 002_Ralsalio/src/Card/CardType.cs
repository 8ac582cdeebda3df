namespace Ralsalio.Card
{
    /// <summary>
    /// The kind of a card. The numbers are stored in card JSON ("ralsaliocard.type"), in the
    /// database and in scan indexes, and they are the web service's card type codes;
    /// CardTypeSequence pads them to two characters ("1#", "11", "2#"), so a sub-type of a type
    /// shares its first digit (Division and Department are Listing sub-types).
    /// </summary>
    public enum CardType
    {
        Unknown = 0,
        Listing = 1,
        Business = 2,
        Personal = 3,
        Info = 4,
        OwnerGoods = 5,
        OtherGoods = 6,
        RealEstate = 7,
        Advertisement = 8,
        Roster = 9,
        Division = 11,
        Department = 12,
        DECK = 99
    }
}
