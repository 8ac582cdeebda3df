-- 1 when the card is already catalogued under this source and reference, otherwise 0.
SELECT COUNT(*)
FROM Scanned
WHERE Source = @Source AND Reference = @Reference AND ShortCode = @ShortCode AND CardId = @CardId;
