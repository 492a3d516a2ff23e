using System;

namespace BrisaTec.Util
{
    /// <summary>A type whose enum fields the game's JSON always writes by name, so that people can read and edit it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ReadableAttribute : Attribute
    {
    }
}
