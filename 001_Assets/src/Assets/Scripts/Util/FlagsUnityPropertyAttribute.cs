using System;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Usage should be applied to enums both the enum attribute and the field in a class.
    /// Example:
    /// [Flags] [FlagsUnityProperty]
    /// public enum MyEnumType { }
    ///
    /// public class MyEnumHolder : MonoBehaviour
    /// {
    ///     [FlagsUnityProperty] public MyEnumType myProperty;
    /// }
    /// </summary>
    public class FlagsUnityPropertyAttribute : PropertyAttribute
    {
    }
}
