/*
 * Defines the JSON body of a stock reposition request: a payload record wraps a read-only list of
 * item records, and each item names a product, a store, a quantity and a product name.
 */
using System.Text.Json.Serialization;

namespace BrasaLia.Domain.Models.GoFind
{
	public class StockGoFind
	{
		public StockGoFind() { }
		/// <summary>
		/// Keys are snake_case except productName, which is serialized in camel case.
		/// </summary>
		public sealed record ProductStockRepositionItem(
			[property: JsonPropertyName("product_id")] string ProductId,

			[property: JsonPropertyName("store_id")] string StoreId,

			// Quantidade (pode ser negativa).
			[property: JsonPropertyName("quantity")] int Quantity,

			// Nome do produto.
			[property: JsonPropertyName("productName")] string ProductName
		);

		public sealed record ProductStockRepositionPayload(
			[property: JsonPropertyName("products")]
			IReadOnlyList<ProductStockRepositionItem> Products
		);
	}
}
