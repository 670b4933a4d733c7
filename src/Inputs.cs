using static Zen.Lib.Controls;

namespace ZenConstruction;

internal static class Inputs
{
    /// <summary>Press: hammer in hand or away.</summary>
    public static readonly ActionString Build = new("Build");
    /// <summary>Hold: repair tool and back.</summary>
    public static readonly ActionString Repair = new("Repair");
}
