-- Removes the extended state of every version of one short code.
DELETE FROM CardEx
WHERE ShortCode = @ShortCode;
