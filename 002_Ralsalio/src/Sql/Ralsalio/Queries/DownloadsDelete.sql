-- Removes every downloaded version of one short code.
DELETE FROM Downloads
WHERE ShortCode = @ShortCode;
