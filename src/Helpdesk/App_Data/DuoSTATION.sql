-- DuoSTATION: the tables and columns that the Helpdesk classes read.
CREATE TABLE Inventory (
    InventoryName nvarchar(50) NOT NULL,
    InventoryUserName nvarchar(50) NULL,
    InventoryType int NOT NULL,
    InventoryInvDate datetime NULL
);

CREATE TABLE CategoriesLevel1 (
    Code nvarchar(10) NOT NULL,
    Name nvarchar(50) NOT NULL
);

CREATE TABLE CategoriesLevel2 (
    Category1 nvarchar(10) NOT NULL,
    Code nvarchar(10) NOT NULL,
    Name nvarchar(50) NOT NULL
);

CREATE TABLE CategoriesLevel3 (
    Category1 nvarchar(10) NOT NULL,
    Category2 nvarchar(10) NOT NULL,
    Code nvarchar(10) NOT NULL,
    Name nvarchar(50) NOT NULL
);
