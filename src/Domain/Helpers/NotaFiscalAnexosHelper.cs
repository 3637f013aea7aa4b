using MimeKit;

namespace BrasaLia.Domain.Helpers
{
	public class NotaFiscalAnexosHelper
	{
		/// <summary>
		/// Looks for "&lt;chnfe&gt;-nfe.&lt;tipo&gt;": key 123 with tipo "xml" gives "123-nfe.xml".
		/// Returns null when the folder or the file is missing.
		/// </summary>
		public static MimePart PesquisarAnexos(string caminho, string chnfe, string tipo)
		{
			if (Directory.Exists(caminho))
			{

				string tmp = Path.Combine(caminho, chnfe + "-nfe." + tipo);
				if (File.Exists(tmp))
				{
					if (tipo == "pdf")
					{
						// A PDF is attached byte for byte.
						byte[] pdfbytes = File.ReadAllBytes(tmp);
						MimePart Anexo = new MimePart("application", tipo ?? "")
						{
							Content = new MimeContent(new MemoryStream(pdfbytes), ContentEncoding.Default)
						};
						Anexo.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
						Anexo.ContentTransferEncoding = ContentEncoding.Base64;
						Anexo.FileName = chnfe + "-nfe." + tipo;
						return Anexo;
					}
					else
					{
						// Other types are read as text and re-encoded to UTF-8 bytes before being
						// attached.
						var conteudoXML = System.IO.File.ReadAllText(tmp);
						MimePart Anexo = new MimePart("application", tipo ?? "")
						{
							Content = new MimeContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(conteudoXML)), ContentEncoding.Default)
						};
						Anexo.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
						Anexo.ContentTransferEncoding = ContentEncoding.Base64;
						Anexo.FileName = chnfe + "-nfe." + tipo;
						return Anexo;
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		public static List<MimePart> PesquisarBoletos(string caminho, string numeroNFE)
		{
			var listaRetorno = new List<MimePart>();
			if (Directory.Exists(caminho))
			{
				// Matches every file whose name starts with numeroNFE, and each match is attached
				// as a PDF whatever its extension.
				var listaFiles = Directory.GetFiles(caminho, numeroNFE + "*");

				foreach (var file in listaFiles)
				{
					string tmp = Path.Combine(caminho, file);
					if (File.Exists(tmp))
					{
						byte[] pdfbytes = File.ReadAllBytes(tmp);
						MimePart Anexo = new MimePart("application", "pdf")
						{
							Content = new MimeContent(new MemoryStream(pdfbytes), ContentEncoding.Default)
						};
						Anexo.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
						Anexo.ContentTransferEncoding = ContentEncoding.Base64;
						Anexo.FileName = Path.GetFileName(file);//obtendo o nome do arquivo do final
						listaRetorno.Add(Anexo);
					}
				}
			}

			return listaRetorno;
		}

		/// <summary>
		/// Appends ".pdf" to nomeBoleto and names the part after that file. Returns null when the
		/// folder or the file is missing.
		/// </summary>
		public static MimePart PesquisarBoletoPorNome(string caminho, string nomeBoleto)
		{
			MimePart Anexo = null;

			if (Directory.Exists(caminho))
			{
				string tmp = Path.Combine(caminho, nomeBoleto + ".pdf");
				if (File.Exists(tmp))
				{
					byte[] pdfbytes = File.ReadAllBytes(tmp);
					Anexo = new MimePart("application", "pdf")
					{
						Content = new MimeContent(new MemoryStream(pdfbytes), ContentEncoding.Default)
					};
					Anexo.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
					Anexo.ContentTransferEncoding = ContentEncoding.Base64;
					Anexo.FileName = Path.GetFileName(tmp);
				}
			}

			return Anexo;
		}
	}
}
