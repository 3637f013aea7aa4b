/*
 * Reads stored parameters: the e-mail settings, the slip folder, the switches and day counts for
 * the stock report and the payment reminders, and the credentials, log folders and options for the
 * 4Sales and GoFind exports.
 */
using BrasaLia.Domain.Queries.Result.Parametros;
namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface IParametroRepository
    {
        ConfiguracoesEmailQueryResult RetornaConfiguracoesEmail();
        string? CaminhoPastaBoletos();
        bool PermiteAnaliseSaldoEstoquexLote();
        bool PermiteReguaCobranca();
        int DiasParaAvisoReguaCobrancaPreVencimento();
        int DiasParaAvisoReguaCobrancaPosVencimento();
        bool EnviarAvisoReguaCobrancaNoVencimento();
        bool PermiteEnviarAvisoReguaCobrancaSemBoletoAnexo();
        bool PermiteIntegracao4SalesGalledor();
        string UsuarioIntegracao4SalesGalledor();
        string SenhaIntegracao4SalesGalledor();
        string CaminhoLogIntegracao4SalesGalledor();
        int NumeroDeDiasParaEnvio4SalesGalledor();
        int TipoDeAmbienteIntegracao4SalesGalledor();
        string CfopsDevolucaoTerceirosIntegracao4SalesGalledor();
        bool PermiteIntegracaoGoFind();
        string APIKeyIntegracaoGoFind();
        string CaminhoLogIntegracaoGoFind();
        /// <summary>
        /// The last GoFind send date is read as a DateTime but written back as a string, so callers
        /// must format it before calling the update.
        /// </summary>
        DateTime DataUltimoEnvioIntegracaoGoFind();
        void AtualizaDataUltimoEnvioIntegracaoGoFind(string dataUltimoEnvio);
        string FabricantesParaEnvioIntegracaoGoFind();
        bool PermiteEnvioValoresReferenteItemNotaFiscalGoFind();
        bool PermiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind();
        bool PermiteEnvioIdNFeParaGoFind();
        bool PermiteEnvioReposicaoEstoqueGoFind();
    }
}
