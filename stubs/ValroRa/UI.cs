// Replaces the ValroRa toolkit's UI part: views built under one root as their prefabs would be, presented and dismissed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ValroRa.UI
{
    public class UIView : MonoBehaviour
    {
    }

    public enum UIViewPresentationStyle
    {
        Immediate
    }

    public static class Utility
    {
        public static void AssertInspectorPropertyNotNull(string propertyName, Object property, GameObject gameObject)
        {
            if (property == null)
            {
                Debug.LogError(string.Format("Inspector property {0} of {1} is not set.", propertyName, gameObject.name));
            }
        }
    }

    public static class UIController
    {
        private static GameObject _root;
        private static readonly Dictionary<Type, string> ViewPaths = new Dictionary<Type, string>();

        public static EventSystem EventSystem { get; private set; }
        public static Vector2 LogicalSize => new Vector2(Screen.width, Screen.height);
        public static DeviceOrientation LogicalOrientation => Screen.height >= Screen.width ? DeviceOrientation.Portrait : DeviceOrientation.LandscapeLeft;

        public static void Initialize(GameObject root)
        {
            _root = root;
            EventSystem = root.GetComponent<EventSystem>() ?? root.AddComponent<EventSystem>();
        }

        public static void RegisterView<T>(string prefabPath) where T : UIView
        {
            ViewPaths[typeof(T)] = prefabPath;
        }

        /// Builds the view as its prefab would be, inactive under the root, then activates it so that it wakes.
        public static T InstantiateView<T>() where T : UIView
        {
            var view = new GameObject(Path.GetFileName(ViewPaths[typeof(T)]));
            view.SetActive(false);
            view.transform.parent = _root.transform;
            var component = view.AddComponent<T>();
            Build(component);
            view.SetActive(true);
            return component;
        }

        /// Each empty public component field gets a child holding that component, built the same way; each empty material
        /// field a material of its own; a button field named X calls the view's OnXPressed handler, where there is one.
        private static void Build(Component component)
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(component) != null) continue;
                if (field.FieldType == typeof(Material))
                {
                    field.SetValue(component, new Material());
                }
                else if (typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    var child = new GameObject(field.Name);
                    child.transform.parent = component.transform;
                    var part = typeof(Transform).IsAssignableFrom(field.FieldType) ? child.transform : child.AddComponent(field.FieldType);
                    field.SetValue(component, part);
                    Build(part);
                    var handler = component.GetType().GetMethod("On" + field.Name + "Pressed", Type.EmptyTypes);
                    if (part is Button button && handler != null)
                    {
                        button.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), component, handler));
                    }
                }
            }
        }

        public static void PresentView(UIView view, UIViewPresentationStyle style)
        {
            view.gameObject.SetActive(true);
            view.transform.SetAsLastSibling();
        }

        public static void DismissView(UIView view, UIViewPresentationStyle style)
        {
            Object.Destroy(view.gameObject);
        }
    }
}
