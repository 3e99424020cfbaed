// Stand-in for Unity's engine (UnityEngine.EventSystems: the click of a UI element); not the real thing.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    /// <summary>Scripts that the event system tells of a click on their object (the host clicks with EngineHost.Click).</summary>
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
