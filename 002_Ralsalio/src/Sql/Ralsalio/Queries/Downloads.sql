-- Every downloaded card version, the newest version of each short code first.
SELECT ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated
FROM Downloads
ORDER BY ShortCode, CardVersion DESC;
