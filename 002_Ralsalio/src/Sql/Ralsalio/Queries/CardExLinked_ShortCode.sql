-- The extended states that link a card as related or as an ad; @ShortCode comes wrapped in % (e.g. %AB12%).
SELECT ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview
FROM CardEx
WHERE Related LIKE @ShortCode OR Ads LIKE @ShortCode
ORDER BY ShortCode, CardVersion;
