/*
 * Holds one invoice header row as plain public fields: identifiers, issue and exit timestamps, and
 * issuer (EMIT_) and recipient (DEST_) address and registration columns. Nothing here is computed
 * or validated, so each field keeps whatever value it is given.
 */
namespace BrasaLia.Domain.Queries.Result.External.GoFind;

public class NotasFiscaisQueryGoFindResult
{
    public string NOTANUM;
    public string ID;
    /// <summary>
    /// Both timestamps are non-nullable, so one left unset reads as DateTime.MinValue.
    /// </summary>
    public DateTime IDE_DHEMI;
    public DateTime IDE_DHSAIENT;
    public string IDE_NNF;
    public string IDE_SERIE;
    public string IDE_CHNFE;
    public string EMIT_CNPJ;
    public string EMIT_CEP;
    public string EMIT_FONE;
    public string EMIT_NRO;
    public string EMIT_UF;
    public string EMIT_XBAIRRO;
    public string EMIT_XCPL;
    public string EMIT_XLGR;
    public string EMIT_XMUN;
    public string EMIT_XPAIS;
    public string EMIT_IE;
    public string EMIT_XNOME;
    public string EMIT_XFANT;
    public string DEST_CNPJ_CPF;
    public string DEST_RUC;
    public string? DEST_EMAIL;
    public string DEST_CEP;
    public string DEST_FONE;
    public string DEST_NRO;
    public string DEST_UF;
    public string DEST_XBAIRRO;
    public string DEST_XCPL;
    public string DEST_XLGR;
    public string DEST_XMUN;
    public string DEST_XPAIS;
    public string DEST_IE;
    public string DEST_XNOME;
    public string DEST_XFANT;
}
