/*
 * Builds parameterized SQL INSERT and UPDATE text by reflection. Properties without
 * IgnoreCreateOrUpdate become column/parameter pairs, with column names taken from their Column
 * attribute and parameter names from the property names. Both builders append comma-terminated
 * items and then drop the last comma.
 */
using BrasaLia.Domain.Attributes;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Text;

namespace BrasaLia.Domain.Helpers
{
	public static class GenerateFieldsEntity
	{
		/// <summary>
		/// Keeps only properties without IgnoreCreateOrUpdate; FieldBanco is null when a property
		/// has no Column attribute.
		/// </summary>
		public static List<FieldEntity> GenerateListOfProperties(IEnumerable<PropertyInfo> listOfProperties)
		{
			return listOfProperties
				.Select(prop => new { prop, attributes = prop.GetCustomAttributes(typeof(IgnoreCreateOrUpdate), false) })
				.Where(a => a.attributes.Length == 0 || a.attributes[0] as IgnoreCreateOrUpdate == null)
				.Select(a => new FieldEntity
				{
					FieldBanco = a.prop.GetCustomAttribute<ColumnAttribute>()?.Name,
					FieldEntidade = a.prop.Name
				}).ToList();
		}

		public static string GenerateUpdateQuery(string _tableName, IEnumerable<PropertyInfo> getProperties, string campoIdNome = "Id")
		{
			var updateQuery = new StringBuilder($"UPDATE {_tableName} SET ");

			var props = GenerateListOfProperties(getProperties);
			props.ForEach(property =>
			{
				// Não atualiza o campo de Id
				if (!string.Equals(property.FieldEntidade, campoIdNome))
					updateQuery.Append($"{property.FieldBanco}=@{property.FieldEntidade},");
			});

			// Drops the comma left after the last field.
			updateQuery.Remove(updateQuery.Length - 1, 1);
			updateQuery.Append($" WHERE {campoIdNome}=@{campoIdNome}");
			return updateQuery.ToString();
		}

		/// <summary>
		/// Columns and VALUES are written from the same props list in the same order, so each
		/// column lines up with its parameter.
		/// </summary>
		public static string GenerateInsertQuery(string _tableName, IEnumerable<PropertyInfo> getProperties)
		{
			var insertQuery = new StringBuilder($"INSERT INTO {_tableName} ");

			insertQuery.Append("(");
			
			var props = GenerateListOfProperties(getProperties);

			props.ForEach(prop =>
			{
				insertQuery.Append($"{prop.FieldBanco},");
			});

			insertQuery
				.Remove(insertQuery.Length - 1, 1)
				.Append(") VALUES (");

			props.ForEach(prop =>
			{
				insertQuery.Append($"@{prop.FieldEntidade},");
			});

			insertQuery
				.Remove(insertQuery.Length - 1, 1)
				.Append(")");

			return insertQuery.ToString();
		}
	}
}
