-- Catalogues a card found in a source.
INSERT INTO Scanned (Source, Reference, ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, SourceInserted, SourceUpdated, Inserted, Updated)
VALUES (@Source, @Reference, @ShortCode, @CardId, @CardVersion, @CardType, @CardGroup, @Related, @Ads, @RalsalioId, @RalsalioStarId, @Json, @JsonCreated, @SchemaVersion, @IsStub, @IsOwned, @SourceInserted, @SourceUpdated, datetime('now'), NULL);
