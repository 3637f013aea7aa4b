/*
 * Stand-in for FastReport's simple PDF export: writes the prepared lines of a report as a real
 * PDF through PdfPig, in a standard-14 font, starting a new A4 page when one is full. That font's
 * encoding has no accented letters, so they are written without their accents (Análise: Analise).
 */
using System.Globalization;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace FastReport.Export.PdfSimple
{
    public class PDFSimpleExport : IDisposable
    {
        private const double Margem = 40;
        private const double TamanhoFonte = 9;
        private const double Entrelinha = 14;

        public int JpegQuality { get; set; } = 90;

        public void Export(Report report, Stream stream)
        {
            var builder = new PdfDocumentBuilder();
            var fonte = builder.AddStandard14Font(Standard14Font.Helvetica);
            var pagina = builder.AddPage(PageSize.A4);
            var y = pagina.PageSize.Height - Margem;

            foreach (var linha in report.PreparedLines)
            {
                if (y < Margem)
                {
                    pagina = builder.AddPage(PageSize.A4);
                    y = pagina.PageSize.Height - Margem;
                }

                pagina.AddText(SemAcentos(linha), TamanhoFonte, new PdfPoint(Margem, y), fonte);
                y -= Entrelinha;
            }

            var bytes = builder.Build();
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string SemAcentos(string texto)
        {
            var letras = texto.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .Select(c => c < 128 ? c : '?');
            return new string(letras.ToArray());
        }

        public void Dispose()
        {
        }
    }
}
