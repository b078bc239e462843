/*
 * Routing effect that the platform resolves as CyleRia.UnderlineEffect.
 */
using Xamarin.Forms;

namespace CyleRia.Effects
{
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("CyleRia.UnderlineEffect")
        {
        }
    }
}
