namespace UnityEngine.Profiling { class __N {} }
namespace UnityEngine.SceneManagement { class __N {} }
namespace LitJson { class __N {} }
namespace UniRx { class __N {} }
namespace UniRx.Triggers { class __N {} }
