-- Brings Cards in step with the catalogue: one row per card (ShortCode, CardId) found in any source,
-- its JSON from the first source in the order Downloads, File System, Attachments, Contacts, the
-- sources it was found in, whether its version is the latest of its short code, when it was downloaded,
-- the last download event of its version, and its extended state (CardEx) and meta data (Meta).
-- Only new or changed cards are written, and only those get a new Built time.

-- Cards no source holds any more
DELETE FROM Cards
WHERE NOT EXISTS (SELECT 1 FROM Scanned s WHERE s.ShortCode = Cards.ShortCode AND s.CardId = Cards.CardId);

-- New and changed cards
INSERT INTO Cards (ShortCode, CardId, CardVersion, CardType, CardJson, SchemaVersion, FromFileSystem, FromDownload, FromAttachment, IsContact, IsLatest, Built, Downloaded, LastDownloadAction, ExId, ExJson, ExJsonCreated, MetaId, MetaJson, MetaJsonCreated)
SELECT
    p.ShortCode,
    p.CardId,
    p.CardVersion,
    p.CardType,
    p.Json,
    p.SchemaVersion,
    k.FromFileSystem,
    k.FromDownload,
    k.FromAttachment,
    k.IsContact,
    p.CardVersion >= (SELECT MAX(l.CardVersion) FROM Scanned l WHERE l.ShortCode = p.ShortCode),
    datetime('now'),
    (SELECT COALESCE(d.Updated, d.Inserted) FROM Downloads d WHERE d.ShortCode = p.ShortCode AND d.CardId = p.CardId),
    (SELECT h.Action FROM History h WHERE h.ShortCode = p.ShortCode AND h.CardVersion = p.CardVersion ORDER BY h.Inserted DESC, h.rowid DESC LIMIT 1),
    e.ExId,
    e.Json,
    e.Created,
    m.MetaId,
    m.Json,
    m.Created
FROM (
    SELECT
        g.ShortCode,
        g.CardId,
        MAX(g.Source = 'File System') AS FromFileSystem,
        MAX(g.Source = 'Downloads') AS FromDownload,
        MAX(g.Source = 'Attachments') AS FromAttachment,
        MAX(g.Source = 'Contacts') AS IsContact,
        (SELECT s.rowid FROM Scanned s
         WHERE s.ShortCode = g.ShortCode AND s.CardId = g.CardId
         ORDER BY CASE s.Source WHEN 'Downloads' THEN 0 WHEN 'File System' THEN 1 WHEN 'Attachments' THEN 2 ELSE 3 END, s.JsonCreated DESC
         LIMIT 1) AS Pick
    FROM Scanned g
    GROUP BY g.ShortCode, g.CardId
) k
JOIN Scanned p ON p.rowid = k.Pick
LEFT JOIN CardEx e ON e.ShortCode = p.ShortCode AND e.CardVersion = p.CardVersion
LEFT JOIN Meta m ON m.ShortCode = p.ShortCode
WHERE 1
ON CONFLICT (ShortCode, CardId) DO UPDATE SET
    CardVersion = excluded.CardVersion,
    CardType = excluded.CardType,
    CardJson = excluded.CardJson,
    SchemaVersion = excluded.SchemaVersion,
    FromFileSystem = excluded.FromFileSystem,
    FromDownload = excluded.FromDownload,
    FromAttachment = excluded.FromAttachment,
    IsContact = excluded.IsContact,
    IsLatest = excluded.IsLatest,
    Built = excluded.Built,
    Downloaded = excluded.Downloaded,
    LastDownloadAction = excluded.LastDownloadAction,
    ExId = excluded.ExId,
    ExJson = excluded.ExJson,
    ExJsonCreated = excluded.ExJsonCreated,
    MetaId = excluded.MetaId,
    MetaJson = excluded.MetaJson,
    MetaJsonCreated = excluded.MetaJsonCreated
WHERE Cards.CardVersion IS NOT excluded.CardVersion
   OR Cards.CardType IS NOT excluded.CardType
   OR Cards.CardJson IS NOT excluded.CardJson
   OR Cards.SchemaVersion IS NOT excluded.SchemaVersion
   OR Cards.FromFileSystem IS NOT excluded.FromFileSystem
   OR Cards.FromDownload IS NOT excluded.FromDownload
   OR Cards.FromAttachment IS NOT excluded.FromAttachment
   OR Cards.IsContact IS NOT excluded.IsContact
   OR Cards.IsLatest IS NOT excluded.IsLatest
   OR Cards.Downloaded IS NOT excluded.Downloaded
   OR Cards.LastDownloadAction IS NOT excluded.LastDownloadAction
   OR Cards.ExId IS NOT excluded.ExId
   OR Cards.ExJson IS NOT excluded.ExJson
   OR Cards.ExJsonCreated IS NOT excluded.ExJsonCreated
   OR Cards.MetaId IS NOT excluded.MetaId
   OR Cards.MetaJson IS NOT excluded.MetaJson
   OR Cards.MetaJsonCreated IS NOT excluded.MetaJsonCreated;
