 namespace DG.Tweening {class _P{}} namespace RTLTMPro {class _P{}} 
 namespace TMPro {class _P{}} namespace UnityEngine.Purchasing {class _P{}} namespace Cysharp.Threading.Tasks {class _P{}}
 namespace PathCreation {class _P{}} namespace GoogleMobileAds.Api {class _P{}} namespace GameAnalyticsSDK {class _P{}}
namespace Firebase.Analytics {class _P{}} namespace UnityEngine.ResourceManagement.ResourceLocations {class _P{}} namespace UnityEngine.AddressableAssets {class _P{}}
namespace NaughtyAttributes {class _P{}} namespace ir.metrix.unity {class _P{}} namespace UnityEngine.iOS {class _P{}} namespace UnityEngine.Rendering {class _P{}}
namespace UnityEngine.Purchasing.MiniJSON {class _P{}} namespace UnityEngine.Assertions {class _P{}} namespace Unity.Notifications.Android {class _P{}}
namespace Spine {class _P{}} namespace Spine.Unity {class _P{}} namespace SingletonLib {class _P{}} namespace OpenJuice {class _P{}} namespace NakamaRealtime {class _P{}}
namespace Juicer {class _P{}} namespace Firebase {class _P{}} namespace Firebase.Messaging {class _P{}} namespace AppsFlyerSDK {class _P{}} namespace AdiveryUnity {class _P{}}
public static class Globals {}
