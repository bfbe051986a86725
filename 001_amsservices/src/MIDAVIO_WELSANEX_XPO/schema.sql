-- WELSANEX database (PostgreSQL). Tables and columns carry the persistent classes' and properties' names.
CREATE TABLE Device (Id serial PRIMARY KEY, Name varchar(100) NOT NULL);
CREATE TABLE DeviceEventType (Id serial PRIMARY KEY, Name varchar(100) NOT NULL, StorageTimeInDays int NOT NULL);
CREATE TABLE DeviceEvent (Id serial PRIMARY KEY, Device int NOT NULL REFERENCES Device, EventType int REFERENCES DeviceEventType,
    EventTime timestamp NOT NULL, Status int NOT NULL);
CREATE INDEX ON DeviceEvent (Device, EventTime);
CREATE TABLE Driver (Id serial PRIMARY KEY, Name varchar(100) NOT NULL, IdentityCode varchar(50));
CREATE TABLE SystemEvent (Id serial PRIMARY KEY, EventTime timestamp NOT NULL, Title varchar(200), Message text, EventType int NOT NULL,
    Component varchar(100));
CREATE TABLE MonitoringHeartbeat (Id serial PRIMARY KEY, ComponentCode varchar(100) NOT NULL UNIQUE, LastTickTime timestamp NOT NULL,
    NextTickTime timestamp NOT NULL);

CREATE TABLE ConfigParameter (Id serial PRIMARY KEY,
    ServiceStatistics_PerformanceStatistics varchar(200),
    ServiceStatistics_IntervalWhenErrorInMinutes int NOT NULL,
    ServiceStatistics_TimeSleepChcekProcessInSeconds int NOT NULL,
    ServiceStatistics_MaxExecutionTimeProcessInMinute int NOT NULL,
    ServiceStatistics_DeleteDeviceEventExpired_StartTimeExe timestamp NOT NULL,
    ServiceStatistics_DeleteDeviceEventExpired_IntervalExeInHours double precision NOT NULL,
    ServiceStatistics_DeleteDeviceEventExpired_MaxNumberOfItemDeleteOneTime int NOT NULL,
    ServiceStatistics_UseStoredProcedureForDeleteEvents boolean NOT NULL);
INSERT INTO ConfigParameter VALUES (DEFAULT, 'StatisticSvcPerformance.csv', 10, 60, 60, '2020-01-01 02:00', 24, 10000, false);

CREATE TABLE ServiceStatisticSchedule (Id serial PRIMARY KEY, Process int NOT NULL, ProcessPrameter int NOT NULL,
    IntervalStartInMinute int NOT NULL, NextTime timestamp NOT NULL, StartedTime timestamp, IsProcessing boolean NOT NULL,
    UNIQUE (Process, ProcessPrameter));
CREATE TABLE StatisticsRaportSnapshotCfg (Id serial PRIMARY KEY, Name varchar(100) NOT NULL, StartTime timestamp NOT NULL,
    IntervalInMinutes int NOT NULL, SendToRecipients varchar(500));
CREATE TABLE DeviceStatusChangeStatistic (Id serial PRIMARY KEY, Device int NOT NULL REFERENCES Device, StatisticDate timestamp NOT NULL,
    ChangeCount int NOT NULL, LastEventId int NOT NULL);
CREATE TABLE StatisticSnapshot (Id serial PRIMARY KEY, SnapshotTime timestamp NOT NULL, DeviceCount int NOT NULL, AvailableCount int NOT NULL);
CREATE TABLE DeviceAvailabilityStatistic (Id serial PRIMARY KEY, Device int NOT NULL REFERENCES Device, PeriodType varchar(1) NOT NULL,
    PeriodStart timestamp NOT NULL, Availability double precision NOT NULL);
CREATE TABLE DeviceRating (Id serial PRIMARY KEY, Device int NOT NULL UNIQUE REFERENCES Device, Rating int NOT NULL,
    CalculatedTime timestamp NOT NULL);
CREATE TABLE CustomStatistic (Id serial PRIMARY KEY, Name varchar(100) NOT NULL, EventType int NOT NULL REFERENCES DeviceEventType);
CREATE TABLE CustomStatisticValue (Id serial PRIMARY KEY, CustomStatistic int NOT NULL REFERENCES CustomStatistic,
    Device int REFERENCES Device, CalculatedTime timestamp NOT NULL, Value int NOT NULL);

-- Deletes at most maxNumber events older than the storage time of their type; returns how many.
CREATE FUNCTION DeleteExpiredDeviceEvents(maxNumber int) RETURNS int LANGUAGE sql AS $$
    WITH deleted AS (
        DELETE FROM DeviceEvent WHERE Id IN (
            SELECT e.Id FROM DeviceEvent e JOIN DeviceEventType t ON t.Id = e.EventType
            WHERE e.EventTime < LOCALTIMESTAMP - t.StorageTimeInDays * INTERVAL '1 day'
            ORDER BY e.Id LIMIT maxNumber)
        RETURNING 1)
    SELECT count(*)::int FROM deleted;
$$;
