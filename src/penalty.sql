-- Penalty runs and their charges. Key 1 of Penalty stands for "no run".
CREATE TABLE Penalty (PenaltyKey INTEGER PRIMARY KEY, Description TEXT, RunType TEXT, RunDate TEXT, BillTypeKey INTEGER, CycleCode TEXT, RouteKey INTEGER,
  GroupCode TEXT, SubGroupCode TEXT, AccountKey INTEGER, BillKey INTEGER, LineItemKey INTEGER, ReversalOfRunKey INTEGER, ScheduleKey INTEGER, CommitNumber INTEGER,
  InitiatedBy TEXT, InitiatedDateTime TEXT, StartDateTime TEXT, StopDateTime TEXT, TotalNumberOfAccounts INTEGER, NumberOfAccounts INTEGER,
  NumberOfExceptions INTEGER, TotalAmount NUMERIC, RunAverage NUMERIC);
INSERT INTO Penalty (PenaltyKey, Description, RunType) VALUES (1, 'No run', 'X');
-- A charge (Amount > 0, LineItemKey the penalty line item) or its taking back (Amount < 0,
-- ReversedLineItemKey the charge); LastPenaltyKey is the run that charged it.
CREATE TABLE PenaltyLineItems (PenaltyLineItemsKey INTEGER PRIMARY KEY, PenaltyKey INTEGER, LineItemKey INTEGER, BillKey INTEGER, AccountKey INTEGER,
  Amount NUMERIC, LastPenaltyKey INTEGER, ReversedLineItemKey INTEGER);
CREATE VIEW Search_Penalty AS SELECT p.PenaltyKey AS "Penalty.PenaltyKey", p.Description AS "Penalty.Description", p.RunType AS "Penalty.RunType",
  bt.BillType AS "Penalty.BillType.BillType", p.GroupCode AS "Penalty.AccountGroup.Code", p.SubGroupCode AS "Penalty.AccountSubgroup.Code",
  p.CycleCode AS "Penalty.BillingCycle.Code", r.RouteId AS "Penalty.Route.RouteId", p.InitiatedBy AS "Penalty.InitiatedBy.EmployeeID",
  date(p.InitiatedDateTime) AS "Penalty.InitiatedDateTime", p.NumberOfAccounts AS "Penalty.NumberOfAccounts", p.TotalAmount AS "Penalty.TotalAmount"
  FROM Penalty p LEFT JOIN BillType bt ON bt.BillTypeKey = p.BillTypeKey LEFT JOIN Route r ON r.RouteKey = p.RouteKey WHERE p.PenaltyKey > 1;
