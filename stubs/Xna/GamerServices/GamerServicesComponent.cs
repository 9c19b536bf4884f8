// Stand-in for XNA Framework 3.1: GamerServicesComponent, the component that keeps gamer services running; here there is nothing to pump.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
