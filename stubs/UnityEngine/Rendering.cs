// Stands in for Unity's renderer, which is not rebuilt: a camera renders nothing, a material keeps what is set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Quad
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float orthographicSize;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Render has an empty body in this stub, so nothing is drawn and a target texture keeps
        /// whatever it already held, unlike Unity, where Render draws the camera's view into its
        /// target texture or the screen.
        /// </summary>
        public void Render()
        {
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public struct LayerMask
    {
        private static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Render" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public int renderQueue;

        public Material()
        {
        }

        public Material(Material source)
        {
            _properties = new Dictionary<string, object>(source._properties);
            renderQueue = source.renderQueue;
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        private T Get<T>(string key, T fallback) => _properties.TryGetValue(key, out var value) ? (T)value : fallback;
        public void SetFloat(string propertyName, float value) => _properties[propertyName] = value;
        public float GetFloat(string propertyName) => Get(propertyName, 0f);
        public void SetTexture(string propertyName, Texture value) => _properties[propertyName] = value;
        public Texture GetTexture(string propertyName) => Get<Texture>(propertyName, null);
        public void SetTextureOffset(string propertyName, Vector2 value) => _properties[propertyName + "_Offset"] = value;
        public Vector2 GetTextureOffset(string propertyName) => Get(propertyName + "_Offset", new Vector2(0f, 0f));
        public void SetTextureScale(string propertyName, Vector2 value) => _properties[propertyName + "_Scale"] = value;
        public Vector2 GetTextureScale(string propertyName) => Get(propertyName + "_Scale", Vector2.one);
    }
}
