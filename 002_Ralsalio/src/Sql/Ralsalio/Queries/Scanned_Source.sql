-- The catalogued cards of one source.
SELECT Source, Reference, ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, SourceInserted, SourceUpdated, Inserted, Updated
FROM Scanned
WHERE Source = @Source
ORDER BY Reference, ShortCode, CardId;
