using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Une un GameEventStringSO con una respuesta de la escena mientras el objeto está activo.
/// </summary>
public class GameEventStringListener : MonoBehaviour
{
    public GameEventStringSO Event;
    public UnityEvent<string> Response = new UnityEvent<string>();

    private void OnEnable() => Event.RegisterListener(this);
    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised(string texto) => Response.Invoke(texto);
}
