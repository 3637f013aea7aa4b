/*
 * Checks the SALDOESTOQUEXLOTES analysis. Produtos seeds three products and their lots. When
 * parameter 409 is S the program mails the mismatches as a PDF; when it is N it only prints a
 * notice. A run with no argument performs both this analysis and the NFC-e alert. TextoDoPdf turns
 * the attachment back into text for the assertions.
 */
using System.Text.Json.Nodes;
using MimeKit;
using UglyToad.PdfPig;

namespace BrasaLia.Tests;

public class SaldoEstoqueLotesTests
{
    /// <summary>501 and 503 differ from their positive lots; 502 matches once its negative lot is left out.</summary>
    private static void Produtos(Cenario c)
    {
        c.Inserir("CADPRO", new { PROCOD = 501, PROREF = "REF501", PRONOME = "Parafuso Sextavado", PROATU = 10m, PRODISP = 8m });
        c.Inserir("CADPRO", new { PROCOD = 502, PROREF = "REF502", PRONOME = "Porca Borboleta", PROATU = 5m, PRODISP = 5m });
        c.Inserir("CADPRO", new { PROCOD = 503, PROREF = "REF503", PRONOME = "Arruela Lisa", PROATU = 7m, PRODISP = 7m });
        // Lot totals: 501 sums 9 against 10 and 8; 502 sums 5 with its -2 lot left out, matching 5
        // and 5; 503 sums 2 against 7 and 7.
        foreach (var (produto, quantidade) in new[] { (501, 4m), (501, 5m), (502, 5m), (502, -2m), (503, 2m) })
            c.Inserir("PROLOTE", new { PROCOD = produto, QTDE = quantidade });
    }

    /// <summary>
    /// Requires exactly one attachment named Analise_Estoque_x_Lote.pdf. It decodes the transfer
    /// encoding into memory and joins every word of every page with single spaces, so a table row
    /// reads as its cells in order.
    /// </summary>
    private static string TextoDoPdf(MimeMessage mensagem)
    {
        var anexo = Assert.Single(mensagem.Attachments.OfType<MimePart>());
        Assert.Equal("Analise_Estoque_x_Lote.pdf", anexo.FileName);
        using var pdf = new MemoryStream();
        anexo.Content.DecodeTo(pdf);
        using var documento = PdfDocument.Open(pdf.ToArray());
        return string.Join(" ", documento.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public void Divergencias_vao_em_pdf_para_a_lista_interna()
    {
        using var c = new Cenario().Empresa();
        c.Parametro(409, "S");
        Produtos(c);

        var r = Cenario.Programa("SALDOESTOQUEXLOTES");

        Assert.Equal(0, r.Codigo);
        var mensagem = Assert.Single(c.Mensagens());
        Assert.Contains("Divergências: Estoque x Lote", mensagem.Subject);
        Assert.Contains("interno1@empresa.example", mensagem.To.ToString());
        var texto = TextoDoPdf(mensagem);
        Assert.Contains("Brasa Comercio Ltda", texto);
        Assert.Contains("12.345.678/0001-95", texto);
        // Each row reads reference, name, PROATU, PRODISP, then the lot total: 10, 8 and 9 for
        // 501.
        Assert.Contains("REF501 Parafuso Sextavado 10 8 9", texto);
        Assert.Contains("REF503 Arruela Lisa 7 7 2", texto);
        // 502 is absent because its positive lot equals both of its stock figures.
        Assert.DoesNotContain("REF502", texto);
    }

    [Fact]
    public void Parametro_409_desligado_so_avisa()
    {
        using var c = new Cenario().Empresa();
        c.Parametro(409, "N");
        Produtos(c);

        var r = Cenario.Programa("SALDOESTOQUEXLOTES");

        Assert.Equal(0, r.Codigo);
        Assert.Contains("Parâmetro não permite análise de saldo x lotes.", r.Saida);
        Assert.Empty(c.Mensagens());
    }

    [Fact]
    public void Sem_argumento_faz_a_analise_o_alerta_nfce_e_mostra_a_ajuda()
    {
        using var c = new Cenario().Empresa();
        c.Parametro(409, "S");
        Produtos(c);
        // Caixa 41 is 6 days old and untransmitted, so the no-argument run should send a 5+ NFC-e
        // alert.
        c.Inserir("VEND", new { NCAIXA = 41, DTVENDA = DateTime.Today.AddDays(-6), MODELO_DOC = "65", CHAVE_ACESSO = "CHAVE41" });

        var r = Cenario.Programa();

        Assert.Equal(0, r.Codigo);
        var assuntos = c.Mensagens().Select(m => m.Subject).ToList();
        Assert.Equal(2, assuntos.Count);
        Assert.Contains(assuntos, a => a.Contains("Divergências: Estoque x Lote"));
        Assert.Contains(assuntos, a => a.StartsWith("[NFC-e 5+]"));
        Assert.Contains("Nenhum argumento foi informado", r.Saida);
        // One control-API report is expected per task, each with UTC timestamps ending in Z.
        var relatorios = c.Novos(Cenario.Apis + "/control-api.example").Select(a => JsonNode.Parse(File.ReadAllText(a))!).ToList();
        Assert.Equal(2, relatorios.Count);
        foreach (var relatorio in relatorios)
        {
            Assert.EndsWith("Z", (string?)relatorio["iniciadoEmUtc"]);
            Assert.EndsWith("Z", (string?)relatorio["finalizadoEmUtc"]);
        }
    }
}
