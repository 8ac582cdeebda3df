-- Stores the extended state of a card version, replacing the one it had.
INSERT OR REPLACE INTO CardEx (ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview)
VALUES (@ShortCode, @CardVersion, @CardType, @CardGroup, @ExId, @Related, @Ads, @RelatedUpdated, @AdsUpdated, @Accessed, @RalsalioId, @RalsalioStarId, @Json, @Created, @IsPreview);
