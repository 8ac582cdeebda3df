-- The cached previews of one short code, the newest version first and, within a version, the full
-- card before the stub.
SELECT ShortCode, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated
FROM Previews
WHERE ShortCode = @ShortCode
ORDER BY CardVersion DESC, IsStub;
