namespace BrasaLia.Domain.Assistants.ReguaCobranca
{
    /// <summary>
    /// Holds the fixed Portuguese messages that report the outcomes of sending payment-reminder emails:
    /// bill folder or files not found, invalid or missing finance addresses, send failures, success
    /// with or without attachments, and an abort when the bill is already paid.
    /// </summary>
    public static class MensagemLogAssistants
    {
        public const string ErroLocalizacaoPastaBoletos = "A pasta de boletos não pôde ser localizada. Por favor, verifique o caminho configurado.";
        public const string ErroLocalizacaoBoletos = "Não foi possível localizar o(s) boleto(s). Verifique se os arquivos estão disponíveis no diretório correto."; public const string ErroEmailInvalido = "Não foi possível enviar os boletos por e-mail, pois os endereços de e-mail a seguir estão inválidos:";
        public const string ErroSemEmail = "Não foi possível enviar os boletos por e-mail, pois não existe e-mail do financeiro cadastrado no cliente.";
        public const string ErroEnviarEmail = "Não foi possível enviar os boletos para os seguintes e-mails:";
        public const string SucessoEnvioAvisoComBoletos = "Aviso de cobrança enviado COM boletos em anexo com sucesso. Anexos: ";
        public const string SucessoEnvioAvisoSemBoletos = "Aviso de cobrança enviado SEM boletos em anexo com sucesso. Títulos: ";
        public const string AbortoTituloPago = "O título foi pago, portanto o processo de envio de e-mail da régua de cobrança foi abortado.";
        /// <summary>
        /// Starts with a space so it can be appended directly after another message, with the recipient
        /// list following it.
        /// </summary>
        public const string SufixoDestinatarios = " Destinatários: ";

        /// <summary>
        /// Same text as the constant above, followed by the count and a trailing ". ". For example, 3
        /// gives "... Anexos: 3. ".
        /// </summary>
        public static string SucessoEnvioAvisoComBoletosDetalhado(int qtdAnexos)
        {
            return $"{SucessoEnvioAvisoComBoletos}{qtdAnexos}. ";
        }

        public static string SucessoEnvioAvisoSemBoletosDetalhado(int qtdTitulos)
        {
            return $"{SucessoEnvioAvisoSemBoletos}{qtdTitulos}. ";
        }
    }
}
