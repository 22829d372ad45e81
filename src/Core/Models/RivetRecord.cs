namespace Core.Models
{
    public class RivetRecord
    {
        public string SerialNo { get; set; } = string.Empty;
        public string? Quality { get; set; }
        public double Force { get; set; }
        public double Offset { get; set; }
    }
}
