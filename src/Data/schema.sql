CREATE TABLE IF NOT EXISTS DceStudRecord (WeldID INTEGER, Timew TEXT, ActualWeldCurrent1 REAL, ActualWeldTime REAL, MainArcVoltage1 REAL, Penetration REAL, SerialNo TEXT);
CREATE TABLE IF NOT EXISTS RivetRecord (SerialNo TEXT, Quality TEXT, Force REAL, "Offset" REAL);
CREATE TABLE IF NOT EXISTS RepairRecord (Id INTEGER PRIMARY KEY AUTOINCREMENT, SerialNo TEXT, UnloadTime TEXT, ReloadTime TEXT);
