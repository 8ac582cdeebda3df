-- One managed tag by its escaped name.
SELECT Name, Colour, Shortcut
FROM ManagedTags
WHERE Name = @Name;
