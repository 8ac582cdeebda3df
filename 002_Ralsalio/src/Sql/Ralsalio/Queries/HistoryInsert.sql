-- Records one download event.
INSERT INTO History (HistoryId, Source, ShortCode, CardVersion, CardType, RalsalioId, RalsalioStarId, Title, Thumbnail, Action, Inserted)
VALUES (@HistoryId, @Source, @ShortCode, @CardVersion, @CardType, @RalsalioId, @RalsalioStarId, @Title, @Thumbnail, @Action, datetime('now'));
