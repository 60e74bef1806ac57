/*
 * Holds the text cells and view button of one credit-history row, and a document id that only
 * SetIdDocumento sets; filling the cells is left to callers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fila de un movimiento del historial de crédito.
/// </summary>
public class FilaHistorialCredito : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text Comentario;
    public TMP_Text NombreSucursal;
    public TMP_Text NombreCajero;
    public TMP_Text TipoMovimento;
    public TMP_Text Monto;
    public Button verButton;

    public int IdDocumento { get; private set; }

    public void SetIdDocumento(int idDocumento)
    {
        IdDocumento = idDocumento;
    }
}
