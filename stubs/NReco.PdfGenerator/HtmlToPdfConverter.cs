// Stand-in for NReco.PdfGenerator (not the real library): the PDF is made by Debian's wkhtmltopdf,
// the program NReco wraps.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        public byte[] GeneratePdf(string htmlContent)
        {
            string html = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            string pdf = Path.ChangeExtension(html, ".pdf");
            try
            {
                File.WriteAllText(html, htmlContent, new UTF8Encoding(false));
                ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf", "--quiet --encoding utf-8 \"" + html + "\" \"" + pdf + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardError = true;
                using (Process process = Process.Start(start))
                {
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0 || !File.Exists(pdf))
                    {
                        throw new InvalidOperationException("wkhtmltopdf failed (" + process.ExitCode + "): " + errors);
                    }
                }
                return File.ReadAllBytes(pdf);
            }
            finally
            {
                File.Delete(html);
                File.Delete(pdf);
            }
        }
    }
}
