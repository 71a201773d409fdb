-- Stand-in seed: one employee, bill types with and without a penalty rate, cycles, routes,
-- groups, accounts, bills past due and not (dates relative to today), line items and setups.
INSERT INTO Employee VALUES ('ADMIN', 'Pat Clerk');
INSERT INTO LineItemSetup VALUES (1, '****', 'None', 0), (2, 'CHARGE', 'Water charge', 0), (3, 'PENALTY', 'Late payment penalty', 0),
  (4, 'WAIVE', 'Penalty waived', 0), (5, 'WAIVEAPP', 'Penalty waived (needs approval)', 1);
INSERT INTO BillType VALUES (1, '****', 'Any bill type', 'ACTIVE', NULL, 1, ''),
  (2, 'WATER', 'Water bill', 'ACTIVE', 0.10, 4, 'WPL'),
  (3, 'SEWER', 'Sewer bill', 'ACTIVE', 0.05, 5, 'WPL'),
  (4, 'MISC', 'Miscellaneous bill (no penalty rate)', 'ACTIVE', NULL, 4, 'WPL'),
  (5, 'OLD', 'Retired bill type', 'INACTIVE', 0.10, 4, 'WPL');
INSERT INTO Cycle VALUES ('C1', 'Cycle 1'), ('C2', 'Cycle 2');
INSERT INTO Route VALUES (1, '****', 'Any route', ''), (2, 'R100', 'North route', 'C1'), (3, 'R110', 'North-east route', 'C1'), (4, 'R200', 'South route', 'C2');
INSERT INTO AccountGroup VALUES ('RES', 'Residential'), ('COM', 'Commercial');
INSERT INTO SubGroup VALUES ('STD', 'Standard'), ('SEN', 'Senior');
INSERT INTO Account VALUES (1001, 'Ann Archer', 'C1', 2, 'RES', 'STD'), (1002, 'Bob Baker', 'C1', 3, 'RES', 'SEN'),
  (1003, 'Cal Cooper', 'C2', 4, 'COM', 'STD'), (1004, 'Dee Dyer', 'C1', 2, 'COM', 'STD');
INSERT INTO Bill VALUES
  (501, 1001, 2, date('now', '-40 days'), date('now', '-10 days')),  -- water, past due
  (502, 1002, 2, date('now', '-40 days'), date('now', '-10 days')),  -- water, past due
  (503, 1004, 2, date('now', '-5 days'), date('now', '+20 days')),   -- water, not yet due
  (504, 1003, 3, date('now', '-40 days'), date('now', '-10 days')),  -- sewer, past due
  (505, 1004, 4, date('now', '-40 days'), date('now', '-10 days')),  -- misc (no rate), past due
  (506, 1001, 3, date('now', '-40 days'), date('now', '-10 days'));  -- sewer, past due, paid
INSERT INTO LineItem (LineItemKey, BillKey, LineItemSetupKey, Kind, Description, Amount, PaidAmount, AddedDateTime) VALUES
  (9001, 501, 2, 'C', 'Water charge', 100.00, 0, date('now', '-40 days')),
  (9002, 502, 2, 'C', 'Water charge', 80.00, 30.00, date('now', '-40 days')),
  (9003, 503, 2, 'C', 'Water charge', 60.00, 0, date('now', '-5 days')),
  (9004, 504, 2, 'C', 'Sewer charge', 40.00, 0, date('now', '-40 days')),
  (9005, 505, 2, 'C', 'Misc charge', 25.00, 0, date('now', '-40 days')),
  (9006, 506, 2, 'C', 'Sewer charge', 30.00, 30.00, date('now', '-40 days'));
