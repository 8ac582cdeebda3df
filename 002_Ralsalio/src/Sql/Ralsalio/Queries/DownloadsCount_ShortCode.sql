-- Number of downloaded versions of one short code.
SELECT COUNT(*)
FROM Downloads
WHERE ShortCode = @ShortCode;
