-- Removes every card catalogued under one source and reference.
DELETE FROM Scanned
WHERE Source = @Source AND Reference = @Reference;
