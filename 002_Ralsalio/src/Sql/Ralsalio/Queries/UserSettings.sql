-- The user's settings (a single row).
SELECT Username, Password, ApiKey, Subscription, Zendesk
FROM UserSettings
WHERE Id = 1;
