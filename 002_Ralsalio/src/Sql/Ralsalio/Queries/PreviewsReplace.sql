-- Caches a preview; a stub and a full card of the same version are separate rows.
INSERT INTO Previews (ShortCode, CardVersion, CardType, CardGroup, Related, Ads, RalsalioId, RalsalioStarId, Json, JsonCreated, SchemaVersion, IsStub, IsOwned, Inserted, Updated)
VALUES (@ShortCode, @CardVersion, @CardType, @CardGroup, @Related, @Ads, @RalsalioId, @RalsalioStarId, @Json, @JsonCreated, @SchemaVersion, @IsStub, @IsOwned, datetime('now'), datetime('now'))
ON CONFLICT (ShortCode, CardVersion, IsStub) DO UPDATE SET
    CardType = excluded.CardType,
    CardGroup = excluded.CardGroup,
    Related = excluded.Related,
    Ads = excluded.Ads,
    RalsalioId = excluded.RalsalioId,
    RalsalioStarId = excluded.RalsalioStarId,
    Json = excluded.Json,
    JsonCreated = excluded.JsonCreated,
    SchemaVersion = excluded.SchemaVersion,
    IsOwned = excluded.IsOwned,
    Updated = excluded.Updated;
