-- Every card of every source.
SELECT ShortCode, CardId, CardVersion, CardType, CardJson, SchemaVersion, FromFileSystem, FromDownload, FromAttachment, IsContact, IsLatest, Built, Downloaded, LastDownloadAction, ExId, ExJson, ExJsonCreated, MetaId, MetaJson, MetaJsonCreated
FROM Cards
ORDER BY ShortCode, CardVersion DESC, CardId;
