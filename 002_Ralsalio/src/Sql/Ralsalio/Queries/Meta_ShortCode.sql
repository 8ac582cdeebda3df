-- The meta data of one card.
SELECT ShortCode, CardType, CardGroup, MetaId, RalsalioId, RalsalioStarId, Json, Created
FROM Meta
WHERE ShortCode = @ShortCode;
