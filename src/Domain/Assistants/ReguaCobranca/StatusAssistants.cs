/*
 * Status strings stored in ReguaCobranca.FD_STATUS; they are mutable static fields, not constants.
 */
namespace BrasaLia.Domain.Assistants.ReguaCobranca
{
    class StatusAssistants
    {
        public static string Pendente = "PENDENTE";
        public static string Abortado = "ABORTADO";
        public static string Enviado = "ENVIADO";
    }
}
