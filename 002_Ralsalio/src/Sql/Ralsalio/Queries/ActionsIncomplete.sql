-- The actions not completed yet, in the order they run.
SELECT Sequence, Action, UserVersion, Queued, Attempts, Attempted, Commenced, Completed
FROM Actions
WHERE Completed IS NULL
ORDER BY Sequence;
