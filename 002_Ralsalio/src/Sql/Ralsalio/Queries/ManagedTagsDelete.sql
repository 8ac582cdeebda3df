-- Removes a managed tag.
DELETE FROM ManagedTags
WHERE Name = @Name;
