/*
 * Supplies empty base classes over Unity's PropertyAttribute, ScriptableObject and MonoBehaviour
 * for the project's attributes, assets and components. ScriptableComponent adds rectTransform, an
 * "as" cast of its transform that yields null when the object carries a plain Transform.
 */
namespace GALRIDOR
{
    using System;
    using UnityEngine;

    public class DecoratorAttributeWithEditor : PropertyAttribute
    {
        public DecoratorAttributeWithEditor()
        {
        }
    }

    public class PropertyAttributeWithEditor : PropertyAttribute
    {
        public PropertyAttributeWithEditor()
        {
        }
    }

    public class ScriptableAsset : ScriptableObject
    {
    }

    public class ScriptableAssetWithEditor : ScriptableAsset
    {
    }

    public class ScriptableComponent : MonoBehaviour
    {
        public RectTransform rectTransform
        {
            get
            {
                return (base.transform as RectTransform);
            }
        }
    }

    public class ScriptableComponentWithEditor : ScriptableComponent
    {
    }

    [Serializable]
    public class SerializableClassWithEditor
    {
    }
}
