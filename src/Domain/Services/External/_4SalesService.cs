/*
 * Builds five CSV exports for the manufacturer's analytics partner and sends each one through a
 * single send routine. IntegracaoGalledorAsync checks an enable flag, then runs sellers, products,
 * stock, customers and movements in that fixed order. Each export reads its rows from the
 * repository and maps them to string arrays that line up with a header. When nothing comes back,
 * it logs the fact, shows a console message and stops. EnviarCSVParaGalledorAsync checks the company
 * alias, the environment and the log folder, writes a dated audit copy, uploads the same bytes as
 * Base64 and prunes older files. Every step catches its own exceptions, so one failing export
 * never stops the next.
 */
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Database.Repository.External;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Services.External;
using BrasaLia.Domain.Queries.Result.External._4Sales;
using BrasaLia.Infrastructure.Helpers;
using System.Globalization;
using System.Text;

namespace BrasaLia.Domain.Services.External
{
    /// <summary>
    /// Holds no state besides its five injected collaborators, so every export reads fresh data and
    /// configuration each time it runs.
    /// </summary>
    internal class _4SalesService : I4SalesService
    {
        /// <summary>
        /// Source of every export's rows; its calls are synchronous and run inside the callers' try
        /// blocks, so a query exception is logged rather than thrown out.
        /// </summary>
        private readonly I4SalesRepository _4SalesRepository;
        /// <summary>
        /// Supplies the enable flag, day window, return CFOP list, environment type and output
        /// folder; each value is read at the moment it is needed, not cached.
        /// </summary>
        private readonly IParametroRepository _parametroRepository;
        /// <summary>
        /// Serves as both log sink and uploader: every failure path logs through it under one
        /// integration tag, and the send routine uses it for the Base64 upload.
        /// </summary>
        private readonly I4Sales _4Sales;
        private readonly ICadEmpRepository _cadEmpRepository;
        /// <summary>
        /// Used only for the closing cleanup of older files.
        /// </summary>
        private readonly IFileHelper _fileHelper;

        public _4SalesService(I4SalesRepository _4SalesRepository, IParametroRepository parametroRepository,
            I4Sales _4Sales, ICadEmpRepository cadEmpRepository, IFileHelper fileHelper)
        {
            this._4SalesRepository = _4SalesRepository;
            this._parametroRepository = parametroRepository;
            this._4Sales = _4Sales;
            this._cadEmpRepository = cadEmpRepository;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// Runs the exports one after another, each awaited before the next starts. Each export
        /// method swallows its own exceptions, and early exits return normally, so later exports
        /// still run when an earlier one fails or finds no data. Only the disabled flag stops the
        /// whole run.
        /// </summary>
        public async Task IntegracaoGalledorAsync()
        {  
            if (_parametroRepository.PermiteIntegracao4SalesGalledor())
            {              
                await GeraCSVVendedoresGalledorAsync();
                await GeraCSVProdutosGalledorAsync();
                await GeraCSVEstoqueGalledorAsync();
                await GerarCSVClientesGalledorAsync();
                await GerarCSVMovimentoAsync();
            }
            else
            {
                // A disabled integration is logged as information rather than as an error, and
                // nothing is generated or sent.
                await _4Sales.LogInfoAsync("Integração com a Galledor através da 4Sales desabilitada.",
                    new
                    {
                        Mensagem = "Verifique se o parâmetro 460 está habilitado no sistema TELNOTOR, acessando: Utilitários → Parâmetros de Implantação → Parâmetro 460.",
                        Data = DateTime.Now
                    }, "Galledor");

                TextPrintingHelper.SimplesMensagem("Mensagem", "Integração com a Galledor & 4Sales não habilitado. Verifique se há logs disponíveis para análise.", true);
            }
        }

        private async Task GeraCSVVendedoresGalledorAsync()
        {
            try
            {
                // An empty result ends this export without writing a file; a null result would
                // make Any throw, which lands in the catch below and is logged as an error.
                var vendedores = _4SalesRepository.VendedoresGalledor();

                if (!vendedores.Any())
                {
                    await _4Sales.LogInfoAsync(" Não foi possível obter os dados de vendedores da Galledor.",
                       new
                       {
                           Mensagem = @"Verifique se há vendedores relacionados ao fabricante na tabela VENFAB.
                                           Além disso, certifique-se de que o fabricante em questão possui o campo FAB_GALLEDOR devidamente marcado na tabela CADFAB.",
                           Metodo = "Vendedores",
                           Data = DateTime.Now
                       }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao obter dados de vendedores. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // Each row array must keep the header's column order and count; a null name
                // becomes an empty field so every line still has exactly two columns.
                await EnviarCSVParaGalledorAsync("vendedores", new[] { "CODIGO VENDEDOR", "NOME" },
                   vendedores.Select(v => new[] { v.VENCOD.ToString(), v.VENNOME?.Trim() ?? "" }));
            }
            catch (Exception ex)
            {
                // Logs the message, stack trace and method name, while the console only points to
                // the log. The row Select is deferred, so mapping exceptions surface inside the
                // send routine's loop and are caught there; this catch sees query failures and
                // anything thrown before the send.
                await _4Sales.LogInfoAsync(
                    "Erro ao gerar CSV de vendedores Galledor",
                    new
                    {
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Metodo = "GeraCSVVendedoresGalledorAsync",
                        Data = DateTime.Now
                    },
                    "Galledor"
                );

                TextPrintingHelper.SimplesMensagem("Erro", "Falha ao gerar ou enviar o CSV de vendedores. Verifique se há logs disponíveis para análise.", false);
            }
        }

        private async Task GeraCSVProdutosGalledorAsync()
        {
            try
            {
                // Same empty-result rule as the sellers export; products are keyed by PROORI
                // converted with ToString.
                var produtos = _4SalesRepository.ProdutosGalledor();

                if (!produtos.Any())
                {
                    await _4Sales.LogInfoAsync("Não foi possível obter os dados dos produtos da Galledor.",
                        new
                        {
                            Mensagem = @"Verifique se o fabricante possui o campo FAB_GALLEDOR marcado na tabela CADFAB.
                                 Além disso, certifique-se de que o produto está com o campo GERAR_DEMANDA ativo na CADPRO.",
                            Metodo = "Produtos",
                            Data = DateTime.Now
                        }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao obter dados de produtos. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                await EnviarCSVParaGalledorAsync("produtos", new[] { "CODIGO PRODUTO", "DESCRICAO" },
                        produtos.Select(p => new[] { p.PROORI.ToString(), p.PRONOME?.Trim() ?? "" }));
            }
            catch (Exception ex)
            {
                await _4Sales.LogInfoAsync(
                    "Erro ao gerar CSV de produtos Galledor",
                    new
                    {
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Metodo = "GeraCSVProdutosGalledorAsync",
                        Data = DateTime.Now
                    },
                    "Galledor"
                );

                TextPrintingHelper.SimplesMensagem("Erro", "Falha ao gerar ou enviar o CSV de produtos. Verifique se há logs disponíveis para análise.", false);
            }
        }

        private async Task GeraCSVEstoqueGalledorAsync()
        {
            try
            {
                var estoque = _4SalesRepository.EstoqueGalledor();

                if (!estoque.Any())
                {
                    await _4Sales.LogInfoAsync("Não foi possível obter os dados do estoque da Galledor.",
                       new
                       {
                           Mensagem = @"Verifique se o fabricante possui o campo FAB_GALLEDOR marcado na tabela CADFAB.
                                 Além disso, certifique-se de que o produto está com o campo GERAR_DEMANDA ativo na CADPRO.",
                           Metodo = "Estoque",
                           Data = DateTime.Now
                       }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao obter dados de estoque. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // Quantities use the pt-BR culture with the custom pattern 0.00, so a stock of
                // 1234.5 is written as 1234,50. That gives a comma decimal, two places and no
                // thousands separator, so the value never contains the semicolon delimiter. Dates
                // are written day first with a four-digit year.
                await EnviarCSVParaGalledorAsync("estoque", new[] { "DISTRIBUIDOR", "CODIGO PRODUTO", "QUANTIDADE", "DATA" },
                    estoque.Select(e => new[]
                    {
                        e.DISTRIBUIDOR.ToString(),
                        e.PROORI?.Trim() ?? "",
                        e.PROATU.ToString("0.00", new CultureInfo("pt-BR")),
                        e.DATA.ToString("dd/MM/yyyy")
                    }));
            }
            catch (Exception ex)
            {
                await _4Sales.LogInfoAsync(
                    "Erro ao gerar CSV de estoque Galledor",
                    new
                    {
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Metodo = "GeraCSVEstoqueGalledorAsync",
                        Data = DateTime.Now
                    },
                    "Galledor"
                );

                TextPrintingHelper.SimplesMensagem("Erro", "Falha ao gerar ou enviar o CSV de estoque. Verifique se há logs disponíveis para análise.", false);
            }
        }

        private async Task GerarCSVClientesGalledorAsync()
        {
            try
            {
                // Per the log hint, customer rows need both the manufacturer flag and a matching
                // demand record; with none found, the export stops here.
                var clientes = _4SalesRepository.ClientesGalledor();

                if (!clientes.Any())
                {
                    await _4Sales.LogInfoAsync("Não foi possível obter os dados dos clientes da Galledor.",
                       new
                       {
                           Mensagem = @"Verifique se o fabricante possui o campo FAB_GALLEDOR marcado na tabela CADFAB.
                                 Além disso, certifique-se de que existe um registro correspondente na tabela CLID_DEMANDA com o código do respectivo fabricante.",
                           Metodo = "Clientes",
                           Data = DateTime.Now
                       }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao obter dados dos clientes. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // The twelve header columns map one to one onto the twelve values below, in the
                // same order; text fields are trimmed and nulls become empty fields.
                await EnviarCSVParaGalledorAsync("clientes", new[] { "CODIGO DO CLIENTE", "CNPJ", "NOME", "ENDERECO", 
                    "NUMERO", "BAIRRO", "MUNICIPIO", "ESTADO", "NOME FANTASIA", "TIPO ESTABELECIMENTO", "CATEGORIA", "CEP" },
                        clientes.Select(c => new[]
                         {
                            c.CLICOD.ToString(),
                            c.CLICGC?.Trim() ?? "",
                            c.CLINOME?.Trim() ?? "",
                            c.CLIEND?.Trim() ?? "",
                            c.CLINR?.Trim() ?? "",
                            c.CLIBAIRRO?.Trim() ?? "",
                            c.CIDNOME?.Trim() ?? "",
                            c.UF?.Trim() ?? "",
                            c.CLIMARCA?.Trim() ?? "",
                            c.TIPO_ESTABELECIMENTO?.Trim() ?? "",
                            c.CATEGORIA?.Trim() ?? "",
                            c.CLICEP?.Trim() ?? ""
                         }));
            }
            catch (Exception ex)
            {
                await _4Sales.LogInfoAsync(
                    "Erro ao gerar CSV de clientes Galledor",
                    new
                    {
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Metodo = "GerarCSVClientesGalledorAsync",
                        Data = DateTime.Now
                    },
                    "Galledor"
                );

                TextPrintingHelper.SimplesMensagem("Erro", "Falha ao gerar ou ao enviar o CSV de clientes. Verifique se há logs disponíveis para análise.", false);
            }
        }

        /// <summary>
        /// Public, so it can also run on its own outside the gated sequence, in which case the
        /// enable flag in IntegracaoGalledorAsync is not checked. It sends sales plus, when return
        /// CFOPs are configured, incoming return notes, all in one file.
        /// </summary>
        public async Task GerarCSVMovimentoAsync()
        {
            try
            {
                // The day count sets the query window from today back that many days, per the
                // logged explanation; zero or a negative value stops the export before any query.
                int diasParaEnvio = _parametroRepository.NumeroDeDiasParaEnvio4SalesGalledor();

                if (diasParaEnvio <= 0)
                {
                    TextPrintingHelper.SimplesMensagem("Aviso", "Número de dias considerados para envio ao parceiro não especificado. - Parâmetro: 465. Detalhes foram registrados no log.", false);

                    await _4Sales.LogInfoAsync("Não foi possível obter os dias para envio ao parceiro.",
                        new
                        {
                            Mensagem = @"Verifique o valor do parâmetro 465 (número de dias considerados para envio ao parceiro).
                                 Esse parâmetro é utilizado como base para a busca dos dados, sendo aplicado da seguinte forma:
                                 CURRENT_DATE - diasParaEnvio até CURRENT_DATE.",
                            Metodo = "GerarCSVMovimentoAsync",
                            Data = DateTime.Now
                        }, "Galledor");

                    return;
                }

                // Busca principal (vendas)

                var movimentoVendas = _4SalesRepository.MovimentoDeVendasGalledor(diasParaEnvio) ?? Enumerable.Empty<MovimentoDeVendasQueryResult>();
                // Starts empty so that, with no return CFOPs configured, the file carries only
                // sales rows and the emptiness check below still works.
                IEnumerable<MovimentoDeEntradasQueryResult> movimentoEntradas = Enumerable.Empty<MovimentoDeEntradasQueryResult>();

                // CFOPs de devolução para leitura dos movimentos de entrada
                var cfopDevolucaoParametro = _parametroRepository.CfopsDevolucaoTerceirosIntegracao4SalesGalledor();
                // The parameter is a comma list: ' 1202, ,2202 ' splits into '1202', ' ' and
                // '2202'; trimming and the blank filter drop the middle entry, and the join yields
                // '1202, 2202', which the repository receives as one string.
                if (!string.IsNullOrWhiteSpace(cfopDevolucaoParametro))
                {
                    var cfopsDevolucao = cfopDevolucaoParametro
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(cfop => cfop.Trim())
                        .Where(cfop => !string.IsNullOrWhiteSpace(cfop));

                    var cfopsFormatados = string.Join(", ", cfopsDevolucao);

                    // A parameter made only of commas and spaces joins to an empty string, so the
                    // entries query is skipped just as if nothing were configured.
                    if (!string.IsNullOrWhiteSpace(cfopsFormatados))
                    {
                        movimentoEntradas = _4SalesRepository.MovimentoDeEntradasGalledor(diasParaEnvio, cfopsFormatados) ?? Enumerable.Empty<MovimentoDeEntradasQueryResult>();

                        // Finding no return notes is only logged as information; the export goes
                        // on with sales alone.
                        if (!movimentoEntradas.Any())
                        {
                            await _4Sales.LogInfoAsync("Nenhum movimento de entrada (devolução de terceiros) Galledor encontrado.",
                                    new
                                    {
                                        Mensagem = @"Foram encontrados CFOPs configurados para devolução, porém não há notas de entrada
                                         compatíveis na janela de dias considerada.",
                                        Metodo = "GerarCSVMovimentoAsync",
                                        DiasParaEnvio = diasParaEnvio,
                                        CfopsConfigurados = cfopDevolucaoParametro,
                                        Data = DateTime.Now
                                    }, "Galledor");
                        }
                    }
                }

                // The export is abandoned only when both sources are empty; either one alone is
                // enough to produce a file.
                if (!movimentoVendas.Any() && !movimentoEntradas.Any())
                {
                    await _4Sales.LogInfoAsync("Não foi possível obter o movimento Galledor (vendas e entradas).",
                            new
                            {
                                Mensagem = @"Não foram encontradas vendas nem entradas (devolução de terceiros) para o fabricante Galledor.
                                 Verifique se o fabricante possui o campo FAB_GALLEDOR marcado na tabela CADFAB,
                                 se os produtos estão com GERAR_DEMANDA = 'S' na CADPRO e se existem movimentos na janela de dias configurada.",
                                Metodo = "GerarCSVMovimentoAsync",
                                DiasParaEnvio = diasParaEnvio,
                                CfopsDevolucaoConfigurados = cfopDevolucaoParametro,
                                Data = DateTime.Now
                            }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao obter dados de movimento (vendas/entradas) Galledor. Detalhes foram registrados no log.", false);

                    return;
                }

                // Sales rows follow the ten-column header passed below, with the customer document
                // in the fourth column and the line total in the seventh.
                var movimentoVendasLinhas = movimentoVendas.Select(m => new[]
                {
                    m.DISTRIBUIDOR?.Trim() ?? "",
                    m.CNPJ?.Trim() ?? "",
                    m.VENCOD.ToString(),
                    m.CLICGC?.Trim() ?? "",
                    m.PROORI?.Trim() ?? "",
                    m.PROQTD.ToString("0.00", new CultureInfo("pt-BR")),
                    m.VL_TOTAL_ITEM.ToString("0.00", new CultureInfo("pt-BR")),
                    m.NOTADATA.ToString("dd/MM/yyyy"),
                    m.A3_NNF.ToString(),
                    m.A4_CFOP_GOVERNO?.Trim() ?? ""
                });

                // For returns, the customer-document column carries FORCGC and the value column
                // the accounting amount A7_VL_CONTABIL, while date and note number come from
                // COMDATA and COMNOTA. This lets both kinds of movement share the same columns.
                var movimentoEntradasLinhas = movimentoEntradas.Select(e => new[]
                {
                    e.DISTRIBUIDOR?.Trim() ?? "",
                    e.CNPJ?.Trim() ?? "",
                    e.VENCOD.ToString(),
                    e.FORCGC?.Trim() ?? "",
                    e.PROORI?.Trim() ?? "",
                    e.CQTD.ToString("0.00", new CultureInfo("pt-BR")),
                    e.A7_VL_CONTABIL.ToString("0.00", new CultureInfo("pt-BR")),
                    e.COMDATA.ToString("dd/MM/yyyy"),
                    e.COMNOTA.ToString(),
                    e.C4_CFOP_GOVERNO?.Trim() ?? ""
                });

                // Concat is deferred, so neither projection runs until the send routine enumerates
                // the rows while building the CSV; sales rows always come before return rows.
                var linhas = movimentoVendasLinhas.Concat(movimentoEntradasLinhas);

                await EnviarCSVParaGalledorAsync("movimento",
                    new[] { "DISTRIBUIDOR", "CNPJ", "CODIGO VENDEDOR", "CLIENTE CNPJCPF", "CODIGO PRODUTO", "QUANTIDADE", "VALOR TOTAL", "DATA", "NUMERO NOTA", "CFOP" },
                    linhas);
            }
            catch (Exception ex)
            {
                await _4Sales.LogInfoAsync(
                    "Erro ao gerar CSV do movimento Galledor (vendas/entradas)",
                    new
                    {
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Metodo = "GerarCSVMovimentoAsync",
                        Data = DateTime.Now
                    },
                    "Galledor"
                );

                TextPrintingHelper.SimplesMensagem("Erro", "Falha ao gerar ou ao enviar o CSV de movimento (vendas/entradas) da Galledor. Detalhes foram registrados no log.", false);
            }
        }

        /// <summary>
        /// Takes the export name, which becomes the file-name prefix and the upload type, plus the
        /// header and rows. Configuration problems are logged and end with a plain return, so the
        /// caller sees no exception and moves on to its next export.
        /// </summary>
        private async Task EnviarCSVParaGalledorAsync(string tipo, string[] cabecalhos, IEnumerable<string[]> linhas)
        {
            try
            {
                // The alias is checked before anything else; without it no file is built, written
                // or sent.
                var empresaApelido = _cadEmpRepository.ApelidoEmpresa();

                if (string.IsNullOrEmpty(empresaApelido))
                {
                    await _4Sales.LogInfoAsync("Erro ao localizar o apelido da empresa",
                        new
                        {
                            Metodo = "EnviarCSVParaGalledorAsync",
                            Tipo = tipo,
                            Erro = "Não foi possível localizar o apelido da empresa. Verifique a tabela CADEMP, campo: E4_BI_APELIDO_EMPRESA",
                            Data = DateTime.Now
                        }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao localizar o apelido da empresa. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // Only 1 and 2 are accepted; the value is passed unchanged to the upload.
                int tipoAmbiente = _parametroRepository.TipoDeAmbienteIntegracao4SalesGalledor();
                if (tipoAmbiente <= 0 || tipoAmbiente > 2)
                {
                    await _4Sales.LogInfoAsync("Erro ao localizar o tipo de ambiente para integração com a Galledor",
                        new
                        {
                            Metodo = "EnviarCSVParaGalledorAsync",
                            Tipo = tipo,
                            Erro = "Tipo de ambiente inválido. Verifique o parâmetro 498.",
                            Data = DateTime.Now
                        }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao localizar o tipo de ambient para integração com a Galledor. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // The upload name follows tipo_ddMMyyyy (ALIAS).csv, with the alias upper-cased
                // invariantly. For tipo estoque and alias abc, it is estoque_, then day, month and
                // year digits, then ' (ABC).csv'.
                var nomeArquivo = $"{tipo}_{DateTime.Now:ddMMyyyy} ({empresaApelido.ToUpperInvariant()}).csv";
                var sb = new StringBuilder();

                // Writes the header first, then one line per row, with fields joined by semicolons
                // and no quoting; AppendLine ends each line with Environment.NewLine.
                sb.AppendLine(string.Join(";", cabecalhos));
                foreach (var linha in linhas)
                    sb.AppendLine(string.Join(";", linha));

                // The log folder is checked only after the CSV text is built, so the row
                // enumeration has already run when this check fails.
                string caminhoSalvo = _parametroRepository.CaminhoLogIntegracao4SalesGalledor();
                if (string.IsNullOrWhiteSpace(caminhoSalvo))
                {
                    await _4Sales.LogInfoAsync("Erro ao localizar o caminho de log da integração",
                        new
                        {
                            Metodo = "EnviarCSVParaGalledorAsync",
                            Tipo = tipo,
                            Erro = "Caminho de log não configurado. Verifique o parâmetro responsável pelo diretório de log da integração.",
                            Data = DateTime.Now
                        }, "Galledor");

                    TextPrintingHelper.SimplesMensagem("Erro", "Falha ao localizar o caminho de log da integração. Verifique se há logs disponíveis para análise.", false);

                    return;
                }

                // Audit copies go under the log folder in Ultimos arquivos gerados/yyyy/MM/dd;
                // CreateDirectory also creates any missing year and month levels.
                var pastaUltimosArquivos = Path.Combine(caminhoSalvo, "Ultimos arquivos gerados");
                var dtHoje = DateTime.Now;
                var pastaDataAtual = Path.Combine(pastaUltimosArquivos, dtHoje.ToString("yyyy"), dtHoje.ToString("MM"), dtHoje.ToString("dd"));

                if (!Directory.Exists(pastaDataAtual))
                {
                    Directory.CreateDirectory(pastaDataAtual);
                }

                // Appending the time down to milliseconds keeps copies from repeated runs on the
                // same day apart. A run at 14:30:05.127 turns the upload name estoque_…(ABC).csv
                // into estoque_…(ABC)_143005_127.csv.
                var nomeArquivoAuditoria = $"{Path.GetFileNameWithoutExtension(nomeArquivo)}_{dtHoje:HHmmss_fff}.csv";
                var caminhoCompletoAuditoria = Path.Combine(pastaDataAtual, nomeArquivoAuditoria);

                // ISO-8859-1 is used for both the disk copy and the upload bytes, so the two carry
                // identical content; characters outside that code page are replaced during
                // encoding.
                await File.WriteAllTextAsync(caminhoCompletoAuditoria, sb.ToString(), Encoding.GetEncoding("ISO-8859-1"));

                // Printed right after the disk write and before the upload, so it confirms only
                // that the audit copy exists.
                TextPrintingHelper.SimplesMensagem("Sucesso",
                    $"Arquivo de {tipo} gerado com sucesso, você pode consultar o arquivo {nomeArquivoAuditoria} gerado na pasta:" +
                    $"{caminhoCompletoAuditoria}",
                true);

                var base64 = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(sb.ToString()));

                // The upload uses the name without the time suffix. A false result only changes
                // the console message; there is no retry, and the cleanup below runs either way.
                bool enviado = await _4Sales.EnviarArquivoBase64GalledorAsync(base64, nomeArquivo, tipo, tipoAmbiente);
                if (enviado)
                    TextPrintingHelper.SimplesMensagem("Sucesso", $"Arquivo '{nomeArquivo}' enviado com sucesso para a Galledor.", true);
                else
                    TextPrintingHelper.SimplesMensagem("Erro", $"Falha ao enviar o arquivo '{nomeArquivo}' para a Galledor. Verifique se há logs disponíveis para análise.",
                        false);

                // Prunes every direct subfolder of the log folder except the audit folder, whose
                // name is matched ignoring case, passing 40 to the helper. Any exception here is
                // discarded, so a cleanup problem never reaches the outer catch or the log.
                try
                {
                    var subPastas = Directory.GetDirectories(caminhoSalvo);

                    foreach (var pasta in subPastas)
                    {
                        var dirInfo = new DirectoryInfo(pasta);

                        if (!dirInfo.Name.Equals("Ultimos arquivos gerados", StringComparison.OrdinalIgnoreCase))
                        {
                            _fileHelper.LimparArquivosAntigos(pasta, 40);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Catches write, encoding, upload and row-mapping exceptions for this export;
                // since nothing is rethrown, the caller's own catch does not fire for them.
                await _4Sales.LogInfoAsync($"Erro ao enviar CSV '{tipo}' para Galledor",
                    new
                    {
                        Metodo = "EnviarCSVParaGalledorAsync",
                        Tipo = tipo,
                        Erro = ex.Message,
                        StackTrace = ex.StackTrace,
                        Data = DateTime.Now
                    }, "Galledor");

                TextPrintingHelper.SimplesMensagem("Erro", $"Erro ao preparar o envio de '{tipo}' para a Galledor.",
                    false);
            }
        }
    }
}
