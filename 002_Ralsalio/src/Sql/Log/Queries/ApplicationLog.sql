-- The 200 latest log events of one application (of every application when @Application is empty).
SELECT Guid, Timestamp, Application, LogLevel, Logger, Source, Method, UserAction, Message, Exception
FROM Log
WHERE @Application IS NULL OR @Application = '' OR Application = @Application
ORDER BY Timestamp DESC
LIMIT 200;
