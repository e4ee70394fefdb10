-- Sample rows for the tests and for make run.
INSERT INTO Inventory (InventoryName, InventoryUserName, InventoryType, InventoryInvDate) VALUES
('PC-Ekonomi-01', 'anna', 1000, '20260115'),
('PC-Reception', 'erik', 1010, '20260610'),
('PC-Lager-02', 'anna', 1500, '20260302'),
('PC-Gammal', 'erik', 1000, NULL),
('Skrivare-Plan2', 'erik', 1200, '20260420'),
('PC-Licens-Office', 'anna', 2000, '20261001');

INSERT INTO CategoriesLevel1 (Code, Name) VALUES
('1', 'Hårdvara'),
('2', 'Programvara');

INSERT INTO CategoriesLevel2 (Category1, Code, Name) VALUES
('1', '10', 'Dator'),
('1', '11', 'Skrivare'),
('2', '20', 'E-post');

INSERT INTO CategoriesLevel3 (Category1, Category2, Code, Name) VALUES
('1', '10', '100', 'Bildskärm'),
('1', '10', '101', 'Tangentbord'),
('2', '20', '200', 'Utkorg');
