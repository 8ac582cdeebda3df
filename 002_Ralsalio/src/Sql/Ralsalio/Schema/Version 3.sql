-- Ralsalio database, version 3: 'ScannedCards' becomes 'Scanned' with the source's own times, the
-- extended card state records previews, and 'Cards' consolidates every card from all sources.
BEGIN;

ALTER TABLE ScannedCards RENAME TO Scanned;
ALTER TABLE Scanned ADD COLUMN SourceInserted DATETIME;
ALTER TABLE Scanned ADD COLUMN SourceUpdated DATETIME;
CREATE INDEX Scanned_ShortCode_CardId ON Scanned (ShortCode, CardId);

ALTER TABLE CardEx ADD COLUMN ExId TEXT;
ALTER TABLE CardEx ADD COLUMN Created DATETIME;
ALTER TABLE CardEx ADD COLUMN IsPreview BOOLEAN NOT NULL DEFAULT 0;
-- A card version that was never downloaded is known only as a preview.
UPDATE CardEx SET IsPreview = NOT EXISTS (SELECT 1 FROM Downloads d WHERE d.ShortCode = CardEx.ShortCode AND d.CardVersion = CardEx.CardVersion);

-- One row per card (ShortCode, CardId) of every source, built by CardsBuild from Scanned, Downloads,
-- History, CardEx and Meta; the cards index is kept in step with it.
CREATE TABLE Cards (
    Id                  INTEGER PRIMARY KEY,
    ShortCode           TEXT NOT NULL,
    CardId              TEXT NOT NULL,
    CardVersion         INTEGER,
    CardType            INTEGER,
    CardJson            TEXT,
    SchemaVersion       TEXT,
    FromFileSystem      BOOLEAN,
    FromDownload        BOOLEAN,
    FromAttachment      BOOLEAN,
    IsContact           BOOLEAN,
    IsLatest            BOOLEAN,
    Built               DATETIME,
    Downloaded          DATETIME,
    LastDownloadAction  TEXT,
    ExId                TEXT,
    ExJson              TEXT,
    ExJsonCreated       DATETIME,
    MetaId              TEXT,
    MetaJson            TEXT,
    MetaJsonCreated     DATETIME,
    UNIQUE (ShortCode, CardId)
);

-- Full-text lookup of Cards by short code and card id: a search phrase such as
-- ShortCode:AB12 "CardId:X9" matches the ShortCode column and the single token "CardId:<CardId>".
CREATE VIRTUAL TABLE CardsSearch USING fts5 (ShortCode, CardId, tokenize = "unicode61 tokenchars ':-_.{}'");

CREATE TRIGGER Cards_Insert AFTER INSERT ON Cards BEGIN
    INSERT INTO CardsSearch (rowid, ShortCode, CardId) VALUES (new.Id, new.ShortCode, 'CardId:' || new.CardId);
END;

CREATE TRIGGER Cards_Delete AFTER DELETE ON Cards BEGIN
    DELETE FROM CardsSearch WHERE rowid = old.Id;
END;

CREATE TRIGGER Cards_Update AFTER UPDATE OF ShortCode, CardId ON Cards BEGIN
    UPDATE CardsSearch SET ShortCode = new.ShortCode, CardId = 'CardId:' || new.CardId WHERE rowid = old.Id;
END;

INSERT INTO Actions (Action, UserVersion, Queued) VALUES ('Version3_UpdateCardEx', 3, datetime('now'));

PRAGMA user_version = 3;

COMMIT;
