/*
 * Keeps a dropdown's text-and-id options and its chosen id. SetOptions replaces the list and
 * clears the choice; SeleccionarOpcion stores an id, hides ListaOpciones and raises OnValueChanged
 * with that id, without checking that it is among Options.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DropdownOption
{
    public string text;
    public int id;

    public DropdownOption(string text, int id)
    {
        this.text = text;
        this.id = id;
    }
}

/// <summary>
/// Dropdown de opciones con id; elegir una opción la selecciona, cierra la lista y avisa OnValueChanged.
/// </summary>
public class DropdownControllerWithSearch : MonoBehaviour
{
    [SerializeField] private GameObject ListaOpciones;

    public UnityEvent<int?> OnValueChanged = new UnityEvent<int?>();
    public List<DropdownOption> Options { get; private set; } = new List<DropdownOption>();
    public int? SelectedId { get; private set; }

    public void SetOptions(List<DropdownOption> options)
    {
        // Holds the caller's list itself, not a copy.
        Options = options;
        SelectedId = null;
    }

    public void SeleccionarOpcion(int id)
    {
        SelectedId = id;
        CerrarDropdown();
        OnValueChanged.Invoke(id);
    }

    public void CerrarDropdown()
    {
        ListaOpciones.SetActive(false);
    }
}
