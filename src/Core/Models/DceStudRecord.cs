namespace Core.Models
{
    /// <summary>
    /// One stud weld as the DCE database holds it, stored locally with the part's serial number.
    /// </summary>
    public class DceStudRecord
    {
        public long WeldID { get; set; }
        public DateTime Timew { get; set; }
        public double ActualWeldCurrent1 { get; set; }
        public double ActualWeldTime { get; set; }
        public double MainArcVoltage1 { get; set; }
        public double Penetration { get; set; }
        public string SerialNo { get; set; } = string.Empty;
    }
}
