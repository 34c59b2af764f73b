/*
 * Declares an empty class whose only member is an empty public constructor.
 */
namespace ERPServer.Models.Library
{
    public class ProductDetails
    {
        public ProductDetails()
        {
        }
    }
}
