-- One downloaded card version.
SELECT ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated
FROM Downloads
WHERE ShortCode = @ShortCode AND CardId = @CardId;
