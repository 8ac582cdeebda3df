-- Stores the user's settings (a single row).
INSERT OR REPLACE INTO UserSettings (Id, Username, Password, ApiKey, Subscription, Zendesk)
VALUES (1, @Username, @Password, @ApiKey, @Subscription, @Zendesk);
