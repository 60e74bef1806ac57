using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Une un GameEventSO con una respuesta de la escena mientras el objeto está activo.
/// </summary>
public class GameEventListener : MonoBehaviour
{
    public GameEventSO Event;
    public UnityEvent Response = new UnityEvent();

    private void OnEnable() => Event.RegisterListener(this);
    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised() => Response.Invoke();
}
