using TMPro;
using UnityEngine;

/// <summary>
/// Campo de formulario sobre un TMP_InputField.
/// </summary>
public class Campo : MonoBehaviour
{
    [SerializeField] private TMP_InputField input;

    public string GetInput() => input.text;
    public void SetInput(string valor) => input.text = valor;
    public void LimpiarInput() => input.text = "";
}
