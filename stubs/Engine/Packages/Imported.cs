// Stand-in for packages that the scripts import but use little of: NaughtyAttributes (the inspector's
// [Button] attribute), OpenJuice (the Effect base of effect components), and namespaces imported with
// nothing called from them (Juicer, UnityEngine.iOS, UnityEngine.Rendering, UnityEngine.Assertions,
// UnityEngine.Purchasing.MiniJSON), each holding only an internal marker so that the namespace exists.
using System;

namespace NaughtyAttributes
{
    /// <summary>Shows a method as a button in the inspector; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { }
}

namespace OpenJuice
{
    /// <summary>The base of an effect component.</summary>
    public class Effect : UnityEngine.MonoBehaviour { }
}

namespace Juicer { internal static class Imported { } }
namespace UnityEngine.iOS { internal static class Imported { } }
namespace UnityEngine.Rendering { internal static class Imported { } }
namespace UnityEngine.Assertions { internal static class Imported { } }
namespace UnityEngine.Purchasing.MiniJSON { internal static class Imported { } }
