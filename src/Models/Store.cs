/*
 * Plain data holder pairing a store name with a string value.
 */
namespace Elvatec.Deploy.Models
{
    public class Store
    {
        public string StoreName { get; set; }

        public string StoreValue { get; set; }
    }
}
