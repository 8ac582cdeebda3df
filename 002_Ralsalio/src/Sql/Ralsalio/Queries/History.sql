-- The download history, the latest event first.
SELECT HistoryId, Source, ShortCode, CardVersion, CardType, RalsalioId, RalsalioStarId, Title, Thumbnail, Action, Inserted
FROM History
ORDER BY Inserted DESC, rowid DESC;
