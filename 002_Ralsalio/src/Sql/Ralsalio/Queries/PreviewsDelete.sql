-- Removes every cached preview of one short code.
DELETE FROM Previews
WHERE ShortCode = @ShortCode;
