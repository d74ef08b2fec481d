// Stand-in for the Unity engine's objects, components and hierarchy: only what the app's scripts
// call, with Unity's behaviour where a script depends on it. It draws nothing. Not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        internal Object Copy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => Engine.Instantiate(original, parent, position, rotation);

        /// <summary>
        /// Gives the bare name, while Unity's ToString adds the type in parentheses after it.
        /// </summary>
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.all.Add(this);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool InScene
        {
            get
            {
                Transform root = transform;
                while (root.parent != null)
                    root = root.parent;
                return !destroyed && !root.gameObject.prefab;
            }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
                Engine.Wake(this);
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            if (component is RectTransform rect)
            {
                // The object's transform becomes a RectTransform in the same place of the hierarchy.
                Transform old = transform;
                rect.localPosition = old.localPosition;
                rect.rotation = old.rotation;
                rect.children.AddRange(old.children);
                rect.children.ForEach(c => c.parentTransform = rect);
                rect.parentTransform = old.parentTransform;
                if (old.parentTransform != null)
                    old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
                components[0] = rect;
                transform = rect;
                return component;
            }
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        /// <summary>
        /// The first active object in the scene with this name.
        /// </summary>
        public static GameObject Find(string name) => Engine.all.FirstOrDefault(g => g.name == name && g.InScene && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        /// <summary>
        /// Kept as set and never combined with the parent's, while Unity's rotation is the world
        /// rotation built from every parent.
        /// </summary>
        public Quaternion rotation { get; set; }

        /// <summary>
        /// The world position: the parent's plus the local one (rotation and scale are not kept).
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        /// <summary>
        /// relativeTo is ignored and the move is added to localPosition unturned, while Unity turns
        /// it by the object's rotation for Space.Self and moves in world space for Space.World.
        /// </summary>
        public void Translate(Vector3 translation, Space relativeTo) => localPosition += translation;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here; Unity calls OnEnable or OnDisable when it changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;

        /// <summary>
        /// Calls the named method, private ones too, after time seconds.
        /// </summary>
        public void Invoke(string methodName, float time) =>
            Engine.invokes.Add((this, GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), Engine.time + time));

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method.Name == methodName);
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> ready;
        internal bool stopped, done;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task task;

        public bool isDone => task.IsCompleted;
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }

        /// <summary>
        /// Both do nothing here, where Unity recomputes the normals and bounds from the vertices
        /// and triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        public Material sharedMaterial
        {
            get => shared;
            set
            {
                shared = value;
                instanced = false;
            }
        }

        /// <summary>
        /// As in Unity, the renderer's own copy of its shared material, made on first use.
        /// </summary>
        public Material material
        {
            get
            {
                if (!instanced)
                    shared = shared == null ? new Material() : new Material(shared);
                instanced = true;
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        /// <summary>
        /// mesh and sharedMesh are one object here, while Unity's mesh getter first gives the
        /// filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get; set; }
        public Mesh sharedMesh => mesh;
    }

    public class LineRenderer : Renderer
    {
        internal readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Camera : Behaviour
    {
        internal const float ScreenWidth = 1920, ScreenHeight = 1080;

        public float orthographicSize { get; set; } = 5;

        /// <summary>
        /// The first active camera in the scene.
        /// </summary>
        public static Camera main => Engine.all.Where(g => g.InScene && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Divides by a fixed 1920 by 1080 screen, where Unity uses the camera's own pixel size.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / ScreenWidth, position.y / ScreenHeight, position.z);
    }

    public class AudioSource : Behaviour
    {
        internal float playUntil;

        public bool isPlaying => Engine.time < playUntil;
    }

    public class ComputeShader : Object
    {
        internal readonly Dictionary<string, ComputeBuffer> buffers = new Dictionary<string, ComputeBuffer>();
        internal readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives kernel 0 here, while Unity throws for a kernel the shader lacks.
        /// </summary>
        public int FindKernel(string name) => 0;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => buffers[name] = buffer;
        public void SetInt(string name, int value) => ints[name] = value;

        /// <summary>
        /// There is no GPU here: no kernel runs, and the buffers keep what they hold.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public class ComputeBuffer
    {
        byte[] data;

        public ComputeBuffer(int count, int stride)
        {
            data = new byte[count * stride];
        }

        public void SetData(Array values) => Buffer.BlockCopy(values, 0, data, 0, Buffer.ByteLength(values));
        public void SetData<T>(List<T> values) where T : struct => SetData(values.ToArray());
        public void GetData(Array values) => Buffer.BlockCopy(data, 0, values, 0, Buffer.ByteLength(values));
        public void Release() => data = null;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static float scroll;
        internal static bool middleHeld, middleDown;

        public static Vector3 mousePosition { get; internal set; } = new Vector3(Camera.ScreenWidth / 2, Camera.ScreenHeight / 2);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only the scroll wheel reads; any other axis gives 0, while Unity answers its set-up axes
        /// and throws for others.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;
        /// <summary>
        /// Only button 2, the middle one, can read true; Unity also reports buttons 0 and 1.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 2 && middleHeld;
        public static bool GetMouseButtonDown(int button) => button == 2 && middleDown;
    }
}
