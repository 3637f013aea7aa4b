/*
 * Entry point that builds the service container and reads the stock-versus-lot permission from the
 * parameter repository. It then runs one operation, chosen by the trimmed first argument and
 * matched case-insensitively. With no argument it runs the default routine and then prints the
 * help, and the help aliases only print the help. Every exit path goes through Encerrar, which
 * pauses before the process ends. The return value is the exit code: 0 done, 1 unknown command, 2
 * repository missing, 3 cancelled, 99 any other exception.
 */
using System;
using System.Threading.Tasks;
using BrasaLia.CrossCutting;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infrastructure;
using BrasaLia.Domain.Interfaces.Services;
using BrasaLia.Domain.Interfaces.Services.External;
using BrasaLia.Infrastructure;
using BrasaLia.Infrastructure.Helpers;
using Microsoft.Extensions.DependencyInjection;

internal class Program
{
    private static async Task<int> Main(string[] args)
    {
        const string Versao = "1.6.2";
        // The version date is fixed in code and shown with the version in the opening banner; the
        // same value is later converted to UTC for the runtime context.
        DateTime DataVersao = DateTime.ParseExact("24/02/2026", "dd/MM/yyyy", null);
        TextPrintingHelper.Inicio(Versao + " | " + DataVersao.ToString("dd/MM/yyyy"));

        var serviceProvider = ConfiguraInjecaoDependencia(Versao, DataVersao);
        var parametroRepository = serviceProvider.GetService<IParametroRepository>();

        // This check runs before the try block, so it returns 2 directly; an exception from the
        // parameter read below is likewise not caught by the handlers of this method.
        if (parametroRepository == null)
        {
            TextPrintingHelper.SimplesMensagem("Erro", "Parâmetro Repository não encontrado.", false);
            Encerrar();
            return 2;
        }

        // Read once up front because both the default routine and the SALDOESTOQUEXLOTES command
        // depend on it.
        var permiteAnaliseSaldoEstoquexLote = parametroRepository.PermiteAnaliseSaldoEstoquexLote();

        // A null args array is treated as empty, and only the first argument is used; the rest are
        // ignored. For example, " gofind " is trimmed to "gofind", which uppercases to GOFIND.
        var argsNormalized = args ?? Array.Empty<string>();
        var hasArgs = argsNormalized.Length > 0;
        var op = hasArgs ? argsNormalized[0]?.Trim() ?? string.Empty : string.Empty;

        try
        {
            // Sem argumentos: executa o fluxo padrão e mostra HELP ao final
            if (!hasArgs)
            {
                // Only this path runs the default routine; if it throws, the general catch returns
                // 99 and the help is not shown.
                TextPrintingHelper.SimplesMensagem("Sem argumentos", "Nenhum argumento identificado. Executando o fluxo padrão e exibindo HELP.", true);
                ExecutarOperacoesPadrao(serviceProvider, permiteAnaliseSaldoEstoquexLote);
                ShowHelp(noArgs: true);
                Encerrar();
                return 0;
            }

            var normalized = op.ToUpperInvariant();
            // Help aliases are tested before the dispatch, so they return 0 instead of reaching
            // the default branch, which returns 1.
            if (normalized == "HELP" || normalized == "/?" || normalized == "-H" || normalized == "--HELP")
            {
                ShowHelp();
                Encerrar();
                return 0;
            }

            // Dispatch executa apenas UMA operação quando argumento reconhecido
            switch (normalized)
            {
                case "SALDOESTOQUEXLOTES":
                    // When the parameter forbids the analysis, the command only prints a warning
                    // and still exits with 0.
                    if (!permiteAnaliseSaldoEstoquexLote)
                    {
                        TextPrintingHelper.SimplesMensagem("Aviso", "Parâmetro não permite análise de saldo x lotes.", true);
                        break;
                    }
                    // Ensure turns a missing registration into an InvalidOperationException, which
                    // the general catch reports as exit code 99.
                    var cadpro = serviceProvider.GetService<ICadproService>(); Ensure(cadpro, "ICadproService");
                    TextPrintingHelper.SimplesMensagem("Execução", "Análise de saldo de estoque por lotes", true);
                    cadpro.AnaliseSaldoEstoquexLote();
                    break;

                case "NFCE-PENDENTES":
                    var vend = serviceProvider.GetService<IVendService>(); Ensure(vend, "IVendService");
                    TextPrintingHelper.SimplesMensagem("Execução", "Monitoramento NFC-e não transmitidas (Modelo 65)", true);
                    vend.ProcessarAlertaNfceNaoTransmitidas();
                    break;

                case "REGUADECOBRANCA-PREVENCIMENTO":
                case "REGUADECOBRANCA-POSVENCIMENTO":
                case "REGUADECOBRANCA-VENCIMENTO":
                    var regua = serviceProvider.GetService<IReguaCobrancaService>(); Ensure(regua, "IReguaCobrancaService");
                    // op is the trimmed original argument, so these case-insensitive comparisons
                    // pick the same command as the uppercase case label;
                    // REGUADECOBRANCA-VENCIMENTO is the one left for the else branch.
                    if (op.Equals("REGUADECOBRANCA-PREVENCIMENTO", StringComparison.OrdinalIgnoreCase))
                    {
                        TextPrintingHelper.SimplesMensagem("Execução", "Régua de Cobrança - Pré vencimento", true);
                        await regua.ExecutarReguaCobrancaPreVencimento();
                    }
                    else if (op.Equals("REGUADECOBRANCA-POSVENCIMENTO", StringComparison.OrdinalIgnoreCase))
                    {
                        TextPrintingHelper.SimplesMensagem("Execução", "Régua de Cobrança - Pós vencimento", true);
                        await regua.ExecutarReguaCobrancaPosVencimento();
                    }
                    else
                    {
                        TextPrintingHelper.SimplesMensagem("Execução", "Régua de Cobrança - No vencimento", true);
                        await regua.ExecutarReguaCobrancaNoVencimento();
                    }
                    break;

                case "4SALES-GALLEDOR":
                    var ext4sales = serviceProvider.GetService<I4SalesService>(); Ensure(ext4sales, "I4SalesService");
                    TextPrintingHelper.SimplesMensagem("Execução", "Integração Galledor / 4Sales", true);
                    await ext4sales.IntegracaoGalledorAsync();
                    break;

                case "GOFIND":
                    var goFindService = serviceProvider.GetService<IGoFindService>(); Ensure(goFindService, "IGoFindService");
                    TextPrintingHelper.SimplesMensagem("Execução", "Integração Nota Fiscal > GoFind", true);
                    // The two integration steps run in sequence; if the first throws, the second
                    // is skipped and the exit code is 99.
                    await goFindService.IntegracaoNotaFiscalGoFind();
                    TextPrintingHelper.SimplesMensagem("Execução", "Integração Reposição de Estoque > GoFind", true);
                    await goFindService.IntegracaoReposicaoEstoqueGoFind();
                    break;

                default:
                    // An unrecognised command prints the help and returns 1 without running any
                    // operation.
                    TextPrintingHelper.SimplesMensagem("Argumento não reconhecido", $"Comando '{op}' não identificado. Consulte HELP para ver as opções disponíveis.", false);
                    ShowHelp();
                    Encerrar();
                    return 1;
            }

            Encerrar();
            return 0;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is caught before the general handler, so it yields 3 rather than 99.
            TextPrintingHelper.SimplesMensagem("Cancelado", "Operação interrompida por solicitação.", true);
            Encerrar();
            return 3;
        }
        catch (Exception ex)
        {
            TextPrintingHelper.SimplesMensagem("Falha não tratada", ex.Message, false);
            Encerrar();
            return 99;
        }
    }

    /// <summary>
    /// Registers the runtime context first, then the service and repository registrations, and
    /// builds the provider. The version date is treated as local machine time and converted to UTC;
    /// for example, midnight in a zone three hours behind UTC becomes 03:00 UTC.
    /// </summary>
    private static ServiceProvider ConfiguraInjecaoDependencia(string versao, DateTime dataVersao)
    {
        var services = new ServiceCollection();

        // Normalização para UTC
        var dataVersaoUtc = DateTime.SpecifyKind(dataVersao, DateTimeKind.Local).ToUniversalTime();

        // Contexto de runtime com Host identificado
        services.AddSingleton<IRuntimeContext>(new RuntimeContext(
            versao: versao,
            dataVersaoUtc: dataVersaoUtc,
            host: Environment.MachineName
        ));

        // DI existente
        ConfigureService.Config(services);
        ConfigureRepository.Config(services);

        return services.BuildServiceProvider();
    }

    private static void Encerrar()
    {
        TextPrintingHelper.Encerramento();
        // The two-second pause leaves the closing banner visible before the process ends.
        System.Threading.Thread.Sleep(2000);
    }

    /// <summary>
    /// Accepts any object and throws only when it is null, naming the missing service in the
    /// message.
    /// </summary>
    private static void Ensure(object svc, string name)
    {
        if (svc == null) throw new InvalidOperationException($"Serviço {name} não disponível via DI.");
    }

    private static void ShowHelp(bool noArgs = false)
    {
        var header = noArgs
            ? "Nenhum argumento foi informado. Utilize um dos comandos abaixo (playbook operacional):"
            : "Guia de comandos suportados:";

        var body = @"
                        Comandos:

                          SALDOESTOQUEXLOTES
                              - Executa a análise de saldo de estoque por lotes (condicionado ao parâmetro de negócio).

                           NFCE-PENDENTES
                              - Monitora NFC-e (Modelo 65) não transmitidas e dispara alerta interno (15+ > 10+ > 5+).

                          REGUADECOBRANCA-PREVENCIMENTO
                              - Dispara comunicações de cobrança na janela de pré-vencimento.
                          REGUADECOBRANCA-POSVENCIMENTO
                              - Dispara comunicações de cobrança após o vencimento.
                          REGUADECOBRANCA-VENCIMENTO
                              - Dispara comunicações de cobrança exatamente no dia do vencimento.

                          4SALES-GALLEDOR
                              - Orquestra a integração Galledor & 4Sales (pipeline de sincronização).

                          GOFIND
                              - Integra envio de dados de Nota Fiscal para a plataforma GoFind.

                        Uso:
                          BrasaLia.exe SALDOESTOQUEXLOTES
                          BrasaLia.exe REGUADECOBRANCA-PREVENCIMENTO
                          BrasaLia.exe REGUADECOBRANCA-POSVENCIMENTO
                          BrasaLia.exe REGUADECOBRANCA-VENCIMENTO
                          BrasaLia.exe 4SALES-GALLEDOR
                          BrasaLia.exe GOFIND
                          BrasaLia.exe HELP | /? | -h | --help

                        Padrões:
                          • Sem argumentos: executa o fluxo padrão (apenas 'SALDOESTOQUEXLOTES' se habilitado) e exibe este HELP.";
        TextPrintingHelper.SimplesMensagemHelp(header, body);
        // The help stays on screen for five seconds; on the no-argument path Encerrar adds two
        // more, so about seven seconds pass before exit.
        System.Threading.Thread.Sleep(5000);
    }

    private static void ExecutarOperacoesPadrao(ServiceProvider serviceProvider, bool permiteAnaliseSaldoEstoquexLote)
    {
        // The stock-versus-lot analysis runs only when the parameter allows it and is skipped if
        // its service is not registered, whereas the NFC-e alert runs on every call.
        if (permiteAnaliseSaldoEstoquexLote)
        {
            serviceProvider.GetService<ICadproService>()?.AnaliseSaldoEstoquexLote();
        }

        // Rotina obrigatória de monitoramento NFC-e
        serviceProvider.GetService<IVendService>()
                       .ProcessarAlertaNfceNaoTransmitidas();
    }
}
