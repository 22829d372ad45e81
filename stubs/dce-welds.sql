-- Stand-in for the welders' DCE database of the stud-welding system: the Welds table that DceService reads.
CREATE TABLE IF NOT EXISTS Welds (WeldID INTEGER PRIMARY KEY, Timew TEXT, ActualWeldCurrent1 REAL, ActualWeldTime REAL, MainArcVoltage1 REAL, Penetration REAL);
