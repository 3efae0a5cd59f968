// Stand-in for NodeCanvas (ParadoxNotion.Design): the attributes that describe tasks and their fields.
using System;

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) { this.category = category; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NameAttribute : Attribute
    {
        public readonly string name;
        public NameAttribute(string name) { this.name = name; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptionAttribute : Attribute
    {
        public readonly string description;
        public DescriptionAttribute(string description) { this.description = description; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        public readonly string iconName;
        public readonly bool fixedColor;
        public IconAttribute(string iconName = "", bool fixedColor = false) { this.iconName = iconName; this.fixedColor = fixedColor; }
    }

    // Marks a field that must be given a value (the editor checks it).
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFieldAttribute : Attribute { }

    // Marks a BBParameter that may only be bound to a blackboard variable.
    [AttributeUsage(AttributeTargets.Field)]
    public class BlackboardOnlyAttribute : Attribute { }
}
