/*
 * Tracks one billing reminder send for a receivable record: its send type, status, attempt count,
 * log message and send time. Callers build it with an initial status and assign its id through
 * setId. They then report each outcome through the SetMensagemLog methods, which move the status
 * to ENVIADO or ABORTADO.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BrasaLia.Domain.Assistants.ReguaCobranca;

namespace BrasaLia.Domain.Entities
{
    public class ReguaCobranca
    {
        [Column("FD_ID")]
        public int FD_ID { get; private set; }
        [Column("FD_DUPRID")]
        public int FD_DUPRID { get; private set; }
        [Column("FD_TIPO_DE_ENVIO")]
        public string? FD_TIPO_DE_ENVIO { get; private set; }
        [Column("FD_DATA_INCLUSAO")]
        public DateTime FD_DATA_INCLUSAO { get; private set; }
        [Column("FD_STATUS")]
        public string? FD_STATUS { get; private set; }
        [Column("FD_QTD_DE_TENTATIVAS")]
        public int FD_QTD_DE_TENTATIVAS { get; private set; }
        [Column("FD_MENSAGEM_LOG")]
        public string? FD_MENSAGEM_LOG { get; private set; }
        [Column("FD_DATA_ENVIO")]
        public DateTime? FD_DATA_ENVIO { get; private set; }

        public ReguaCobranca()
        {
            
        }
        /// <summary>
        /// The attempt count always starts at zero, and FD_DATA_ENVIO stays null until a success.
        /// </summary>
        public ReguaCobranca(int duprecId, string tipoDeEnvio, DateTime dataInclusao, string status, string mensagemLog)
        {
           
            FD_DUPRID = duprecId;
            FD_TIPO_DE_ENVIO = tipoDeEnvio;
            FD_DATA_INCLUSAO = dataInclusao;
            FD_STATUS = status;
            FD_QTD_DE_TENTATIVAS = 0;
            FD_MENSAGEM_LOG = mensagemLog;
        }

        public void setId(int id)
        {
            FD_ID = id;
        }

        /// <summary>
        /// Counts one failed attempt and aborts on the third: the count goes 0→1, then 1→2, then
        /// 2→3 with status ABORTADO. Earlier failures leave the status unchanged.
        /// </summary>
        public void SetMensagemLogErro(string mensagemLog)
        {
            FD_MENSAGEM_LOG = mensagemLog;
            if (FD_QTD_DE_TENTATIVAS >= 2)
            {
                FD_STATUS = StatusAssistants.Abortado;
                FD_QTD_DE_TENTATIVAS += 1;
            }
            else
            {
                FD_QTD_DE_TENTATIVAS += 1;
            }
        }

        public void SetMensagemLogSucesso(string mensagemLog)
        {
            FD_MENSAGEM_LOG = mensagemLog;
            FD_STATUS = StatusAssistants.Enviado;
            // The send time is local time, not UTC.
            FD_DATA_ENVIO = DateTime.Now;
        }


        /// <summary>
        /// Aborts without counting an attempt.
        /// </summary>
        public void SetMensagemLogAborto(string mensagemLog)
        {
            FD_MENSAGEM_LOG = mensagemLog;
            FD_STATUS = StatusAssistants.Abortado;
        }

    }
}
