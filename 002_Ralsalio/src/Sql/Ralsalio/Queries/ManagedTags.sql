-- Every managed tag, in the order they were added.
SELECT Name, Colour, Shortcut
FROM ManagedTags
ORDER BY rowid;
