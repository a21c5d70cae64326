// Stand-in for the game maker's FloodedRenderEngine render-target manager: back-buffer-sized
// RenderTarget2Ds created on first use, plus the back buffer itself as instance 3.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.Drawing
{
    public enum RenderTargetInstance
    {
        Primary = 0,
        BackBuffer = 3,
    }

    public class RenderTargetManager
    {
        private readonly GraphicsDevice device;
        private readonly Dictionary<RenderTargetInstance, RenderTarget2D> targets = new Dictionary<RenderTargetInstance, RenderTarget2D>();

        public RenderTargetManager(GraphicsDevice device)
        {
            this.device = device;
        }

        /// <summary>BackBuffer selects the back buffer (no render target).</summary>
        public void SwitchTo(RenderTargetInstance instance)
        {
            device.SetRenderTarget(instance == RenderTargetInstance.BackBuffer ? null : GetTexture(instance));
        }

        public void SwitchTo(RenderTarget2D target)
        {
            device.SetRenderTarget(target);
        }

        /// <summary>MonoGame needs no resolve; the target is its own texture.</summary>
        public RenderTarget2D ResolveToTexture(RenderTargetInstance instance)
        {
            return GetTexture(instance);
        }

        /// <summary>The target is made again when the back buffer size has changed.</summary>
        public RenderTarget2D GetTexture(RenderTargetInstance instance)
        {
            PresentationParameters pp = device.PresentationParameters;
            if (!targets.TryGetValue(instance, out RenderTarget2D target) || target.Width != pp.BackBufferWidth || target.Height != pp.BackBufferHeight)
            {
                target?.Dispose();
                target = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight);
                targets[instance] = target;
            }
            return target;
        }
    }
}
