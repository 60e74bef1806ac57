// Stand-in of the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI, UnityEngine.Networking, TMPro),
// which no registry serves: only the members the project's scripts call, so that they run outside the editor.
// Player stands in for Unity's player loop; the host calls Player.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Copia el GameObject del original con sus hijos y componentes; las referencias internas apuntan a las copias.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copias = new Dictionary<Object, Object>();
            GameObject go = original as GameObject ?? ((Component)(Object)original).gameObject;
            go.Copiar(parent, copias);
            foreach (Object copia in copias.Values)
                for (Type t = copia.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(copia) is Object o && copias.TryGetValue(o, out Object nueva))
                            f.SetValue(copia, nueva);
            foreach (Object copia in copias.Values)
                if (copia is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.Habilitar(true);
            return (T)copias[original];
        }

        /// <summary>Como en Unity, el objeto se destruye al final del frame.</summary>
        public static void Destroy(Object obj) => Player.porDestruir.Add((GameObject)obj);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// A shallow copy: lists and UnityEvents such as Button.onClick are shared between original
        /// and copy, whereas Unity's Instantiate copies serialized data, so a listener added to a
        /// copy here also fires for the original.
        /// </summary>
        internal virtual Component Clonar() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> hijos = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => hijos.Count;
        public Transform GetChild(int index) => hijos[index];

        public void SetParent(Transform p)
        {
            parent?.hijos.Remove(this);
            parent = p;
            p?.hijos.Add(this);
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> componentes = new List<Component>();
        bool activo = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Agregar(new Transform(), false);
        }

        public bool activeSelf => activo;
        public bool activeInHierarchy => activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tipo) => Agregar((Component)Activator.CreateInstance(tipo), activeInHierarchy);
        public T GetComponent<T>() => GetComponents<T>().Find(c => true);
        public List<T> GetComponents<T>() => componentes.FindAll(c => c is T).ConvertAll(c => (T)(object)c);

        public List<T> GetComponentsInChildren<T>()
        {
            List<T> encontrados = GetComponents<T>();
            foreach (Transform hijo in transform.hijos)
                if (hijo.gameObject.activo) encontrados.AddRange(hijo.gameObject.GetComponentsInChildren<T>());
            return encontrados;
        }

        Component Agregar(Component c, bool habilitar)
        {
            c.gameObject = this;
            componentes.Add(c);
            if (habilitar && c is MonoBehaviour mb) mb.Habilitar(true);
            return c;
        }

        public void SetActive(bool value)
        {
            if (activo == value) return;
            bool antes = activeInHierarchy;
            activo = value;
            if (antes != activeInHierarchy) Propagar(value);
        }

        void Propagar(bool activar)
        {
            foreach (Component c in componentes.ToArray())
                if (c is MonoBehaviour mb) mb.Habilitar(activar);
            foreach (Transform hijo in transform.hijos.ToArray())
                if (hijo.gameObject.activo) hijo.gameObject.Propagar(activar);
        }

        internal void Copiar(Transform parent, Dictionary<Object, Object> copias)
        {
            var copia = new GameObject(name) { activo = activo };
            copia.transform.SetParent(parent);
            copias[this] = copia;
            copias[transform] = copia.transform;
            foreach (Component c in componentes)
                if (c != transform) copias[c] = copia.Agregar(c.Clonar(), false);
            foreach (Transform hijo in transform.hijos) hijo.gameObject.Copiar(copia.transform, copias);
        }

        /// <summary>
        /// Only deactivates and detaches: OnDestroy is not called, and references to the object do
        /// not become equal to null, unlike Unity.
        /// </summary>
        internal void Destruir()
        {
            SetActive(false);
            transform.SetParent(null);
        }
    }

    public class MonoBehaviour : Component
    {
        bool despierto, iniciado;

        /// <summary>
        /// The routine is not tied to this behaviour: deactivating or destroying its object does
        /// not stop it, unlike Unity, and no Coroutine is returned.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Player.Iniciar(routine);

        /// <summary>Awake la primera vez, OnEnable y, antes del próximo frame, Start; o OnDisable.</summary>
        internal void Habilitar(bool activar)
        {
            if (!activar)
            {
                Llamar("OnDisable");
                return;
            }
            if (!despierto)
            {
                despierto = true;
                Llamar("Awake");
            }
            Llamar("OnEnable");
            if (!iniciado)
            {
                iniciado = true;
                Player.porIniciar.Add(this);
            }
        }

        internal void Llamar(string metodo)
        {
            try
            {
                GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal override Component Clonar()
        {
            var copia = (MonoBehaviour)base.Clonar();
            copia.despierto = copia.iniciado = false;
            return copia;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Awake and OnEnable are not called on the new asset, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class AsyncOperation
    {
        internal Task tarea;
        public bool isDone => tarea.IsCompleted;
    }

    /// <summary>El bucle de Unity: Start pendientes, un paso de cada coroutine, y los Destroy del frame.</summary>
    public static class Player
    {
        internal static readonly List<MonoBehaviour> porIniciar = new List<MonoBehaviour>();
        internal static readonly List<GameObject> porDestruir = new List<GameObject>();
        static readonly List<IEnumerator> rutinas = new List<IEnumerator>();

        internal static void Iniciar(IEnumerator rutina)
        {
            if (Avanzar(rutina)) rutinas.Add(rutina);
        }

        /// <summary>Espera la petición que la coroutine rindió; si no, la avanza. Una excepción se registra y la termina.</summary>
        static bool Avanzar(IEnumerator rutina)
        {
            if (rutina.Current is AsyncOperation op && !op.isDone) return true;
            try
            {
                return rutina.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>Corre un frame; dice si queda trabajo para los siguientes.</summary>
        public static bool Frame()
        {
            MonoBehaviour[] iniciar = porIniciar.ToArray();
            porIniciar.Clear();
            foreach (MonoBehaviour mb in iniciar) mb.Llamar("Start");
            foreach (IEnumerator rutina in rutinas.ToArray())
                if (!Avanzar(rutina)) rutinas.Remove(rutina);
            GameObject[] destruir = porDestruir.ToArray();
            porDestruir.Clear();
            foreach (GameObject go in destruir) go.Destruir();
            // No Update, LateUpdate or other per-frame messages are sent, unlike Unity's player
            // loop.
            return rutinas.Count > 0 || porIniciar.Count > 0;
        }

        /// <summary>Corre frames hasta que no queda coroutine ni Start pendiente.</summary>
        public static void Settle()
        {
            while (Frame()) Thread.Sleep(5);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    /// <summary>
    /// Has no r, g, b or a channels, unlike Unity's Color.
    /// </summary>
    public struct Color { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// The header text is ignored; Unity shows it in the inspector.
    /// </summary>
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase<TAccion> where TAccion : Delegate
    {
        protected readonly List<TAccion> llamadas = new List<TAccion>();
        public void AddListener(TAccion call) => llamadas.Add(call);
        public void RemoveListener(TAccion call) => llamadas.Remove(call);
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction accion in llamadas.ToArray()) accion();
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> accion in llamadas.ToArray()) accion(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text { get; set; } = "";
    }

    /// <summary>
    /// Setting text raises no onValueChanged here, unlike TextMeshPro's input field.
    /// </summary>
    public class TMP_InputField : UnityEngine.Component
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Hace la llamada HTTP real; una conexión fallida deja la descarga vacía, como en Unity.</summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient cliente = new HttpClient();
        readonly HttpRequestMessage mensaje;
        readonly Dictionary<string, string> cabeceras = new Dictionary<string, string>();
        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }

        public UnityWebRequest(string url, string method)
        {
            mensaje = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public void SetRequestHeader(string name, string value) => cabeceras[name] = value;

        public AsyncOperation SendWebRequest() => new AsyncOperation { tarea = Enviar() };

        async Task Enviar()
        {
            if (uploadHandler != null) mensaje.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var c in cabeceras)
                if (!mensaje.Headers.TryAddWithoutValidation(c.Key, c.Value)) mensaje.Content?.Headers.TryAddWithoutValidation(c.Key, c.Value);
            try
            {
                HttpResponseMessage respuesta = await cliente.SendAsync(mensaje);
                if (downloadHandler != null) downloadHandler.text = await respuesta.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException e)
            {
                Debug.LogError(e.Message);
            }
        }

        public void Dispose() => mensaje.Dispose();
    }

    public class UploadHandlerRaw
    {
        internal readonly byte[] data;
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; } = "";
    }
}
