-- Catalogues a card found in a source again; a card already catalogued keeps its Inserted time.
INSERT INTO Scanned (Source, Reference, ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, SourceInserted, SourceUpdated, Inserted, Updated)
VALUES (@Source, @Reference, @ShortCode, @CardId, @CardVersion, @CardType, @CardGroup, @Related, @Ads, @RalsalioId, @RalsalioStarId, @Json, @JsonCreated, @SchemaVersion, @IsStub, @IsOwned, @SourceInserted, @SourceUpdated, datetime('now'), datetime('now'))
ON CONFLICT (Source, Reference, ShortCode, CardId) DO UPDATE SET
    CardVersion = excluded.CardVersion,
    CardType = excluded.CardType,
    CardGroup = excluded.CardGroup,
    Related = excluded.Related,
    Ads = excluded.Ads,
    RalsalioId = excluded.RalsalioId,
    RalsalioStarId = excluded.RalsalioStarId,
    Json = excluded.Json,
    JsonCreated = excluded.JsonCreated,
    SchemaVersion = excluded.SchemaVersion,
    IsStub = excluded.IsStub,
    IsOwned = excluded.IsOwned,
    SourceInserted = excluded.SourceInserted,
    SourceUpdated = excluded.SourceUpdated,
    Updated = excluded.Updated;
