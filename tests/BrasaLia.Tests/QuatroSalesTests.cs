/*
 * Drives the 4SALES-GALLEDOR export end to end. Dados fills the parameters and one row per source
 * table. The program then writes five CSV files, keeps an audit copy of each in a dated folder
 * below c.Pasta, sends each to the homologation API folder and writes a daily log there. The tests
 * compare the sent files with their copies and read the movimento lines. They also switch the
 * enabled flag, the password and the return CFOP list, to see the send skipped or the purchase
 * line dropped.
 */
namespace BrasaLia.Tests;

public class QuatroSalesTests
{
    /// <summary>
    /// Sent files are read from this folder through Cenario.Novos.
    /// </summary>
    private const string Homologacao = Cenario.Apis + "/integracao.homolog.api.4sales.example";

    /// <summary>The 4Sales settings and one row for each of the five exports.</summary>
    private static void Dados(Cenario c, string habilitado = "S", string senha = "brasalia-4sales", string cfopsDevolucao = "1202")
    {
        c.Empresa();
        // 460 is the on/off flag that Integracao_desligada_nao_envia sets to N, and 462 is the
        // password that Senha_errada_nao_envia replaces.
        c.Parametro(460, habilitado);
        c.Parametro(461, "brasalia");
        c.Parametro(462, senha);
        // 464 points at the scenario folder, which is where the tests later read the log and the
        // audit copies.
        c.Parametro(464, c.Pasta);
        c.Parametro(465, "30");
        c.Parametro(498, "1");
        // 505 lists the return CFOPs; 1202 here lets the ESTPRO purchase line into movimento,
        // while N leaves it out.
        c.Parametro(505, cfopsDevolucao);
        c.Inserir("CADFAB", new { FABCOD = 707, FAB_GALLEDOR = "S" });
        c.Inserir("CADVEN", new { VENCOD = 705, VENNOME = "Vendedor Setecentos" });
        c.Inserir("VENFAB", new { VENCOD = 705, FABCOD = 707 });
        c.Inserir("CADPRO", new { PROCOD = 720, PROREF = "G720", PRONOME = "Filtro de Oleo", PROORI = "7891000000720", PROFAB = 707, PROATU = 12.5m, PRODISP = 12.5m, GERAR_DEMANDA = "S" });
        c.Inserir("CADCLI", new { CLICOD = 730, CLINOME = "Oficina Setecentos", CLICGC = "11222333000181", CLIEND = "Rua A", CLINR = "10", CLIBAIRRO = "Centro", CLICEP = "01000000", CIDCOD = 1, CLIMARCA = "Setecentos" });
        c.Inserir("CADCLI_DEMANDA", new { Y7_CLICOD = 730, Y7_PARCEIRO = "GALLEDOR" });
        c.Inserir("NATOPE", new { NATCOD = 5102, C4_CFOP_GOVERNO = "5102", RELAT_COMPR_VEND = "S" });
        c.Inserir("NATOPE", new { NATCOD = 1202, C4_CFOP_GOVERNO = "1202", RELAT_COMPR_VEND = "S" });
        // Sale side: invoice 740 refers to order 740 of seller 705 and to client 730, and its item
        // sells 3 of product 720 for 45.90 under CFOP 5102.
        c.Inserir("PEDRES", new { PEDNUM = 740, VENCOD = 705 });
        c.Inserir("NOTAFI", new { NOTANUM = "000740", NOTANUM_DISPLAY = "740", A3_NNF = 740, NOTADATA = DateTime.Today.AddDays(-2), CHNFE = "35261212345678000195550010000007401000007400", PEDNUM = 740, CLICOD = 730, CLICGC = "11222333000181" });
        c.Inserir("NOTAPRO", new { NOTANUM = "000740", NOTASEQ = 1, PROCOD = 720, PROQTD = 3m, VL_TOTAL_ITEM = 45.9m, NATOPE = 5102, A4_CFOP_GOVERNO = "5102" });
        // Purchase side: entry 760 from supplier 750 with note 555 books 1 of product 720 for
        // 15.30 under natureza 1202.
        c.Inserir("CADFOR", new { FORCOD = 750, FORCGC = "99888777000166" });
        c.Inserir("ESTRES", new { COMNUM = 760, COMFOR = 750, COMDATA = DateTime.Today.AddDays(-1), COMNOTA = 555, COMOBS = "NF" });
        c.Inserir("ESTPRO", new { CNUM = 760, CPRO = 720, NATCOD = 1202, CQTD = 1m, A7_VL_CONTABIL = 15.3m });
    }

    /// <summary>
    /// The log name carries the current date in yyyy-MM-dd form, matching the day of the run.
    /// </summary>
    private static string Log(Cenario c) => File.ReadAllText(Path.Combine(c.Pasta, $"4Sales&Galledor-logs-{DateTime.Now:yyyy-MM-dd}.txt"));

    [Fact]
    public void Gera_os_cinco_csv_e_envia_cada_um()
    {
        using var c = new Cenario();
        Dados(c);

        var r = Cenario.Programa("4SALES-GALLEDOR");

        Assert.Equal(0, r.Codigo);
        // Audit copies sit in year/month/day subfolders of Ultimos arquivos gerados under c.Pasta.
        var auditoria = Directory.GetFiles(Path.Combine(c.Pasta, "Ultimos arquivos gerados", DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd")));
        var enviados = c.Novos(Homologacao);
        Assert.Equal(5, auditoria.Length);
        Assert.Equal(5, enviados.Count);
        foreach (var tipo in new[] { "vendedores", "produtos", "estoque", "clientes", "movimento" })
        {
            // Sent names use the ddMMyyyy date and the (BRASA) suffix, and each sent file must be
            // byte-identical to its audit copy.
            var enviado = Assert.Single(enviados, e => Path.GetFileName(e) == $"{tipo}_{DateTime.Now:ddMMyyyy} (BRASA).csv");
            var copia = Assert.Single(auditoria, a => Path.GetFileName(a).StartsWith($"{tipo}_"));
            Assert.Equal(File.ReadAllBytes(copia), File.ReadAllBytes(enviado));
        }
        var movimento = File.ReadAllLines(enviados.Single(e => e.Contains("movimento_")));
        // Fields traced from Dados: company name, its CNPJ, seller 705 from order 740, client
        // CNPJ, PROORI of product 720, quantity 3 and value 45.90 with comma decimals, invoice
        // date, A3_NNF 740 and CFOP 5102.
        Assert.Contains($"Brasa Comercio Ltda;{Cenario.Cnpj};705;11222333000181;7891000000720;3,00;45,90;{DateTime.Today.AddDays(-2):dd/MM/yyyy};740;5102", movimento);
        // The purchase line has 0 as seller and the supplier CNPJ, then 1,00, 15,30, the entry
        // date, COMNOTA 555 and CFOP 1202.
        Assert.Contains($"Brasa Comercio Ltda;{Cenario.Cnpj};0;99888777000166;7891000000720;1,00;15,30;{DateTime.Today.AddDays(-1):dd/MM/yyyy};555;1202", movimento);
        Assert.Contains("Envio de arquivo Galledor bem-sucedido", Log(c));
    }

    [Fact]
    public void Cfops_de_devolucao_sem_codigo_enviam_o_movimento_so_com_vendas()
    {
        using var c = new Cenario();
        Dados(c, cfopsDevolucao: "N");

        Cenario.Programa("4SALES-GALLEDOR");

        // With 505 set to N the movimento file is still sent, holding the sale line but not the
        // purchase line.
        var movimento = File.ReadAllLines(Assert.Single(c.Novos(Homologacao), e => e.Contains("movimento_")));
        Assert.Contains(movimento, l => l.EndsWith(";740;5102"));
        Assert.DoesNotContain(movimento, l => l.EndsWith(";555;1202"));
    }

    [Fact]
    public void Senha_errada_nao_envia_e_registra_a_falha()
    {
        using var c = new Cenario();
        Dados(c, senha: "errada");

        Cenario.Programa("4SALES-GALLEDOR");

        // A rejected login leaves the upload folder empty and records the failure only in the log.
        Assert.Empty(c.Novos(Homologacao));
        Assert.Contains("Erro na autenticação Galledor", Log(c));
    }

    [Fact]
    public void Integracao_desligada_nao_envia()
    {
        using var c = new Cenario();
        Dados(c, habilitado: "N");

        var r = Cenario.Programa("4SALES-GALLEDOR");

        // Disabled integration is reported twice: on the console and, in different words, in the
        // log.
        Assert.Contains("Integração com a Galledor & 4Sales não habilitado.", r.Saida);
        Assert.Empty(c.Novos(Homologacao));
        Assert.Contains("Integração com a Galledor através da 4Sales desabilitada.", Log(c));
    }
}
