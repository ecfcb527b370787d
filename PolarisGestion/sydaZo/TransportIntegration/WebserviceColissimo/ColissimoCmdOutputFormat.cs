/*
 * Label output type plus x and y print offsets, defaulting to PDF_A4_300dpi at 0,0.
 */
namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class OutputFormat
    {
        public int x;
        public int y;
        public FormatsEtq outputPrintingType;

        public OutputFormat(FormatsEtq format = FormatsEtq.PDF_A4_300dpi, int x = 0, int y = 0)
        {
            this.outputPrintingType = format;
            this.x = x;
            this.y = y;
        }
    }
}
