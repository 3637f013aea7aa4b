/*
 * Runs the program through Cenario with help, unknown-command and startup-failure inputs, and
 * checks the exit code and console text that each case produces.
 */
namespace BrasaLia.Tests;

public class InicioTests
{
    [Theory]
    [InlineData("HELP")]
    [InlineData("/?")]
    [InlineData("-h")]
    [InlineData("--help")]
    public void Ajuda_mostra_os_comandos_e_sai_com_zero(string comando)
    {
        // Each of the four spellings must reach the same help text, and that text must list the
        // reminder command.
        var r = Cenario.Programa(comando);

        Assert.Equal(0, r.Codigo);
        Assert.Contains("Guia de comandos suportados", r.Saida);
        Assert.Contains("REGUADECOBRANCA-PREVENCIMENTO", r.Saida);
    }

    [Fact]
    public void Comando_desconhecido_sai_com_um_e_mostra_a_ajuda()
    {
        // An unknown command still prints the help but exits with 1, so callers can tell it apart
        // from a plain help request.
        var r = Cenario.Programa("RELATORIO");

        Assert.Equal(1, r.Codigo);
        Assert.Contains("Comando 'RELATORIO' não identificado", r.Saida);
        Assert.Contains("Guia de comandos suportados", r.Saida);
    }

    [Fact]
    public void Sem_CAFISERVER_a_partida_para()
    {
        var pasta = Directory.CreateTempSubdirectory("brasalia-sem-cafiserver-").FullName;
        try
        {
            // Copies every file of the test output folder except CAFISERVER.txt, so this run
            // differs from a normal one only by that missing file.
            foreach (var arquivo in Directory.EnumerateFiles(AppContext.BaseDirectory).Where(a => Path.GetFileName(a) != "CAFISERVER.txt"))
                File.Copy(arquivo, Path.Combine(pasta, Path.GetFileName(arquivo)));

            var r = Cenario.ProgramaEm(pasta, "HELP");

            // Startup must stop before any command is handled, which is why the help text is
            // absent even though HELP was passed.
            Assert.NotEqual(0, r.Codigo);
            Assert.Contains("O arquivo CAFISERVER.txt não foi localizado", r.Saida);
            Assert.Contains("Falha de inicialização", r.Saida);
            Assert.DoesNotContain("Guia de comandos", r.Saida);
        }
        finally
        {
            // The recursive delete runs even when an assertion above throws.
            Directory.Delete(pasta, true);
        }
    }
}
