// Stand-in for UnityEngine.Canvas: a component that is only switched on and off (nothing is drawn).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }
}
