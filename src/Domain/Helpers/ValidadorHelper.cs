/*
 * Checks e-mail format with a regular expression after rejecting null, empty and multi-line input.
 */
using System.Text.RegularExpressions;

namespace BrasaLia.Domain.Helpers
{
	public class ValidadorHelper
	{
		public static bool EmailValido(string strIn)
		{
			// Return true if strIn is in valid e-mail format. 
			if (string.IsNullOrEmpty(strIn)) return false;
			// "$" can match before a final newline, so newlines are rejected here.
			if (strIn.Contains("\n")) return false;

			return Regex.IsMatch(strIn,
				   @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
		}
	}
}
