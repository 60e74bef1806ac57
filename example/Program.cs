// The host's part, which Unity's editor and player would do: builds the scene with every serialized field set,
// as the inspector would, then runs one action a line from standard input: `Objeto.Metodo arg...`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Escena
{
    public readonly List<string> eventos = new List<string>();
    /// <summary>
    /// Every object made through Hijo, by name; TryAdd keeps the first object under a repeated
    /// name, and that is the one an action reaches.
    /// </summary>
    readonly Dictionary<string, GameObject> objetos = new Dictionary<string, GameObject>();
    /// <summary>
    /// One asset per field name, shared by every field with that name; this sharing is what links a
    /// component that raises an event to the listeners of another.
    /// </summary>
    readonly Dictionary<string, ScriptableObject> assets = new Dictionary<string, ScriptableObject>();
    readonly GameObject consola = new GameObject("Consola");
    Dictionary<string, string> anterior = new Dictionary<string, string>();

    public Escena()
    {
        // Listeners added while Consola is inactive get no OnEnable, which registers with Event,
        // until the SetActive(true) below; enabled at once, OnEnable would run before Event is
        // assigned.
        consola.SetActive(false);
        Crear<ApiController>(null, "ApiController");
        Crear<DataManager>(null, "DataManager");
        VistaClienteCredito credito = Crear<VistaClienteCredito>(null, "VistaClienteCredito");
        Crear<VistaCategoriaServicios>(null, "VistaCategoriaServicios");
        // These listeners sit on the closed screen, so they register only while it is open, e.g.
        // after the line `VistaClienteCredito.SetActive true`.
        Unir(credito, "RespuestaCreditoCliente", credito.CreditoClienteRecibido);
        Unir(credito, "RespuestaHistorialCredito", credito.HistorialCreditoRecibido);
        Unir(credito, "RespuestaActualizarEstadoCreditoCliente", credito.ActualizarDatosCreditoCliente);
        credito.ModalAdmin.AddListener(() => Anotar("ModalAdmin"));
        consola.SetActive(true);
        // Awake and OnEnable of these two run here; their Start waits in Player until Main calls
        // Settle.
        objetos["ApiController"].SetActive(true);
        objetos["DataManager"].SetActive(true);
        // Taken before any Start runs, so the first printout shows what the initial loading
        // changed.
        anterior = Estado();
    }

    /// <summary>
    /// Un objeto con el componente y sus campos serializados: un asset por evento, un hijo por objeto o componente
    /// (ColumnTransform con una fila de encabezado como primer hijo; la fila del historial, un prefab fuera de la escena).
    /// Los objetos raíz quedan inactivos.
    /// </summary>
    T Crear<T>(Transform padre, string nombre) where T : Component => (T)Crear(typeof(T), padre, nombre);

    /// <summary>
    /// Fills each public or [SerializeField] field still null after construction, recursing for
    /// component fields; fields the class already initializes are kept.
    /// </summary>
    Component Crear(Type tipo, Transform padre, string nombre)
    {
        GameObject go = Hijo(padre, nombre);
        go.SetActive(padre != null);
        Component c = go.AddComponent(tipo);
        foreach (FieldInfo f in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type t = f.FieldType;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.GetValue(c) != null) continue;
            // By field type: an event asset shared by name, a new UnityEvent, an empty child, a
            // child holding an Encabezado child (the field gets the outer one), a separate root
            // for the row prefab, or a child carrying the component. A Campo[] takes what the
            // private Campo fields hold at that point, so one not yet filled gives null. Other
            // types keep their default.
            object valor =
                typeof(ScriptableObject).IsAssignableFrom(t) ? Evento(f.Name, t) :
                t == typeof(UnityEvent) ? new UnityEvent() :
                t == typeof(GameObject) ? Hijo(go.transform, f.Name) :
                t == typeof(Transform) ? Hijo(Hijo(go.transform, f.Name).transform, "Encabezado").transform.parent :
                t == typeof(FilaHistorialCredito) ? Crear(t, null, f.Name) :
                typeof(Component).IsAssignableFrom(t) ? Crear(t, go.transform, f.Name) :
                t == typeof(Campo[]) ? tipo.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.FieldType == typeof(Campo)).Select(x => (Campo)x.GetValue(c)).ToArray() :
                null;
            if (valor != null) f.SetValue(c, valor);
        }
        // The row prefab ends active so Instantiate's copies wake; other roots stay closed until
        // something opens them.
        go.SetActive(padre != null || tipo == typeof(FilaHistorialCredito));
        return c;
    }

    GameObject Hijo(Transform padre, string nombre)
    {
        var go = new GameObject(nombre);
        go.transform.SetParent(padre);
        objetos.TryAdd(nombre, go);
        return go;
    }

    /// <summary>
    /// A name already used returns its asset whatever type is asked, so the first request for a
    /// name fixes its type.
    /// </summary>
    ScriptableObject Evento(string nombre, Type tipo)
    {
        if (assets.TryGetValue(nombre, out ScriptableObject asset)) return asset;
        asset = assets[nombre] = (ScriptableObject)Activator.CreateInstance(tipo);
        asset.name = nombre;
        if (asset is GameEventSO evento)
        {
            var listener = consola.AddComponent<GameEventListener>();
            listener.Event = evento;
            listener.Response.AddListener(() => Anotar(nombre));
        }
        else
        {
            var listener = consola.AddComponent<GameEventStringListener>();
            listener.Event = (GameEventStringSO)asset;
            listener.Response.AddListener(texto => Anotar(nombre + ": " + texto));
        }
        return asset;
    }

    /// <summary>
    /// Reuses an asset Crear made for a field of that name, so raising it from that component calls
    /// the screen's method.
    /// </summary>
    void Unir(Component pantalla, string evento, UnityAction respuesta)
    {
        var listener = pantalla.gameObject.AddComponent<GameEventListener>();
        listener.Event = (GameEventSO)Evento(evento, typeof(GameEventSO));
        listener.Response.AddListener(respuesta);
    }

    void Anotar(string evento)
    {
        eventos.Add(evento);
        Console.WriteLine("[evento] " + evento);
    }

    /// <summary>Llama al método como un botón o un campo de la escena; un IEnumerator corre como coroutine. Luego corre los frames.</summary>
    public void Ejecutar(string accion)
    {
        string[] partes = accion.Trim().Split(' ', 2);
        string[] nombre = partes[0].Split('.');
        GameObject go = objetos[nombre[0]];
        (object destino, MethodInfo metodo) = new object[] { go }.Concat(go.GetComponents<Component>())
            .Select(o => (o, o.GetType().GetMethod(nombre[1]))).First(x => x.Item2 != null);
        ParameterInfo[] parametros = metodo.GetParameters();
        // As many pieces as parameters, so the last one takes the rest of the line: for (int,
        // string), `3 hola mundo` gives 3 and "hola mundo".
        string[] textos = parametros.Length == 0 ? new string[0] : partes[1].Split(' ', parametros.Length);
        // Strings go raw; other types are parsed as JSON, e.g. `true` or `{"rut":"x"}`.
        object[] args = parametros.Select((p, i) => p.ParameterType == typeof(string) ? textos[i] : JsonConvert.DeserializeObject(textos[i], p.ParameterType)).ToArray();
        try
        {
            // Exceptions inside the method are logged and frames still run; a returned IEnumerator
            // runs on ApiController.Instance.
            if (metodo.Invoke(destino, args) is IEnumerator rutina) ApiController.Instance.StartCoroutine(rutina);
        }
        catch (TargetInvocationException e)
        {
            UnityEngine.Debug.LogError(e.InnerException);
        }
        // Frames run until nothing is pending, so requests a coroutine waits on finish before the
        // state is printed.
        Player.Settle();
    }

    /// <summary>Lo que se ve: textos de las pantallas abiertas, opciones del dropdown, filas del historial y DataManager en JSON.</summary>
    public Dictionary<string, string> Estado()
    {
        var estado = new Dictionary<string, string>();
        foreach (string pantalla in new[] { "VistaClienteCredito", "VistaCategoriaServicios" })
            if (objetos[pantalla].activeSelf) Leer(estado, objetos[pantalla], pantalla);
        foreach (FieldInfo f in typeof(DataManager).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            if (f.Name != "Instance") estado["DataManager." + f.Name] = JsonConvert.SerializeObject(f.GetValue(DataManager.Instance));
        return estado;
    }

    void Leer(Dictionary<string, string> estado, GameObject go, string ruta)
    {
        var textos = go.GetComponents<TMP_Text>().Select(t => t.text).Concat(go.GetComponents<TMP_InputField>().Select(t => t.text));
        Button boton = go.GetComponent<Button>();
        estado[ruta] = string.Join(" ", textos) + (boton?.interactable == false ? " (deshabilitado)" : "") + (go.activeSelf ? "" : " (oculto)");
        if (go.GetComponent<DropdownControllerWithSearch>() is DropdownControllerWithSearch d)
            estado[ruta] = string.Join(", ", d.Options.Select(o => o.id + ": " + o.text));
        for (int i = 0; i < go.transform.childCount; i++)
        {
            GameObject hijo = go.transform.GetChild(i).gameObject;
            // A history row adds an indented line to its parent's entry, ending ` | ver` if its
            // button is interactable; other children, hidden or not, get their own key, e.g.
            // VistaClienteCredito/Cupo.
            if (hijo.GetComponent<FilaHistorialCredito>() is FilaHistorialCredito fila)
                estado[ruta] += "\n  " + string.Join(" | ", hijo.GetComponentsInChildren<TMP_Text>().Select(t => t.text)) + (fila.verButton.interactable ? " | ver" : "");
            else
                Leer(estado, hijo, ruta + "/" + hijo.name);
        }
    }

    /// <summary>Imprime lo que cambió desde la última vez.</summary>
    public void MostrarCambios()
    {
        // Prints new or changed keys only; a key that disappears, as when a screen closes, prints
        // nothing.
        Dictionary<string, string> estado = Estado();
        foreach (var e in estado)
            if (anterior.GetValueOrDefault(e.Key, "") != e.Value) Console.WriteLine(e.Key + ": " + e.Value);
        anterior = estado;
    }

    public static void Main()
    {
        var escena = new Escena();
        Player.Settle();
        escena.MostrarCambios();
        string accion;
        while ((accion = Console.ReadLine()) != null)
        {
            if (accion.Trim() == "") continue;
            try
            {
                escena.Ejecutar(accion);
            }
            catch (Exception e)
            {
                Console.WriteLine("Acción no válida: " + e.Message);
            }
            escena.MostrarCambios();
        }
    }
}
