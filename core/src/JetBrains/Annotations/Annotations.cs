/*
 * Defines two flag enums whose composite members are unions of their bits.
 */
using System;

namespace JetBrains.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default 7 equals Access | Assign | InstantiatedWithFixedConstructorSignature (1 + 2 +
        /// 4).
        /// </summary>
        Default = 7,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers 3 equals Itself | Members (1 + 2).
        /// </summary>
        WithMembers = 3
    }
}
