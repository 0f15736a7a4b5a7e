using System;

namespace WPF.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument (the
    /// ReSharper annotation; it changes nothing at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
