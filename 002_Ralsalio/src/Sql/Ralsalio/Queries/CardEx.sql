-- The extended state of every card version.
SELECT ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview
FROM CardEx
ORDER BY ShortCode, CardVersion;
