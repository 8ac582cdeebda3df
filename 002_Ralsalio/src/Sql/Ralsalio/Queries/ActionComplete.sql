-- Marks an action as done, so it does not run again.
UPDATE Actions
SET Completed = datetime('now')
WHERE Sequence = @Sequence;
