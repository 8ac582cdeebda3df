-- Stores the public key of a card schema version, replacing the one it had.
INSERT OR REPLACE INTO PublicKeys (SchemaVersion, PublicKey)
VALUES (@SchemaVersion, @PublicKey);
