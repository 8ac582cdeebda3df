-- Stores a downloaded card version; downloading the same version again keeps its first Inserted time.
INSERT INTO Downloads (ShortCode, CardId, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated)
VALUES (@ShortCode, @CardId, @CardVersion, @CardType, @CardGroup, @Related, @Ads, @RalsalioId, @RalsalioStarId, @Json, @JsonCreated, @SchemaVersion, @IsStub, @IsOwned, datetime('now'), datetime('now'))
ON CONFLICT (ShortCode, CardId) DO UPDATE SET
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
    Updated = excluded.Updated;
