// Stand-in for mParticle's Xamarin binding: the Product the analytics calls serialize.
namespace mParticle.Xamarin
{
    public class Product
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public double Price { get; set; }
        public double Quantity { get; set; }
    }
}
