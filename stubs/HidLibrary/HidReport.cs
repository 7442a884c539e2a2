// Stand-in for HidLibrary's HidReport: a report id and its data bytes.
namespace HidLibrary
{
    public class HidReport
    {
        public HidReport(int reportSize)
        {
            Data = new byte[reportSize - 1];
        }

        public byte ReportId { get; set; }

        public byte[] Data { get; set; }
    }
}
