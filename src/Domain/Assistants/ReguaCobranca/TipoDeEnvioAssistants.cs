/*
 * Send-type labels for a billing reminder: before, on or after the due date.
 */
namespace BrasaLia.Domain.Assistants.ReguaCobranca
{
    public class TipoDeEnvioAssistants
    {
        public static string PreVencimento = "PRE-VENCIMENTO";
        public static string PosVencimento = "POS-VENCIMENTO";
        public static string Vencimento = "VENCIMENTO";
    }
}
