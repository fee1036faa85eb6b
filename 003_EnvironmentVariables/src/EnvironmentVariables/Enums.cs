using System;

namespace EnvironmentVariables
{
    /// <summary>
    /// Editions and versions of the software, from least to most capable: code compares them with
    /// &gt;= (a feature shown for one edition is shown for every later one). DEV sees everything.
    /// </summary>
    public enum SoftwareVersionType
    {
        NONE,
        Unknown,
        VisualStudioNET,
        Spectronaut,
        V9_5,
        ECM_Ultimate,
        DEV
    }

    /// <summary>
    /// Which side of a text is cut off when it is too long.
    /// </summary>
    public enum VariableCutType
    {
        CUT_FRONT,
        CUT_END
    }

    /// <summary>
    /// Keys of the methods marked with ReflectionMethodId: the output capabilities and the settings
    /// declarations a node offers to visitors.
    /// </summary>
    public enum ReflectionMethodKeys
    {
        OUTPUT,
        SETTINGS
    }
}
