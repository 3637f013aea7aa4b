/*
 * Pairs a database column name with its entity property name for SQL generation.
 */
namespace BrasaLia.Domain.Helpers
{
	public class FieldEntity
	{
		public string FieldBanco { get; set; }
		public string FieldEntidade { get; set; }
		public FieldEntity()
		{
		}
	}
}
