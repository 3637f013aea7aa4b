/*
 * Exercises the three billing-reminder commands against one unpaid title. Titulo seeds the
 * reminder parameters, client 610, title 620 and its boleto PDF. The program e-mails the client
 * and records the attempt in REGUACOBRANCA, and Registro620 reads that row back. The cases cover
 * sending with the boleto, a missing boleto with and without parameter 499, an invalid address,
 * and a paid title whose pending row is aborted while another title is sent.
 */
using MimeKit;

namespace BrasaLia.Tests;

public class ReguaCobrancaTests
{
    /// <summary>
    /// Property names repeat the selected REGUACOBRANCA columns. FD_MENSAGEM_LOG and FD_DATA_ENVIO
    /// are nullable because a row may lack them.
    /// </summary>
    private sealed record Registro(string FD_TIPO_DE_ENVIO, string FD_STATUS, int FD_QTD_DE_TENTATIVAS, string? FD_MENSAGEM_LOG, DateTime? FD_DATA_ENVIO);

    private const string Email = "financeiro@cliente.example";

    /// <summary>The reminder settings, a client and one unpaid title due in <paramref name="dias"/> days.</summary>
    private static void Titulo(Cenario c, int dias, string email = Email, bool comBoleto = true, bool semAnexo = false)
    {
        c.Empresa();
        c.Parametro(392, "S");
        c.Parametro(401, "3");
        c.Parametro(393, "2");
        c.Parametro(436, "S");
        // 398 is set to c.Pasta, the folder under which the boleto PDF is written below.
        c.Parametro(398, c.Pasta);
        // 499 set to S allows sending without an attachment when the boleto is missing.
        c.Parametro(499, semAnexo ? "S" : "N");
        c.Inserir("CADCLI", new { CLICOD = 610, CLINOME = "Cliente Seiscentos Ltda", CLIEMAILFINANCEIRO = email });
        c.Inserir("DUPREC", new { DUPRID = 620, CLICOD = 610, DUPRNUM = "000620-1", DUPRNUM_DISPLAY = "000620-1", DUPREMI = new DateTime(2025, 11, 3), DUPRVENC = DateTime.Today.AddDays(dias), DUPRVAL = 150.5m, E9_LINHA_DIGITAVEL = "23790.00000 00000.000000 1 1" });
        // Clears reminder rows left for title 620, so Registro620 finds only the row written by
        // this run.
        c.Limpar("DELETE FROM REGUACOBRANCA WHERE FD_DUPRID = 620");
        if (comBoleto)
        {
            // The boleto goes in a 2025 folder, the year of DUPREMI, and is named after DUPRNUM.
            // comBoleto false skips it to test the missing-file path.
            Directory.CreateDirectory(Path.Combine(c.Pasta, "2025"));
            File.WriteAllText(Path.Combine(c.Pasta, "2025", "000620-1.pdf"), "%PDF-1.4 boleto 000620-1");
        }
    }

    /// <summary>
    /// Assert.Single fails if the run wrote no row or more than one row for title 620.
    /// </summary>
    private static Registro Registro620(Cenario c) =>
        Assert.Single(c.Consultar<Registro>("SELECT FD_TIPO_DE_ENVIO, FD_STATUS, FD_QTD_DE_TENTATIVAS, FD_MENSAGEM_LOG, FD_DATA_ENVIO FROM REGUACOBRANCA WHERE FD_DUPRID = 620"));

    /// <summary>
    /// Days until due pick the command: 3 before, 0 on the day, -2 after. Each expects its own
    /// FD_TIPO_DE_ENVIO and subject text.
    /// </summary>
    [Theory]
    [InlineData("REGUADECOBRANCA-PREVENCIMENTO", 3, "PRE-VENCIMENTO", "Lembrete de Vencimento")]
    [InlineData("REGUADECOBRANCA-VENCIMENTO", 0, "VENCIMENTO", "Título(s) vencendo hoje")]
    [InlineData("REGUADECOBRANCA-POSVENCIMENTO", -2, "POS-VENCIMENTO", "Aviso de Títulos em Atraso")]
    public void Envia_o_aviso_com_o_boleto_e_registra_o_envio(string comando, int dias, string tipo, string assunto)
    {
        using var c = new Cenario();
        Titulo(c, dias);

        var r = Cenario.Programa(comando);

        Assert.Equal(0, r.Codigo);
        var mensagem = Assert.Single(c.Mensagens());
        Assert.Equal(Email, mensagem.To.Mailboxes.Single().Address);
        Assert.Contains(assunto, mensagem.Subject);
        Assert.Contains("Cliente Seiscentos Ltda", mensagem.HtmlBody);
        // 150,50 is DUPRVAL 150.5 in comma-decimal form.
        Assert.Contains("150,50", mensagem.HtmlBody);
        var anexo = Assert.Single(mensagem.Attachments.OfType<MimePart>());
        Assert.Equal("000620-1.pdf", anexo.FileName);
        var registro = Registro620(c);
        Assert.Equal(tipo, registro.FD_TIPO_DE_ENVIO);
        Assert.Equal("ENVIADO", registro.FD_STATUS);
        // The log starts with the COM form and a count of 1 attachment.
        Assert.StartsWith("Aviso de cobrança enviado COM boletos em anexo com sucesso. Anexos: 1.", registro.FD_MENSAGEM_LOG);
        Assert.NotNull(registro.FD_DATA_ENVIO);
    }

    [Fact]
    public void Boleto_ausente_registra_o_erro_e_nao_envia()
    {
        using var c = new Cenario();
        Titulo(c, 3, comBoleto: false);

        Cenario.Programa("REGUADECOBRANCA-PREVENCIMENTO");

        Assert.Empty(c.Mensagens());
        var registro = Registro620(c);
        // A missing boleto leaves the row PENDENTE with 1 attempt counted and no mail sent.
        Assert.Equal("PENDENTE", registro.FD_STATUS);
        Assert.Equal(1, registro.FD_QTD_DE_TENTATIVAS);
        Assert.StartsWith("Não foi possível localizar o(s) boleto(s)", registro.FD_MENSAGEM_LOG);
    }

    [Fact]
    public void Sem_boleto_e_com_499_ligado_envia_sem_anexo()
    {
        using var c = new Cenario();
        Titulo(c, 3, comBoleto: false, semAnexo: true);

        Cenario.Programa("REGUADECOBRANCA-PREVENCIMENTO");

        var mensagem = Assert.Single(c.Mensagens());
        // With 499 on, the missing boleto switches the subject and the log to the SEM form, which
        // counts titles instead of attachments.
        Assert.Contains("sem anexo", mensagem.Subject);
        Assert.Empty(mensagem.Attachments);
        var registro = Registro620(c);
        Assert.Equal("ENVIADO", registro.FD_STATUS);
        Assert.StartsWith("Aviso de cobrança enviado SEM boletos em anexo com sucesso. Títulos: 1.", registro.FD_MENSAGEM_LOG);
    }

    [Fact]
    public void Email_invalido_registra_o_erro_e_nao_envia()
    {
        using var c = new Cenario();
        // The doubled at sign makes the address invalid, and the log quotes it back verbatim.
        Titulo(c, 3, email: "financeiro@@cliente");

        Cenario.Programa("REGUADECOBRANCA-PREVENCIMENTO");

        Assert.Empty(c.Mensagens());
        var registro = Registro620(c);
        Assert.Equal("PENDENTE", registro.FD_STATUS);
        Assert.Equal(1, registro.FD_QTD_DE_TENTATIVAS);
        Assert.Equal("Não foi possível enviar os boletos por e-mail, pois os endereços de e-mail a seguir estão inválidos: financeiro@@cliente", registro.FD_MENSAGEM_LOG);
    }

    /// <summary>Paid titles are aborted in a run that has another title to send.</summary>
    [Fact]
    public void Titulo_pago_com_aviso_pendente_e_abortado()
    {
        using var c = new Cenario();
        Titulo(c, 3);
        // A second title, 621, for the same client is due in 3 days and has its own boleto, which
        // gives the run something to send.
        c.Inserir("DUPREC", new { DUPRID = 621, CLICOD = 610, DUPRNUM = "000621-1", DUPRNUM_DISPLAY = "000621-1", DUPREMI = new DateTime(2025, 11, 3), DUPRVENC = DateTime.Today.AddDays(3), DUPRVAL = 80m, E9_LINHA_DIGITAVEL = "23790.00000 00000.000000 2 1" });
        c.Limpar("DELETE FROM REGUACOBRANCA WHERE FD_DUPRID = 621");
        File.WriteAllText(Path.Combine(c.Pasta, "2025", "000621-1.pdf"), "%PDF-1.4 boleto 000621-1");
        // A pending PRE-VENCIMENTO row with 0 tries exists for 620 before the next line marks it
        // paid by setting DUPRPAG to today.
        c.Executar("INSERT INTO REGUACOBRANCA (FD_ID, FD_DUPRID, FD_TIPO_DE_ENVIO, FD_DATA_INCLUSAO, FD_STATUS, FD_QTD_DE_TENTATIVAS) VALUES (990620, 620, 'PRE-VENCIMENTO', CURRENT_TIMESTAMP, 'PENDENTE', 0)");
        c.Executar("UPDATE DUPREC SET DUPRPAG = CURRENT_DATE WHERE DUPRID = 620");

        Cenario.Programa("REGUADECOBRANCA-PREVENCIMENTO");

        // Only the boleto of 621 is attached, so the paid title was left out of the mail.
        Assert.Equal("000621-1.pdf", Assert.Single(Assert.Single(c.Mensagens()).Attachments.OfType<MimePart>()).FileName);
        var registro = Registro620(c);
        // The row for 620 ends ABORTADO with the paid-title message.
        Assert.Equal("ABORTADO", registro.FD_STATUS);
        Assert.Equal("O título foi pago, portanto o processo de envio de e-mail da régua de cobrança foi abortado.", registro.FD_MENSAGEM_LOG);
    }
}
