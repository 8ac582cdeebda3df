-- The extended state of one card version (a card without a version is stored under -1).
SELECT ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview
FROM CardEx
WHERE ShortCode = @ShortCode AND CardVersion = @CardVersion;
