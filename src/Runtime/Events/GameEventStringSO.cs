using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Evento como asset que lleva un texto: cada Raise avisa a los listeners registrados.
/// </summary>
public class GameEventStringSO : ScriptableObject
{
    private readonly List<GameEventStringListener> listeners = new List<GameEventStringListener>();

    public void Raise(string texto)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(texto);
        }
    }

    public void RegisterListener(GameEventStringListener listener) => listeners.Add(listener);
    public void UnregisterListener(GameEventStringListener listener) => listeners.Remove(listener);
}
