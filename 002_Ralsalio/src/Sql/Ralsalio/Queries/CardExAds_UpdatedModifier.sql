-- The extended states whose ads were last updated longer ago than @AdUpdatedModifier (a date modifier
-- such as '1 hour'); a state whose ads were never updated has no ads to refresh.
SELECT ShortCode, CardVersion, CardType, CardGroup, ExId, Related, Ads, RelatedUpdated, AdsUpdated, Accessed, RalsalioId, RalsalioStarId, Json, Created, IsPreview
FROM CardEx
WHERE AdsUpdated IS NOT NULL AND AdsUpdated <= datetime('now', '-' || @AdUpdatedModifier)
ORDER BY AdsUpdated;
