-- The cards that match a full-text phrase over short code and card id, e.g.
-- ShortCode:AB12 (every card of AB12) or ShortCode:AB12 "CardId:X9" (that one card).
SELECT Cards.ShortCode, Cards.CardId, Cards.CardVersion, Cards.CardType, Cards.CardJson, Cards.SchemaVersion, Cards.FromFileSystem, Cards.FromDownload, Cards.FromAttachment, Cards.IsContact, Cards.IsLatest, Cards.Built, Cards.Downloaded, Cards.LastDownloadAction, Cards.ExId, Cards.ExJson, Cards.ExJsonCreated, Cards.MetaId, Cards.MetaJson, Cards.MetaJsonCreated
FROM CardsSearch
JOIN Cards ON Cards.Id = CardsSearch.rowid
WHERE CardsSearch MATCH @Phrase
ORDER BY Cards.ShortCode, Cards.CardVersion DESC, Cards.CardId;
