/*
 * End-to-end tests of the GOFIND run. Each test builds a Cenario with the GoFind parameters,
 * manufacturer 807, one product, one customer and one invoice with one item, then runs the program
 * with the GOFIND argument. Afterwards it inspects the invoice batch and the stock body stored by
 * ExternalApis, the spreadsheet and dated log in the scenario folder, and parameter 325 in the
 * database. Three variants each change a single setting to cover a person as recipient, a
 * manufacturer list ending in a comma, and a last-send date of today.
 */
using System.Text.Json.Nodes;
using ClosedXML.Excel;

namespace BrasaLia.Tests;

public class GoFindTests
{
    /// <summary>
    /// ExternalApis stores bodies in a folder named after the request host, so GoFind posts land
    /// here.
    /// </summary>
    private const string GoFind = Cenario.Apis + "/app.gofind.online";

    /// <summary>The GoFind settings, one invoice of manufacturer 807 and its product in stock.</summary>
    private static void Dados(Cenario c, string fabricantes = "807", int diasDesdeUltimoEnvio = 10)
    {
        c.Empresa();
        c.Parametro(324, "S");
        c.Parametro(322, "brasalia-gofind-key");
        c.Parametro(323, fabricantes);
        // Parameter 325 is written in dd/MM/yyyy form. With the default of 10 days, the invoice
        // dated two days ago is later than it.
        c.Parametro(325, DateTime.Today.AddDays(-diasDesdeUltimoEnvio).ToString("dd/MM/yyyy"));
        // Parameter 326 points at the scenario folder, which is where the tests look for the
        // spreadsheet and the log.
        c.Parametro(326, c.Pasta);
        c.Parametro(476, "S");
        c.Parametro(497, "N");
        c.Parametro(501, "S");
        c.Parametro(504, "S");
        c.Inserir("CADFAB", new { FABCOD = 807, FAB_GALLEDOR = "N" });
        c.Inserir("CADPRO", new { PROCOD = 820, PROREF = "GF820", PRONOME = "Pastilha de Freio", PROORI = "7891000000820", PROFAB = 807, PROATU = 14m, PRODISP = 14m });
        c.Inserir("CADCLI", new { CLICOD = 830, CLINOME = "Auto Pecas Oitocentos", CLICGC = "11222333000181", CLIMARCA = "Oitocentos", CLIEMAILNFE = "nfe@oitocentos.test" });
        // NOTANUM is zero-padded, while NOTANUM_DISPLAY holds 840, the value the first test
        // expects in ide/nNF.
        c.Inserir("NOTAFI", new { NOTANUM = "000840", NOTANUM_DISPLAY = "840", NOTADATA = DateTime.Today.AddDays(-2), B_SERIE = "1", CHNFE = "35261212345678000195550010000008401000008400", CLICOD = 830, CLICGC = "11222333000181", CLINOME = "Auto Pecas Oitocentos", CLIFONE = "(11) 9999-0000", CLIUF = "SP" });
        // 4 units at 25.5 give the item total of 102. The first test expects these values
        // serialized as 4, 25.5 and 102, with no trailing zeros.
        c.Inserir("NOTAPRO", new { NOTANUM = "000840", NOTASEQ = 1, PROCOD = 820, PROREF = "GF820", PRONOME = "Pastilha de Freio", PROCLASS = "87083090", PROUNID = "UN", PROQTD = 4m, PROVALOR = 25.5m, VL_TOTAL_ITEM = 102m, NATOPE = 5102 });
    }

    /// <summary>The single invoice (infNFe) of the one invoice batch that GoFind received.</summary>
    private static JsonNode NotaEnviada(Cenario c)
    {
        // The assertion fails unless exactly one new file starting with invoice- exists and its
        // array holds exactly one invoice.
        var notas = JsonNode.Parse(File.ReadAllText(Assert.Single(c.Novos(GoFind), a => Path.GetFileName(a).StartsWith("invoice-"))))!.AsArray();
        return Assert.Single(notas)!["nfeProc"]!["NFe"]!["infNFe"]!;
    }

    /// <summary>
    /// The log name carries today's date in yyyy-MM-dd form, taken when the assertion runs.
    /// </summary>
    private static string Log(Cenario c) => File.ReadAllText(Path.Combine(c.Pasta, $"GoFind&Invoice-logs-{DateTime.Now:yyyy-MM-dd}.txt"));

    [Fact]
    public void Envia_as_notas_a_planilha_a_data_e_a_reposicao()
    {
        using var c = new Cenario();
        Dados(c);

        var r = Cenario.Programa("GOFIND");

        Assert.Equal(0, r.Codigo);
        var nota = NotaEnviada(c);
        Assert.Equal("840", (string?)nota["ide"]!["nNF"]);
        Assert.Equal(Cenario.Cnpj, (string?)nota["emit"]!["CNPJ"]);
        Assert.Equal("11222333000181", (string?)nota["dest"]!["CNPJ"]);
        var produto = Assert.Single(nota["det"]!.AsArray())!["prod"]!;
        Assert.Equal("GF820", (string?)produto["cProd"]);
        Assert.Equal("4", (string?)produto["qCom"]);
        Assert.Equal("25.5", (string?)produto["vUnCom"]);
        Assert.Equal("102", (string?)produto["vProd"]);

        using (var planilha = new XLWorkbook(Path.Combine(c.Pasta, "Ultimos dados exportados", "GoFind_UltimosDados.xlsx")))
            Assert.Contains(planilha.Worksheets.SelectMany(w => w.CellsUsed()), celula => celula.GetString() == "Pastilha de Freio");

        // The test expects parameter 325 to end as the invoice date (two days ago) in dd.MM.yyyy
        // form, a different separator from the dd/MM/yyyy written by Dados.
        Assert.Equal(DateTime.Today.AddDays(-2).ToString("dd.MM.yyyy"), c.Consultar<string>("SELECT M6_VALOR FROM PARAMETRO WHERE M6_ID = 325").Single());

        var estoque = JsonNode.Parse(File.ReadAllText(Assert.Single(c.Novos(GoFind), a => Path.GetFileName(a).StartsWith("product-stock-reposition-"))))!;
        var item = Assert.Single(estoque["products"]!.AsArray())!;
        Assert.Equal("7891000000820", (string?)item["product_id"]);
        Assert.Equal(Cenario.Cnpj, (string?)item["store_id"]);
        // The quantity 14 matches PRODISP and PROATU from Dados. The product_id is the product's
        // PROORI, and store_id is the company CNPJ.
        Assert.Equal(14, (int)item["quantity"]!);
    }

    [Fact]
    public void Pessoa_fisica_leva_a_inscricao_estadual()
    {
        using var c = new Cenario();
        Dados(c);
        // Setting 497 to S while giving the invoice an 11-digit CLICGC and a CLIINS makes the test
        // expect both CPF and IE in dest.
        c.Parametro(497, "S");
        c.Executar("UPDATE NOTAFI SET CLICGC = '52998224725', CLIINS = '110042490114' WHERE NOTANUM = '000840'");

        Cenario.Programa("GOFIND");

        var destinatario = NotaEnviada(c)["dest"]!;
        Assert.Equal("52998224725", (string?)destinatario["CPF"]);
        Assert.Equal("110042490114", (string?)destinatario["IE"]);
    }

    [Fact]
    public void Lista_de_fabricantes_com_virgula_no_fim_nao_envia()
    {
        using var c = new Cenario();
        Dados(c, fabricantes: "807,");

        Cenario.Programa("GOFIND");

        // A manufacturer list ending in a comma must stop every post: no file at all appears under
        // the GoFind folder, and the reason is written to the day's log.
        Assert.Empty(c.Novos(GoFind));
        Assert.Contains("Parâmetro 323 inválido (lista com vírgula no final).", Log(c));
    }

    [Fact]
    public void Ultimo_envio_hoje_nao_envia_notas()
    {
        using var c = new Cenario();
        // With 0 days, parameter 325 starts out as today's date.
        Dados(c, diasDesdeUltimoEnvio: 0);

        var r = Cenario.Programa("GOFIND");

        Assert.Contains("Não é possível processar documentos com a data de hoje.", r.Saida);
        Assert.DoesNotContain(c.Novos(GoFind), a => Path.GetFileName(a).StartsWith("invoice-"));
        // Only invoice files are ruled out, so a stock post is not checked. Parameter 325 must
        // still read today's date in the dd/MM/yyyy form written by Dados.
        Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), c.Consultar<string>("SELECT M6_VALOR FROM PARAMETRO WHERE M6_ID = 325").Single());
    }
}
