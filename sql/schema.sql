CREATE TABLE t_Products (PID int, Name nvarchar(256), HoldingCost int);
CREATE TABLE t_SalesForecast (PID int, WeekDate datetime, Quantity int);
