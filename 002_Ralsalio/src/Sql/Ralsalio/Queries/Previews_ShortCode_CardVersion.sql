-- The cached preview of one card version, the full card before the stub.
SELECT ShortCode, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated
FROM Previews
WHERE ShortCode = @ShortCode AND CardVersion = @CardVersion
ORDER BY IsStub;
