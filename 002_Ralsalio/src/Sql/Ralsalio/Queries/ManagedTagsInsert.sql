-- Adds a managed tag.
INSERT INTO ManagedTags (Name, Colour, Shortcut)
VALUES (@Name, @Colour, @Shortcut);
