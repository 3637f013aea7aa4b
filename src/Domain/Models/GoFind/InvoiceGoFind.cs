/*
 * Define the immutable records that map one-to-one onto the invoice JSON exchanged with GoFind.
 * The root Invoice nests ide (emission and exit timestamps, number and series), emit (the issuer
 * and its address), dest (the recipient), entrega (a delivery address, reusing the recipient's
 * address shape) and det (a list of items, each wrapping a prod). Every key is fixed by
 * JsonPropertyName, so renaming a C# member leaves the wire format unchanged. Quantities, unit
 * prices and totals are strings, so their text is written and read exactly as given, with no
 * numeric formatting by the serializer. The two static factories build a dest with exactly one tax
 * identifier set; the other stays null, and the WhenWritingNull rule drops its key from the
 * output, as it also does for a null Id on the root.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrasaLia.Domain.Models.GoFind;

// =================================================================
//  Nota fiscal no formato JSON do GoFind.
//  Todos os tipos são C# records imutáveis para uso com
//  System.Text.Json.
// =================================================================
public class InvoiceGoFind
{
    // ——— Invoice (raiz) ———
    public sealed record Invoice(
        [property: JsonPropertyName("Id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        string Id,
        [property: JsonPropertyName("ide")] IdeInvoice Ide,
        [property: JsonPropertyName("emit")] EmitInvoice Emit,
        [property: JsonPropertyName("dest")] DestInvoice Dest,
        [property: JsonPropertyName("entrega")] EndDestInvoice Entrega,
        [property: JsonPropertyName("det")] IReadOnlyList<DetItemInvoice> Det);

    // ——— ide ———
    public sealed record IdeInvoice(
        [property: JsonPropertyName("dhEmi")] DateTime DhEmi,
        [property: JsonPropertyName("dhSaiEnt")] DateTime DhSaiEnt,
        [property: JsonPropertyName("nNF")] string Nnf,
        [property: JsonPropertyName("serie")] string Serie);

    // ——— emit ———
    public sealed record EmitInvoice(
        [property: JsonPropertyName("CNPJ")] string Cnpj,
        [property: JsonPropertyName("enderEmit")] EndEmitInvoice EnderEmit,
        [property: JsonPropertyName("IE")] string Ie,
        [property: JsonPropertyName("xNome")] string XNome,
        [property: JsonPropertyName("xFant")] string XFant);

    // ——— dest ———
    // CNPJ e CPF são mutuamente exclusivos.
    public sealed record DestInvoice(
        [property: JsonPropertyName("CNPJ"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        string? Cnpj,
        [property: JsonPropertyName("CPF"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        string? Cpf,
        [property: JsonPropertyName("email")] string Email,
        [property: JsonPropertyName("enderDest")] EndDestInvoice EnderDest,
        [property: JsonPropertyName("IE")] string? Ie,
        [property: JsonPropertyName("xNome")] string XNome,
        [property: JsonPropertyName("xFant")] string XFant);

    // ——— enderEmit (campos na ORDEM do JSON de saída do GoFind) ———
    public sealed record EndEmitInvoice(
        [property: JsonPropertyName("CEP")] string Cep,
        [property: JsonPropertyName("fone")] string Fone,
        [property: JsonPropertyName("nro")] string Nro,
        [property: JsonPropertyName("UF")] string Uf,
        [property: JsonPropertyName("xBairro")] string XBairro,
        [property: JsonPropertyName("xCpl")] string XCpl,
        [property: JsonPropertyName("xLgr")] string XLgr,
        [property: JsonPropertyName("xMun")] string XMun,
        [property: JsonPropertyName("xPais")] string XPais);

    // ——— enderDest (campos na ORDEM do JSON de saída do GoFind) ———
    public sealed record EndDestInvoice(
        [property: JsonPropertyName("CEP")] string Cep,
        [property: JsonPropertyName("fone")] string Fone,
        [property: JsonPropertyName("nro")] string Nro,
        [property: JsonPropertyName("UF")] string Uf,
        [property: JsonPropertyName("xBairro")] string XBairro,
        [property: JsonPropertyName("xCpl")] string XCpl,
        [property: JsonPropertyName("xLgr")] string XLgr,
        [property: JsonPropertyName("xMun")] string XMun,
        [property: JsonPropertyName("xPais")] string XPais);

    // ——— det[] (item da nota) ———
    public sealed record DetItemInvoice(
        [property: JsonPropertyName("nItem")] string NItem,
        [property: JsonPropertyName("prod")] ProdInvoice Prod);

    // ——— prod (produto — detalhes fiscais e comerciais) ———
    public sealed record ProdInvoice(
        [property: JsonPropertyName("cEAN")] string CEan,
        [property: JsonPropertyName("cEANTrib")] string CEanTrib,
        [property: JsonPropertyName("CFOP")] string Cfop,
        [property: JsonPropertyName("cProd")] string CProd,
        [property: JsonPropertyName("NCM")] string Ncm,
        [property: JsonPropertyName("qCom")] string QCom,
        [property: JsonPropertyName("qTrib")] string QTrib,
        [property: JsonPropertyName("uCom")] string UCom,
        [property: JsonPropertyName("uTrib")] string UTrib,
        [property: JsonPropertyName("vUnCom")] string VUnCom,
        [property: JsonPropertyName("vUnTrib")] string VUnTrib,
        [property: JsonPropertyName("vProd")] string VProd,
        [property: JsonPropertyName("xProd")] string XProd);

    // Constroem o DestInvoice para pessoa jurídica (CNPJ) ou pessoa física (CPF).
    public static DestInvoice FromPessoaJuridica(
        string cnpj, string email, EndDestInvoice enderDest, string ie, string xNome, string xFant)
        => new DestInvoice(cnpj, null, email, enderDest, string.IsNullOrWhiteSpace(ie) ? null : ie, xNome, xFant);

    /// <summary>
    /// Builds a recipient who is a private person. Cnpj is null and cpf goes into Cpf, so because
    /// of WhenWritingNull the serialized dest carries a "CPF" key and no "CNPJ" key at all. For
    /// example, a cpf of "123" writes "CPF": "123", and CNPJ is absent rather than written as null.
    /// FromPessoaJuridica mirrors this with the two identifiers swapped. The email, address and
    /// both names are passed through unchanged, and none of the arguments is checked here.
    /// </summary>
    public static DestInvoice FromPessoaFisica(
        string cpf, string email, EndDestInvoice enderDest, string ie, string xNome, string xFant)
        => new DestInvoice(null, cpf, email, enderDest, string.IsNullOrWhiteSpace(ie) ? null : ie, xNome, xFant);
}
