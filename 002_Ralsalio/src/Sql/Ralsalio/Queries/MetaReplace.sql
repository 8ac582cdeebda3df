-- Stores the meta data of a card, replacing what it had.
INSERT OR REPLACE INTO Meta (ShortCode, CardType, CardGroup, MetaId, RalsalioId, RalsalioStarId, Json, Created)
VALUES (@ShortCode, @CardType, @CardGroup, @MetaId, @RalsalioId, @RalsalioStarId, @Json, @Created);
