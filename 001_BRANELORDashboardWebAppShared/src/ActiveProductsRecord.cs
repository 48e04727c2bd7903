/*
 * Carries a single count of products as a result object.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class ActiveProductsRecord
    {
        public int Count { get; set; }
    }
}
