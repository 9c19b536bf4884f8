// Stand-in for XNA Framework 3.1: the service through which components and the content manager find the graphics device.
namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }
}
