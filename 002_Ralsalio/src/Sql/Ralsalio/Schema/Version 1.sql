-- Ralsalio database, version 1: the card stores and the user's settings.
-- Several processes (Plus, the Agent, the Outlook add-in) use the file at once and a reader may stay
-- open while another connection writes, so the journal is a write-ahead log.
PRAGMA journal_mode = WAL;

BEGIN;

-- Cards downloaded from the web service, one row per card version (CardId); Json is the deck as
-- downloaded.
CREATE TABLE Downloads (
    ShortCode       TEXT NOT NULL,
    CardId          TEXT NOT NULL,
    CardVersion     INTEGER,
    CardType        INTEGER,
    CardGroup       TEXT,
    Related         TEXT,       -- short codes joined with single spaces
    Ads             TEXT,       -- short codes joined with single spaces
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Json            TEXT,
    JsonCreated     DATETIME,   -- UTC
    SchemaVersion   TEXT,
    IsStub          BOOLEAN,
    IsOwned         BOOLEAN,
    Inserted        DATETIME,   -- UTC, first download
    Updated         DATETIME,   -- UTC, last download of the same card version
    PRIMARY KEY (ShortCode, CardId)
);

-- One row per download, update, reset or removal, shown in the Downloads window.
CREATE TABLE History (
    HistoryId       TEXT PRIMARY KEY,
    Source          TEXT,
    ShortCode       TEXT,
    CardVersion     INTEGER,
    CardType        INTEGER,
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Title           TEXT,
    Thumbnail       TEXT,       -- base-64 image
    Action          TEXT,       -- HistoryAction name
    Inserted        DATETIME    -- UTC
);
CREATE INDEX History_ShortCode ON History (ShortCode, CardVersion);

-- Cached previews; a stub and a full card of the same version are kept side by side.
CREATE TABLE Previews (
    ShortCode       TEXT NOT NULL,
    CardVersion     INTEGER NOT NULL,
    CardType        INTEGER,
    CardGroup       TEXT,
    Related         TEXT,
    Ads             TEXT,
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Json            TEXT,
    JsonCreated     DATETIME,
    SchemaVersion   TEXT,
    IsStub          BOOLEAN NOT NULL,
    IsOwned         BOOLEAN,
    Inserted        DATETIME,
    Updated         DATETIME,
    PRIMARY KEY (ShortCode, CardVersion, IsStub)
);

-- Cards found in a source (Downloads, File System, Attachments, Contacts) as catalogued from the scan
-- indexes; Json is the card object.
CREATE TABLE ScannedCards (
    Source          TEXT NOT NULL,
    Reference       TEXT NOT NULL,
    ShortCode       TEXT NOT NULL,
    CardId          TEXT NOT NULL,
    CardVersion     INTEGER,
    CardType        INTEGER,
    CardGroup       TEXT,
    Related         TEXT,
    Ads             TEXT,
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Json            TEXT,
    JsonCreated     DATETIME,
    SchemaVersion   TEXT,
    IsStub          BOOLEAN,
    IsOwned         BOOLEAN,
    Inserted        DATETIME,
    Updated         DATETIME,
    PRIMARY KEY (Source, Reference, ShortCode, CardId)
);

-- Extended state of a card version: its links and verification (Json is CardEx.ToJson()).
CREATE TABLE CardEx (
    ShortCode       TEXT NOT NULL,
    CardVersion     INTEGER NOT NULL,
    CardType        INTEGER,
    CardGroup       TEXT,
    Accessed        DATETIME,
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Json            TEXT,
    PRIMARY KEY (ShortCode, CardVersion)
);

-- The user's notes, tags, rating and task of a card (Json is Meta.ToJson()).
CREATE TABLE Meta (
    ShortCode       TEXT PRIMARY KEY,
    CardType        INTEGER,
    CardGroup       TEXT,
    MetaId          TEXT,
    RalsalioId      TEXT,
    RalsalioStarId  TEXT,
    Json            TEXT,
    Created         DATETIME
);

-- Tags the user manages, by escaped name.
CREATE TABLE ManagedTags (
    Name            TEXT PRIMARY KEY,
    Colour          TEXT,
    Shortcut        TEXT
);

-- The single row of the user's (protected) credentials and settings.
CREATE TABLE UserSettings (
    Id              INTEGER PRIMARY KEY CHECK (Id = 1),
    Username        TEXT,
    Password        TEXT,
    ApiKey          TEXT,
    Subscription    TEXT,
    Zendesk         TEXT
);

-- Public keys that verify card signatures, by card schema version.
CREATE TABLE PublicKeys (
    SchemaVersion   TEXT PRIMARY KEY,
    PublicKey       TEXT
);

PRAGMA user_version = 1;

COMMIT;
