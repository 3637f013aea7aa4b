/*
 * Registers data access in the dependency-injection container and stops start-up when the server
 * configuration file is missing. The logging and file helpers are added first because a throwaway
 * provider built from them runs the file check before anything else is registered. Once the check
 * passes, each scope gets a Firebird connection built from the file helper's connection string,
 * along with a scoped unit of work, the repositories and the control helper.
 */
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Helpers;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Database.Repository.External;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Infrastructure.Helpers;
using Microsoft.Extensions.DependencyInjection;
namespace BrasaLia.CrossCutting
{
    public static class ConfigureRepository
    {
        public static void Config(IServiceCollection services)
        {
            services.AddSingleton<ILogHelper, LogHelper>();

            services.AddSingleton<IFileHelper>(sp =>
            new FileHelper(sp.GetRequiredService<ILogHelper>())
            );

            // This provider holds only the two registrations made so far and is separate from the
            // application's final container, so the FileHelper it creates is a different instance
            // from the singleton resolved later.
            var provider = services.BuildServiceProvider();
            var fileChecker = provider.GetRequiredService<IFileHelper>();

            try
            {
                if (!fileChecker.FileExists())
                {
                    TextPrintingHelper.SimplesMensagem(
                        "Configuração ausente",
                        "O arquivo CAFISERVER.txt não foi localizado. A execução será interrompida.",
                        false
                    );

                    Thread.Sleep(4000);
                    // This throw lands in the catch below, so a missing file shows both messages
                    // and waits about eight seconds in total before the exception leaves Config.
                    throw new FileNotFoundException("CAFISERVER.txt não encontrado.");
                }
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Falha de inicialização",
                    $"Erro ao validar o ambiente: {ex.Message}",
                    false
                );

                Thread.Sleep(4000);
                throw;
            }

            // The factory runs once for each scope that asks for a DbConnection and reads the
            // connection string again each time; any failure is shown on the console, paused on,
            // then rethrown to the resolver.
            services.AddScoped<System.Data.Common.DbConnection>(sp =>
            {
                var conn = sp.GetRequiredService<IFileHelper>().ConnectionString();
                try
                {
                    return new FirebirdSql.Data.FirebirdClient.FbConnection(conn);
                }
                catch (Exception ex)
                {
                    TextPrintingHelper.SimplesMensagem(
                        "Falha de conexão",
                        $"Não foi possível abrir a conexão com o Firebird. " +
                        $"Detalhes: {ex.Message}",
                        false
                    );

                    Thread.Sleep(4000);
                    throw;
                }
            });

            services.AddScoped<IUnitOfWorkFirebird, RaldeVik.Database.UnitOfWorkFirebird>();
            services.AddScoped<IReguaCobrancaRepository, Database.Repository.ReguaCobrancaRepository>();
            services.AddScoped<ICadProRepository, Database.Repository.CadProRepository>();
            services.AddScoped<IParametroRepository, Database.Repository.ParametroRepository>();
            services.AddScoped<ICadEmpRepository, Database.Repository.CadEmpRepository>();
            services.AddScoped<I4SalesRepository, Database.Repository.External._4SalesRepository>();
            services.AddScoped<IGoFindRepository, Database.Repository.External.GoFindRepository>();
            services.AddScoped<IVendRepository, Database.Repository.VendRepository>();

            // The control helper is given the connection string itself, not the scoped
            // DbConnection above, plus the singleton log helper.
            services.AddScoped<IControleHelper>(sp =>
            {
                var logHelper = sp.GetRequiredService<ILogHelper>();
                return new Database.Helpers.ControleHelper(
                    sp.GetRequiredService<IFileHelper>().ConnectionString(),
                    logHelper
                );
            });
        }
    }
}
