-- Stores the meta data of a card that has none.
INSERT INTO Meta (ShortCode, CardType, CardGroup, MetaId, RalsalioId, RalsalioStarId, Json, Created)
VALUES (@ShortCode, @CardType, @CardGroup, @MetaId, @RalsalioId, @RalsalioStarId, @Json, @Created);
