-- Stand-in tables of the platform (employees, batch schedules and log, process log, user
-- exceptions) and of the other billing modules. Key 1 of BillType and Route stands for "any".
CREATE TABLE Employee (EmployeeID TEXT PRIMARY KEY, Name TEXT);
CREATE TABLE BatchSchedule (ScheduleKey INTEGER PRIMARY KEY, ObjectKey INTEGER, TaskName TEXT, TaskType TEXT, Moniker TEXT, ServerKey INTEGER,
  StartingDate TEXT, ScheduleType TEXT, ScheduleStatus TEXT, TaskStatus TEXT, LastInvocationStatus TEXT);
INSERT INTO BatchSchedule (ScheduleKey, TaskStatus) VALUES (1, 'NotScheduled');
CREATE TABLE BatchLog (LogKey INTEGER PRIMARY KEY, ScheduleKey INTEGER, LogTime TEXT, Message TEXT);
CREATE TABLE ProcessLog (ProcessLogKey INTEGER PRIMARY KEY, ProcessKey INTEGER, ProcessType TEXT, SeverityLevel TEXT, Message TEXT, LogTime TEXT);
CREATE TABLE UserException (UserExceptionKey INTEGER PRIMARY KEY, ProcessKey INTEGER, ProcessType TEXT, AccountKey INTEGER, SeverityLevel TEXT, Message TEXT, AddedDateTime TEXT);
CREATE TABLE LineItemSetup (LineItemSetupKey INTEGER PRIMARY KEY, Code TEXT UNIQUE, Description TEXT, NeedsApproval INTEGER NOT NULL DEFAULT 0);
CREATE TABLE BillType (BillTypeKey INTEGER PRIMARY KEY, BillType TEXT, Description TEXT, Status TEXT, PenaltyRate NUMERIC,
  WaivePenaltyCodeKey INTEGER REFERENCES LineItemSetup, WaivePenaltyLogCode TEXT);
CREATE TABLE Cycle (Code TEXT PRIMARY KEY, Description TEXT);
CREATE TABLE Route (RouteKey INTEGER PRIMARY KEY, RouteId TEXT UNIQUE, Description TEXT, CycleCode TEXT);
CREATE TABLE AccountGroup (Code TEXT PRIMARY KEY, Description TEXT);
CREATE TABLE SubGroup (Code TEXT PRIMARY KEY, Description TEXT);
CREATE TABLE Account (AccountKey INTEGER PRIMARY KEY, Name TEXT, CycleCode TEXT, RouteKey INTEGER, GroupCode TEXT, SubGroupCode TEXT);
CREATE TABLE Bill (BillKey INTEGER PRIMARY KEY, AccountKey INTEGER REFERENCES Account, BillTypeKey INTEGER REFERENCES BillType, BillDate TEXT, DueDate TEXT);
-- Kind: C charge, P penalty, A adjustment.
CREATE TABLE LineItem (LineItemKey INTEGER PRIMARY KEY, BillKey INTEGER REFERENCES Bill, LineItemSetupKey INTEGER, Kind TEXT, Description TEXT,
  Amount NUMERIC, PaidAmount NUMERIC NOT NULL DEFAULT 0, AddedDateTime TEXT);
CREATE TABLE Adjustment (AdjustmentKey INTEGER PRIMARY KEY, AccountKey INTEGER, BillKey INTEGER, LineItemKey INTEGER, LineItemSetupKey INTEGER, LogTypeCode TEXT,
  Amount NUMERIC, PenaltyKey INTEGER, Status TEXT, AdjustedBy TEXT, AdjustmentDateTime TEXT, AddedDateTime TEXT);

-- Search views of the stand-in popups: columns named by bind path.
CREATE VIEW Search_Route AS SELECT RouteKey AS "Route.RouteKey", RouteId AS "Route.RouteId", Description AS "Route.Description", CycleCode AS "Route.ReadingCycle.Code"
  FROM Route WHERE RouteKey > 1;
CREATE VIEW Search_BillType AS SELECT BillTypeKey, BillType, Description, PenaltyRate FROM BillType WHERE BillTypeKey > 1 AND Status = 'ACTIVE';
CREATE VIEW Search_LineItemSetup AS SELECT LineItemSetupKey AS "LineItemSetup.LineItemSetupKey", Code AS "LineItemSetup.Code", Description AS "LineItemSetup.Description",
  NeedsApproval AS "LineItemSetup.NeedsApproval" FROM LineItemSetup WHERE Code <> 'PENALTY';
