-- The meta data of every card.
SELECT ShortCode, CardType, CardGroup, MetaId, RalsalioId, RalsalioStarId, Json, Created
FROM Meta
ORDER BY ShortCode;
