/*
 * Seeds NFC-e sales in VEND and runs NFCE-PENDENTES, checking which caixas reach the alert e-mail
 * and that a run report appears in the control API folder even when nothing is pending.
 */
using System.Text.Json.Nodes;

namespace BrasaLia.Tests;

public class NfcePendentesTests
{
    [Fact]
    public void Sem_pendencia_nao_manda_email_e_reporta_ao_controle()
    {
        using var c = new Cenario().Empresa();

        var r = Cenario.Programa("NFCE-PENDENTES");

        Assert.Equal(0, r.Codigo);
        Assert.Empty(c.Mensagens());
        // Exactly one report file must appear; for the no-pending case its status is expected to
        // be 2, along with the command name and the company CNPJ.
        var relatorio = JsonNode.Parse(File.ReadAllText(Assert.Single(c.Novos(Cenario.Apis + "/control-api.example"))))!;
        Assert.Equal("NFCE-PENDENTES", (string?)relatorio["comando"]);
        Assert.Equal(Cenario.Cnpj, (string?)relatorio["cnpj"]);
        Assert.Equal(2, (int)relatorio["status"]!);
    }

    [Fact]
    public void Alerta_da_faixa_mais_alta_leva_so_os_caixas_dela()
    {
        using var c = new Cenario().Empresa();
        // Worked case: 31 is 3 days old, below every band; 32 (7 days, N) and 33 (12 days, null)
        // are untransmitted; 34 is 20 days old but marked S. Only the 10+ alert is sent, and it
        // lists 33 alone, so 32 from the lower band and the transmitted 34 stay out.
        foreach (var (caixa, dias, transmitido) in new[] { (31, 3, (string?)null), (32, 7, "N"), (33, 12, null), (34, 20, "S") })
            c.Inserir("VEND", new { NCAIXA = caixa, DTVENDA = DateTime.Today.AddDays(-dias), MODELO_DOC = "65", CHAVE_ACESSO = $"CHAVE{caixa}", C2_NFCE_TRANSMITIDO = transmitido });

        var r = Cenario.Programa("NFCE-PENDENTES");

        Assert.Equal(0, r.Codigo);
        var mensagem = Assert.Single(c.Mensagens());
        Assert.StartsWith("[NFC-e 10+]", mensagem.Subject);
        Assert.Contains("interno1@empresa.example", mensagem.To.ToString());
        Assert.Contains(">33</td>", mensagem.HtmlBody);
        Assert.DoesNotContain(">31</td>", mensagem.HtmlBody);
        Assert.DoesNotContain(">32</td>", mensagem.HtmlBody);
        Assert.DoesNotContain(">34</td>", mensagem.HtmlBody);
    }
}
