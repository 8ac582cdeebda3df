-- Records one log event.
INSERT INTO Log (Guid, Timestamp, Application, LogLevel, Logger, Source, Method, UserAction, Message, Exception)
VALUES (@Guid, @Timestamp, @Application, @LogLevel, @Logger, @Source, @Method, @UserAction, @Message, @Exception);
