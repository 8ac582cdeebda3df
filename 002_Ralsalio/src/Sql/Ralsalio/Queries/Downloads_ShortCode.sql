-- The downloaded versions of one short code, the newest first.
SELECT ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated
FROM Downloads
WHERE ShortCode = @ShortCode
ORDER BY CardVersion DESC;
