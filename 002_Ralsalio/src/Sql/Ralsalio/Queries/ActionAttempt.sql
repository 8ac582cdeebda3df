-- Counts an attempt at an action.
UPDATE Actions
SET Attempts = Attempts + 1, Attempted = datetime('now')
WHERE Sequence = @Sequence;
