using System;

namespace Tortador.Taldeto.Sdk.Utility
{
    /// <summary>
    /// Marks code that coverage reports leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
                    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, Inherited = false)]
    public sealed class ExcludeFromCodeCoverage : Attribute
    {
    }
}
