/*
 * Drives a Unity panel for creating and renaming service categories. On enable it fills a
 * searchable dropdown from the categories cached in DataManager and clears the input fields, and
 * picking an entry copies that category's name into the rename field. Two public actions switch
 * between the create and rename panels, and two others validate the relevant field, build a fresh
 * AltaModificarTipoServicioViewModel and pass it to ApiController. When validation fails, the
 * accumulated warning text is ended with a period and raised through the Modal event instead of
 * calling the API.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VistaCategoriaServicios: MonoBehaviour
{
    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;
    [SerializeField] private Campo NombreModificaCategoria_field;
    [SerializeField] private Campo NombreCategoriaNueva_field;
    [SerializeField] private Campo[] Campos;
    [SerializeField] private TMP_Text OutConsultaText;
    public GameEventStringSO Modal;

    /// <summary>
    /// Replaced by each validation method, so it only ever holds the payload built by the latest
    /// check.
    /// </summary>
    AltaModificarTipoServicioViewModel AltaCatServicio = new AltaModificarTipoServicioViewModel();
    /// <summary>
    /// Built by the validators as a list of items, each ending in a comma; the two submit methods
    /// turn the final comma into a period.
    /// </summary>
    private string warning;

    public GameObject ModificarCategoriaServicoPanel;
    public GameObject CrearCategoriaServicioPanel;

    /// <summary>
    /// The listener is added on every enable and removed on disable, so toggling the panel never
    /// registers it twice.
    /// </summary>
    private void OnEnable()
    {
        PopulateDropdownTipoServico();
        LimpiarFormulario();
        CategoriaDropdown.OnValueChanged.AddListener(OnCategoriaDropdownValueChanged);
    }
    private void OnDisable()
    {
        CategoriaDropdown.OnValueChanged.RemoveListener(OnCategoriaDropdownValueChanged);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }
    }

    private void PopulateDropdownTipoServico()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        List<TipoServicio> tipoServicios = DataManager.Instance.tiposServicios;

        // A null list and an empty list both show the no-categories message, and the dropdown then
        // receives an empty option list.
        if (tipoServicios != null && tipoServicios.Count > 0)
            OutConsultaText.text = "";
        else
            OutConsultaText.text = "No hay Categorias disponibles";

        if (tipoServicios != null)
        {
            foreach (TipoServicio option in tipoServicios)
            {
                DropdownOption op = new DropdownOption(option.TipoServicioNombre, option.Id);
                options.Add(op);
            }
        }

        CategoriaDropdown.SetOptions(options);
    }

    /// <summary>
    /// A null selection, or an id missing from the cached list, empties the rename field so it
    /// never keeps the previous category's name.
    /// </summary>
    private void OnCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            var tipoServicioSeleccionado = DataManager.Instance.tiposServicios.Find(m => m.Id == selectedId);
            if (tipoServicioSeleccionado != null)
            {
                NombreModificaCategoria_field.SetInput(tipoServicioSeleccionado.TipoServicioNombre);
            }
            else
            {
                NombreModificaCategoria_field.SetInput("");
            }
        }
        else
        {
            NombreModificaCategoria_field.SetInput("");
        }
    }

    public void FormularioAltaCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreCategoriaNueva_field.LimpiarInput();
        ModificarCategoriaServicoPanel.SetActive(false);
        CrearCategoriaServicioPanel.SetActive(true);
    }

    public void FormularioModificarCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreModificaCategoria_field.LimpiarInput();
        CrearCategoriaServicioPanel.SetActive(false);
        ModificarCategoriaServicoPanel.SetActive(true);
    }

    public void AgregarCatServicio()
    {

        if (ValidarAltaCategoriaServicio())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // This branch runs only after at least one comma-terminated item was appended, so
            // cutting the last character removes that comma; an empty name gives "Revisar los
            // siguientes valores :  Nombre Categoria.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    private bool ValidarAltaCategoriaServicio()
    {
        bool correcto = true;
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string nombreCat = NombreCategoriaNueva_field.GetInput();

        // A null Id marks the payload as a new category.
        AltaCatServicio.Id = null;


        if (nombreCat != "")
        {
            AltaCatServicio.TipoServicioNombre = nombreCat;
        }
        else
        {
            warning += " Nombre Categoria,";
            correcto = false;
        }

        return correcto;
    }

    private bool ValidarModificarCategoria()
    {
        bool correcto = true;
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string nombreCat = NombreModificaCategoria_field.GetInput();

        AltaCatServicio.Id = null;

        // Both a null id and -1 count as nothing selected.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar la Categoria a modificar,";
            correcto = false;
        }
        else
        {
            // The selected dropdown id becomes the payload Id, identifying which category is
            // renamed.
            AltaCatServicio.Id = CategoriaDropdown.SelectedId.Value;
        }

        if (nombreCat != "")
        {
            AltaCatServicio.TipoServicioNombre = nombreCat;
        }
        else
        {
            warning += " Nombre Categoria,";
            correcto = false;
        }

        return correcto;
    }

    public void ModificarCatServicio()
    {
        if (ValidarModificarCategoria())
        {
            // Uses the same API call as creation, but here the payload carries the selected
            // category's Id.
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
