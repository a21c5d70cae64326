// Stand-in for the game maker's FloodedRenderEngine scene classes: the active scene with its
// materials, a serializer that loads no scene file, and the core calls, which only render the
// DrawingManager queue.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine
{
    public static class Constants
    {
        public const string Type_ParticleEffect = "ParticleEffect";
    }

    public class FloodedScene
    {
        public List<Material> Materials = new List<Material>();
        public List<MaterialTile> AnimatedTiles = new List<MaterialTile>();
        internal readonly Dictionary<string, object> TemplateItems = new Dictionary<string, object>();

        public Material GetMaterial(string name)
        {
            return Materials.Find(m => m.Name == name)
                ?? throw new KeyNotFoundException("The scene has no material named '" + name + "'.");
        }

        public object GetTemplateItem(string type)
        {
            return TemplateItems[type];
        }
    }

    public static class SceneManager
    {
        public static FloodedScene ActiveScene;
        public static ParticleEffectManager ParticleEffectManager;

        /// <summary>No embedded scene is loaded.</summary>
        public static void LoadEmbedded(ContentManager content, string sceneName)
        {
        }
    }

    public static class FloodedCore
    {
        public static void UpdateIceCream(float elapsedSeconds)
        {
        }

        /// <summary>The scene holds no drawable items of its own.</summary>
        public static void DrawIceCreamScene(GraphicsDevice graphicsDevice, float elapsedSeconds, FloodedScene scene)
        {
        }

        public static void RenderIceCream()
        {
            DrawingManager.Render();
        }
    }
}

namespace FloodedRenderEngine.Serialization
{
    public static class SceneSerializer
    {
        /// <summary>Reads no scene file; only gives the scene its particle effect template.</summary>
        public static void DeSerializeScene(string sceneName, FloodedScene scene)
        {
            scene.TemplateItems[Constants.Type_ParticleEffect] = new ParticleEffect();
        }
    }
}

namespace FloodedRenderEngine.SceneItems
{
    public class ParticleEffect
    {
        public void LoadMaterials(ContentManager content)
        {
        }

        public void UnloadMaterials()
        {
        }
    }
}
