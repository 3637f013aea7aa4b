/*
 * Stand-in for the FastReport engine, which no package source here serves: only what the program
 * calls. Load reads the .frx XML; Prepare fills the [PARAM] and [Source.FIELD] expressions of the
 * text objects of each band, repeating a data band once per row of its registered business
 * object, and keeps the result as lines of text that PDFSimpleExport writes out.
 */
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace FastReport
{
    /// <summary>Every report object reaches its report through this member.</summary>
    public abstract class Base
    {
        public Report Report => (Report)this;
    }

    public class Report : Base, IDisposable
    {
        private XDocument? _template;
        private readonly Dictionary<string, object?> _parametros = new(StringComparer.OrdinalIgnoreCase);

        public ReportDictionary Dictionary { get; } = new();
        public List<string> PreparedLines { get; } = new();

        public void Load(Stream stream) => _template = XDocument.Load(stream);

        public void SetParameterValue(string name, object? value) => _parametros[name] = value;

        public void Prepare()
        {
            if (_template?.Root == null)
                throw new InvalidOperationException("Nenhum relatório carregado.");

            PreparedLines.Clear();
            foreach (var band in _template.Root.Elements("ReportPage").Elements())
            {
                var fonte = (string?)band.Attribute("DataSource");
                if (band.Name.LocalName == "DataBand" && fonte != null)
                {
                    if (Dictionary.BusinessObjects.TryGetValue(fonte, out var linhas))
                        foreach (var linha in linhas)
                            AddBand(band, fonte, linha);
                }
                else
                {
                    AddBand(band, null, null);
                }
            }
        }

        /// <summary>Text objects that share a Top form one line, ordered by Left.</summary>
        private void AddBand(XElement band, string? fonte, object? linha)
        {
            var grupos = band.Elements("TextObject")
                .GroupBy(t => (double?)t.Attribute("Top") ?? 0)
                .OrderBy(g => g.Key);

            foreach (var grupo in grupos)
            {
                var textos = grupo.OrderBy(t => (double?)t.Attribute("Left") ?? 0)
                    .Select(t => Preencher((string?)t.Attribute("Text") ?? string.Empty, fonte, linha));
                PreparedLines.Add(string.Join("   ", textos));
            }
        }

        private string Preencher(string texto, string? fonte, object? linha)
        {
            return Regex.Replace(texto, @"\[([^\[\]]+)\]", m =>
            {
                var expressao = m.Groups[1].Value;
                var ponto = expressao.IndexOf('.');
                if (fonte != null && linha != null && ponto > 0 && expressao[..ponto] == fonte)
                    return Convert.ToString(linha.GetType().GetProperty(expressao[(ponto + 1)..])?.GetValue(linha)) ?? string.Empty;

                return _parametros.TryGetValue(expressao, out var valor) ? Convert.ToString(valor) ?? string.Empty : m.Value;
            });
        }

        public void Dispose()
        {
        }
    }

    public class ReportDictionary
    {
        internal Dictionary<string, List<object>> BusinessObjects { get; } = new();

        public void RegisterBusinessObject(IEnumerable data, string referenceName, int maxNestingLevel, bool enabled)
        {
            if (enabled)
                BusinessObjects[referenceName] = data.Cast<object>().ToList();
        }
    }
}
