-- Marks when an action was first started; a later attempt keeps that time.
UPDATE Actions
SET Commenced = datetime('now')
WHERE Sequence = @Sequence AND Commenced IS NULL;
