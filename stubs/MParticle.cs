// Stand-in for mParticle's Xamarin binding: the Product the analytics calls serialize.
namespace mParticle.Xamarin
{
    public class Product
    {
    }
}
