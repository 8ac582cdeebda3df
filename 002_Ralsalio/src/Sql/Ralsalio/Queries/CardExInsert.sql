-- Stores the extended state of a new card version.
INSERT INTO CardEx (ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview)
VALUES (@ShortCode, @CardVersion, @CardType, @CardGroup, @ExId, @Related, @Ads, @RelatedUpdated, @AdsUpdated, @Accessed, @RalsalioId, @RalsalioStarId, @Json, @Created, @IsPreview);
