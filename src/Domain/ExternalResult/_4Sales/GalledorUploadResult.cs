/*
 * Holds the url and key returned for an uploaded file.
 */
namespace BrasaLia.Domain.ExternalResult._4Sales
{
	public class GalledorUploadResult
	{
		public string url { get; set; }
		public string key { get; set; }
	}
}
