-- Changes the colour and shortcut of a managed tag.
UPDATE ManagedTags
SET Colour = @Colour, Shortcut = @Shortcut
WHERE Name = @Name;
