CREATE TABLE Customers (
  CustomerID varchar(5) PRIMARY KEY,
  CompanyName varchar(40) NOT NULL,
  ContactName varchar(30),
  City varchar(15),
  Country varchar(15)
);

CREATE TABLE Orders (
  OrderID integer PRIMARY KEY,
  CustomerID varchar(5),
  OrderDate date,
  CONSTRAINT FK_Orders_Customers FOREIGN KEY (CustomerID) REFERENCES Customers (CustomerID)
);

INSERT INTO Customers VALUES
  ('ALFKI', 'Alfreds Futterkiste', 'Maria Anders', 'Berlin', 'Germany'),
  ('ANATR', 'Ana Trujillo Emparedados y helados', 'Ana Trujillo', 'México D.F.', 'Mexico'),
  ('AROUT', 'Around the Horn', 'Thomas Hardy', 'London', 'UK'),
  ('BERGS', 'Berglunds snabbköp', 'Christina Berglund', 'Luleå', 'Sweden');

INSERT INTO Orders VALUES
  (10643, 'ALFKI', '1997-08-25'),
  (10692, 'ALFKI', '1997-10-03'),
  (10308, 'ANATR', '1996-09-18'),
  (10355, 'AROUT', '1996-11-15');
