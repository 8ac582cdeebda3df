-- Every public key, by card schema version.
SELECT SchemaVersion, PublicKey
FROM PublicKeys
ORDER BY SchemaVersion;
