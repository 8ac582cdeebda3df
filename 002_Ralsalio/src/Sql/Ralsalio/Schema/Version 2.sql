-- Ralsalio database, version 2: related and ad cards kept with the extended card state, image folders
-- named by short code, and the queue of one-off upgrade actions.
BEGIN;

ALTER TABLE CardEx ADD COLUMN Related TEXT;
ALTER TABLE CardEx ADD COLUMN Ads TEXT;
ALTER TABLE CardEx ADD COLUMN RelatedUpdated DATETIME;
ALTER TABLE CardEx ADD COLUMN AdsUpdated DATETIME;

-- The preview images are deleted by an action below, so the cached previews go with them.
DELETE FROM Previews;

-- Images are downloaded with the API key handed out at sign-in, so the next sign-in fetches a new one.
UPDATE UserSettings SET ApiKey = '';

-- One-off actions that SqlUtil.ProcessActions runs in Sequence order until each is Completed.
CREATE TABLE Actions (
    Sequence        INTEGER PRIMARY KEY AUTOINCREMENT,
    Action          TEXT NOT NULL,
    UserVersion     INTEGER,        -- database version that queued it
    Queued          DATETIME,
    Attempts        INTEGER NOT NULL DEFAULT 0,
    Attempted       DATETIME,
    Commenced       DATETIME,       -- set on the first attempt only
    Completed       DATETIME
);

INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version2_DeletePreviewImages', 2, datetime('now'));
INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version2_UpdateCardEx', 2, datetime('now'));
INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version2_RenameImageFolders_Create', 2, datetime('now'));
INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version2_RenameImages', 2, datetime('now'));
INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version2_RenameImageFolders_Delete', 2, datetime('now'));

PRAGMA user_version = 2;

COMMIT;
