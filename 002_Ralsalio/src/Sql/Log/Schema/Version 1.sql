-- Log database, version 1: one row per log event, with the fields of the master log (Log.json).
PRAGMA journal_mode = WAL;

BEGIN;

CREATE TABLE Log (
    Guid            TEXT PRIMARY KEY,
    Timestamp       DATETIME NOT NULL,  -- UTC
    Application     TEXT,
    LogLevel        TEXT,               -- ERROR, WARN, INFO, DEBUG, TRACE
    Logger          TEXT,
    Source          TEXT,
    Method          TEXT,
    UserAction      TEXT,
    Message         TEXT,
    Exception       TEXT
);
CREATE INDEX Log_Application_Timestamp ON Log (Application, Timestamp);

PRAGMA user_version = 1;

COMMIT;
