-- Every queued action, in the order they run.
SELECT Sequence, Action, UserVersion, Queued, Attempts, Attempted, Commenced, Completed
FROM Actions
ORDER BY Sequence;
