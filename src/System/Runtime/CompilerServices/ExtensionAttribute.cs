/*
 * Declares the attribute the compiler uses to mark extension methods.
 */
using System;

namespace System.Runtime.CompilerServices
{
    public sealed class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute() { }
    }
}
