/*
 * Declares marker attributes that apply only to fields. Each derives from
 * PropertyAttributeWithEditor, and so from Unity's PropertyAttribute, which Unity uses to link a
 * serialized field to a custom inspector drawer. Every one is sealed, may appear at most once per
 * field and is inherited by derived classes. Their constructors take the settings a drawer needs,
 * such as a numeric range, a direction length, edit and play flags, a label or a property name.
 */
namespace GALRIDOR
{
    using System;

    /// <summary>
    /// AllowMultiple=false means a second Clamp on the same field fails to compile. The same holds
    /// for every attribute below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class ClampAttribute : PropertyAttributeWithEditor
    {
        /// <summary>
        /// Bounds are given as double, so one signature accepts both integer and fractional
        /// literals.
        /// </summary>
        public ClampAttribute(double min, double max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class DirectionAttribute : PropertyAttributeWithEditor
    {
        public DirectionAttribute(float length = 1f)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class EditableAttribute : PropertyAttributeWithEditor
    {
        public EditableAttribute(bool editMode, bool playMode)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class EulerAnglesAttribute : PropertyAttributeWithEditor
    {
        public EulerAnglesAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class GetSetAttribute : PropertyAttributeWithEditor
    {
        public GetSetAttribute(string propertyName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class LabelAttribute : PropertyAttributeWithEditor
    {
        public LabelAttribute(string label)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class LayerAttribute : PropertyAttributeWithEditor
    {
        public LayerAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class MaxAttribute : PropertyAttributeWithEditor
    {
        public MaxAttribute(double max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
    public sealed class MinAttribute : PropertyAttributeWithEditor
    {
        public MinAttribute(double min)
        {
        }
    }
}
