CREATE TABLE SalesLT.Customer (
  CustomerID INTEGER PRIMARY KEY,
  FirstName NVARCHAR(50) NOT NULL,
  LastName NVARCHAR(50) NOT NULL,
  CompanyName NVARCHAR(128)
);

INSERT INTO SalesLT.Customer (CustomerID, FirstName, LastName, CompanyName) VALUES
  (1, 'Anna', 'Berg', 'Nordic Cycles'),
  (2, 'Tom', 'Hale', 'Hale Bike Repair'),
  (3, 'Maria', 'Lopez', NULL);
