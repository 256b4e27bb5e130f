/*
 * Empty marker attribute that may be put, even several times, on properties.
 */
using System;

namespace ElreRo.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class OnlyGuiChange : Attribute
    { }
}
